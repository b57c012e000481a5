using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 疏散门应向疏散方向开启，但户门可不受此限
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.4.2")]
    public class Check6_4_2 : CheckByRule
    {
    }
}
