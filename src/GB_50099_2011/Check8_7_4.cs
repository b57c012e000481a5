/*
 * Binds clause GB 50099-2011-8.7.4 to a checker whose behaviour comes wholly from CheckByRule.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.7.4")]
    public class Check8_7_4 : CheckByRule
    {
    }
}
