using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// GB 50016-2014-5.5.3: 当房间位于两个安全出口之间时，房间内最远点至最近安全出口的直线距离应符合表5.5.3的规定：
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.3")] public class Check5_5_3 : CheckByRule
    {
    }
}
