/*
 * Registers clause JGJ 242-2011-15.4.1; it declares no members, so all behavior comes from
 * CheckByRule.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.JGJ_242_2011
{
    [ClauseIndex(Number = "JGJ 242-2011-15.4.1")]
    public class Check15_4_1 : CheckByRule
    {

    }
}
