/*
 * Declares the clause 5.5.25 inspector with no body, leaving all checking to CheckByRule.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.5.25")]
    public class Check5_5_25 : CheckByRule
    {
    }
}
