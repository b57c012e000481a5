/*
 * Groups a named suite's type spaces and rooms, and lists the storey ids of those suite-type
 * spaces that have one.
 */
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public class DuplexSuite
    {
        public string Name { set; get; }
        public List<Space> SuiteTypes { set; get; }
        public List<Space> Rooms { set; get; }
        public List<long> GetRelatedStoreyIds()
        {
            return SuiteTypes.Where(x => x.StoreyId != null).Select(x => x.StoreyId.Value).ToList();
        }
    }
}
