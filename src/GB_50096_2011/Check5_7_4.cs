using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 地上建筑物的等候区，宜设置轮椅停靠及回转空间。  
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-5.7.4")]
    public class Check5_7_4 : CheckByRule
    {

    }
}
