using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// GB 50016-2014-5.5.30:丙、丁、戊类厂房内任一点至最近安全出口的直线距离不应大于75m。
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.30")]public class Check5_5_30 : CheckByRule
    {
    }
}
