/*
 * Checks how far apart the indoor fire hydrants on each storey are. For each hydrant,
 * CalculateMinDistance searches the storey graph for a route to the other hydrants on that storey.
 * The route length is compared with a limit picked from the minimum hydrant count. Every hydrant
 * that has a route is recorded, pass or fail, with the route drawn as an annotation.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-7.4.10")]
    public class Check7_4_10 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var hydrants = _data.Get<Hydrant>();
            var storeys = StoreyUtils.GetStoreys();
            int minHydrantCount = FireProtectionUtils.GetMinHydrantCount(_data);
            // The limit depends only on the minimum count: a count of 2 gives 30, and any other
            // count (1, 3, …) gives 50. The description prints it as "30.0m" or "50.0m".
            double disMax = minHydrantCount == 2 ? 30 : 50;
            // 消火栓按两支消防水枪的两股充实水柱布置的建筑物，消火栓的布置间距大于30.0m
            var description = new Description($"消火栓按{minHydrantCount}支消防水枪的{minHydrantCount}股充实水柱布置的建筑物，消火栓的布置间距大于{disMax}.0m");
            foreach (Storey storey in storeys)
            {
                double plateElevation = storey.Elevation;
                var storeyGraph = ModelGraph.GetStoreyGraph(storey);
                // Hydrants are filtered by storey, so both the searched hydrant and its candidate
                // targets lie in the same storey graph.
                List<Hydrant> _hydrants = hydrants.FindAll(x => x.IsOnStorey(storey));
                foreach (Hydrant hydrant in _hydrants)
                {
                    var evacuationPathCalculateService = new CalculateMinDistance(storeyGraph, hydrant, 
                        _hydrants.ConvertAll(x => (GraphicElement)x), true);
                    // A hydrant with no route to any other hydrant gets no component at all, not
                    // even a failing one.
                    EvacuationPath? evacuationPath = evacuationPathCalculateService.GetEvacuationPath(DoorLocation.VertexPoint);
                    if (!evacuationPath.HasValue)
                        continue;
                    double distance = evacuationPath.Value.GetDistance(2);
                    // The test is strictly greater than: with the 30 limit, 30 passes and 30.01
                    // fails and is worded "大于".
                    ComponentResult result = distance > disMax ? ComponentResult.NotPass : ComponentResult.Pass;
                    string sentence = result == ComponentResult.NotPass ? "大于" : "不大于";
                    var description2 = new Description($"{StoreyUtils.GetStoreyNo(storey)}层消火栓距最近消火栓的距离为{distance}, {sentence}{UnitUtils.ToMString(disMax)}规范要求");
                    var issueAnnotation = new IssueAnnotation();
                    // The planar route is lifted to the storey's elevation so the polyline and its
                    // two end circles are drawn at that floor level.
                    List<Point3d> path3d = evacuationPath.Value.GetPath3d(plateElevation);
                    issueAnnotation.AddIssuePolyline(
                        IssueModelUtils.GetIssuePolyline(path3d, $"距离最近消火栓的距离 = {distance}m"));
                    issueAnnotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(path3d.First()));
                    issueAnnotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(path3d.Last()));
                    // The element at the route's end is attached as the related object, so the
                    // issue points to the hydrant that was reached.
                    var component = IssueModelUtils.GetComponent(result, hydrant, description2,
                        new List<IDBObject>()
                        {
                            evacuationPath.Value.EndGraphicElement
                        }, issueAnnotation);
                    // Passing and failing hydrants alike go under the same case "2" and the
                    // description built before the loop.
                    issueDic.AddComponent(new IssueCaseInfo("2", description, LegendId.HydrantDistance), component);
                }
            }
            return new IssueModel(issueDic);
        }
                
    }
}
