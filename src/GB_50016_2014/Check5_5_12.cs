/*
 * Clause 5.5.12 checking is left entirely to inherited CheckByRule logic.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.5.12")]
    public class Check5_5_12 : CheckByRule
    {
    }
}
