/*
 * Declares the clause 6.1.1 inspector, whose empty body inherits everything from ClauseInspector.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.1.1")]
    public class Check6_1_1 : ClauseInspector
    {
    }
}
