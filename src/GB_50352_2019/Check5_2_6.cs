/*
 * Binds clause number GB 50352-2019-5.2.6 to an empty CheckByRule subclass; all behaviour is
 * inherited.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    [ClauseIndex(Number = "GB 50352-2019-5.2.6")]
    public class Check5_2_6 : CheckByRule
    {

    }
}
