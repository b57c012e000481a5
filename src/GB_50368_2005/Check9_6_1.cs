/*
 * Binds clause GB 50368-2005-9.6.1 to CheckByRule and adds no members of its own.
 */
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50368_2005
{
    [ClauseIndex(Number = "GB 50368-2005-9.6.1")]
    public class Check9_6_1 : CheckByRule
    {
    }
}
