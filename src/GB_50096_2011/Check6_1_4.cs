/*
 * Registers clause 6.1.4; all inspection behaviour is inherited from CheckByRule.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-6.1.4")]
    public class Check6_1_4 : CheckByRule { }
}
