/*
 * Binds clause number GB 50368-2005-9.7.2 to an empty CheckByRule subclass; all behaviour is
 * inherited.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50368_2005
{
    [ClauseIndex(Number = "GB 50368-2005-9.7.2")]
    public class Check9_7_2 : CheckByRule
    {

    }
}
