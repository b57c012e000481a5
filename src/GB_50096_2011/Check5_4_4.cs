/*
 * Declares clause 5.4.4, whose checking is inherited unchanged from CheckByRule.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-5.4.4")]
    public class Check5_4_4 : CheckByRule
    {
    }
}
