/*
 * Declares clause 7.4.3's check; all behavior is inherited from CheckByRule.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-7.4.3")]
    public class Check7_4_3 : CheckByRule
    {
    }
}
