using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;


namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
	/// <summary>
	/// 《建筑设计防火规范》（GB 50016-2014） 7.1.9
	/// 防烟楼梯间的前室与消防电梯间前室合用时，合用前室的使用面积不应小于12.0 m²，居住建筑不应小于10.0 m²
	/// </summary>
	[ClauseIndex(Number = "GB 50016-2014-7.1.9")]
	public class Check7_1_9 : CheckByRule
	{
	}
}
