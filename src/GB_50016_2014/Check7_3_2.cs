using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <inheritdoc />

    [ClauseIndex(Number = "GB 50016-2014-7.3.2")]
    public class Check7_3_2 : CheckByRule
    {

    }
}
