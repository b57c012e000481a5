/*
 * Binds clause GB 50096-2011-5.1.1 to a checker whose behaviour comes wholly from CheckByRule.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndexAttribute(Number = "GB 50096-2011-5.1.1")]
    public class Check5_1_1 : CheckByRule
    {
    }
}
