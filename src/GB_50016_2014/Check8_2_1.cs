/*
 * Registers clause 8.2.1, adding nothing to the inherited CheckByRule behaviour.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.2.1")]
    public class Check8_2_1 : CheckByRule
    {
    }
}
