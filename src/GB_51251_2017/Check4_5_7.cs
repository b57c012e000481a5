/*
 * Binds clause 4.5.7 to CheckByRule with no code of its own.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    [ClauseIndex(Number = "GB 51251-2017-4.5.7")]
    public class Check4_5_7 : CheckByRule
    {
    }
}
