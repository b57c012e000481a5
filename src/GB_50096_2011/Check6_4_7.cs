using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 建筑物内发生事故时，应能迅速安全地疏散人员
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.4.7")]
    public class Check6_4_7 : CheckByRule
    {
    }
}
