using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
namespace FENBEVO.IDBAlgorithm.GB_51309_2018
{
    /// <summary>
    /// 3.2.10
    /// </summary>
    [ClauseIndex(Number = "GB 51309-2018-3.2.10")]
    public class Check3_2_10 : CheckByRule
    {
    }
}
