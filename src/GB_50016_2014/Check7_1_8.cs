using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;


namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
	/// <summary>
	/// 《建筑设计防火规范》（GB 50016-2014） 7.1.8
	/// 消防电梯的前室应设置防烟设施
	/// </summary>
	[ClauseIndex(Number = "GB 50016-2014-7.1.8")]
    public class Check7_1_8 : CheckByRule
    {
    }
}
