/*
 * Associates clause GB 50974-2014-5.4.2 with a class relying wholly on inherited CheckByRule
 * checking.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using LegendId = FENBEVO.IDBCommon.LegendId;


namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.4.2")]
    public class Check5_4_2 : CheckByRule
    {
    }
}
