/*
 * Checks, per corridor, the doors lying where the corridor meets a fire compartment and reports
 * each one not rated at fire-proof level 甲. For each corridor it finds the boundary segments that
 * overlap a repartition space, then tests every door on the corridor's storey against those
 * segments with the same 300 threshold. A shared list of door ids makes a door found from several
 * segments or corridors produce one issue only. Only failures are recorded, and null is returned
 * when there is no corridor or no repartition space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-6.4.10")]
    public class Check6_4_10 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            // This one threshold serves both the segment-to-repartition overlap test and the
            // door-to-segment distance test, so changing it moves both.
            int tolerance = 300;
            List<Space> fpList;

            var issueCaseInfo = new Description("疏散走道在防火分区处未设置常开甲级防火门", false);

            var roomList = _data.GetRooms();
            var corridorList = _data.GetSpaces(SpaceCategory.Corridor);         
            fpList = _data.GetSpaces(SpaceCategory.Repartition);
            // An empty corridor or repartition list gives null rather than an empty IssueModel.
            if (!corridorList.Any() || !fpList.Any())
            {
                return null;
            }

            var doorList = _data.Get<Door>();
            var outputList = new List<long>();
            foreach (var sp in corridorList)
            {
                var targetStorey = StoreyUtils.GetStorey(sp);

                var targetDoors = doorList.FindAll(d => StoreyUtils.IsOnStorey(d, targetStorey));
                var sp_graph = new SpaceGraph(sp, 0);
                var crvs = sp_graph.Boundary.GetBoundarySurface2dCurves();
                // Only boundary segments lying along a repartition space within the tolerance
                // count as compartment crossings; the door tests below run against these alone.
                Predicate<ICurve2d> isOnFP = c => c.IsOverlap(fpList, tolerance);
                var sids = crvs.FindAll(isOnFP);
                var relatedList = new List<GraphicElement>();
                foreach (var crv in sids)
                {
                    // One solver per segment is reused by the local function below, with each
                    // Perform call projecting a new door point.
                    var p2c = new Extrema2dPoint2Curve(crv);
                 
                    bool isOnDoor(Door d)
                    {
                        var p = d.StrLocation.ToPoint2d().Value;
                        p2c.Perform(p);
                        // With no extremum the door's point cannot be projected onto the segment,
                        // so the door is not treated as sitting on it.
                        if (p2c.NbExt() == 0) return false;
                        // The first extremum's distance is compared inclusively: a door 250 from
                        // the segment passes, one at 350 does not, and one at exactly 300 passes.
                        return p2c.Distance(0).IsNotGreater(tolerance);
                    }

                    var targetFPDoors = targetDoors.FindAll(isOnDoor);
                    // Only the fire-proof level decides failure here; a door rated 甲 is never
                    // reported.
                    var invalidDoors = targetFPDoors.FindAll(d => !d.CheckFireProofLevel(FireProofLevel.甲));

                    foreach (var d in invalidDoors)
                    {
                        // Skipping ids already reported keeps a door that touches two segments, or
                        // two corridors' boundaries, from being added twice.
                        if (outputList.Contains(d.Id)) continue;

                        relatedList.AddRange(fpList);
                        relatedList.Add(sp);

                        var issueResult = new Description($"{targetStorey.GetStoreyNo()}层的疏散走道在防火分区处未设置常开甲级防火门", false);
                        var actualResult = IssueModelUtils.GetComponent(d, issueResult, relatedList);
                        issueDic.AddComponent(new IssueCaseInfo("0", issueCaseInfo), actualResult);

                        outputList.Add(d.Id);
                    }
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
