/*
 * Declares the clause 4.8.4 check, with all behaviour inherited from CheckByRule.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-4.8.4")]
    public class Check4_8_4 : CheckByRule
    {
    }
}
