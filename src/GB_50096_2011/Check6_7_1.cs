using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 6.7.1 无障碍客房应设于便于疏散的位置，其人口处应设提示盲道
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.7.1")]
    public class Check6_7_1 : CheckByRule
    {
    }
}
