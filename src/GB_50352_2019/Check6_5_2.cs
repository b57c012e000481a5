/*
 * Binds clause number GB 50352-2019-6.5.2 to an empty CheckByRule subclass; all behaviour is
 * inherited.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    [ClauseIndex(Number = "GB 50352-2019-6.5.2")]
    public class Check6_5_2 : CheckByRule
    {

    }
}
