/*
 * Checks test hydrants for the whole building and returns null when the model has no hydrants at
 * all. It raises one issue if no hydrant is a test hydrant. With one overground storey, it flags a
 * test hydrant whose shortest path to an outside door on the first storey exceeds 5. Otherwise it
 * requires test hydrants on the roof storey and reports each roof test hydrant lacking a pressure
 * gauge.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-7.4.9")]
    public class Check7_4_9 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issues = new IssueDic();

            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var hydrants = _data.Get<Hydrant>();
            // Returns null, not an empty IssueModel, when there are no hydrants to check.
            if (!hydrants.Any()) return null;
            var buildingCategory = buildingInfo.BuildingCategory.ToDescription();
            var testHydrants = hydrants.FindAll(x => x.IsTestHydrant);
            //没有布置支管式消火栓 & 报错
            if (!testHydrants.Any())
            {
                var detailDescription = new Description("设有室内消火栓的建筑未设置试验消火栓", false); //检查点
                var description = new Description($"{buildingCategory}未设置试验消火栓", false);//具体问题
                // The missing test hydrant is reported against the building info, with all
                // hydrants listed as related elements.
                var component = IssueModelUtils.GetComponent(buildingInfo, description, hydrants.Select(x => x as GraphicElement).ToList());
                issues.AddComponent(new IssueCaseInfo("2", detailDescription), component);
                return new IssueModel(issues);
            }
            if (buildingInfo.GetOvergroundStoreys() == 1) //规范 地上1层
            {
                var firstStorey = StoreyUtils.GetFirstStorey();
                // Without a first storey no path can be measured, so the result is an empty model.
                if (firstStorey == null) return new IssueModel(issues);
                var storeyGraph = ModelGraph.GetStoreyGraph(firstStorey);
                var outerDoors = storeyGraph.Doors.FindAll(x => CheckUtils.IsOutside(x));

                var calculateMinDistance = new CalculateMinDistance(storeyGraph, testHydrants.ConvertAll(x => x as GraphicElement), outerDoors.ConvertAll(x => x as GraphicElement), false);
                // Finds the shortest path from any test hydrant to any outside door, measured to
                // the door's vertex point.
                var re = calculateMinDistance.GetEvacuationPath(DoorLocation.VertexPoint);
                // No path between test hydrants and outside doors means nothing to measure, so no
                // issue is raised.
                if (!re.HasValue) return new IssueModel(issues);
                // Distance rounded to two decimals; 5 or less passes.
                var distance = re.Value.GetDistance(2);
                if (distance <= 5) return new IssueModel(issues);
                var detailDescription = new Description("单层建筑试验消火栓未设置在靠近出入口", false); //检查点
                var description = new Description($"{buildingCategory}试验消火栓距离最近的出入口的距离为" + UnitUtils.ToMString(distance), false);//具体问题
                var annotation = new IssueAnnotation();
                annotation.AddIssuePolyline(IssueModelUtils.GetIssuePolyline(re.Value.GetPath3d(firstStorey.Elevation)));
                // The issue is anchored on the element where the path starts, with the outside
                // doors as related elements.
                var component = IssueModelUtils.GetComponent(re.Value.StartGraphicElement, description, outerDoors.Select(x => x as GraphicElement).ToList(), annotation);
                issues.AddComponent(new IssueCaseInfo("2", detailDescription), component);
            }
            else
            {
                var roofStorey = StoreyUtils.GetRoofStorey();
                var hydrantsOnRoof = testHydrants.FindAll(x => StoreyUtils.IsOnStorey(x.StoreyId, roofStorey));
                if (hydrantsOnRoof.Any())
                {
                    // Only roof-storey test hydrants are checked for a pressure gauge; test
                    // hydrants on other storeys are ignored here.
                    var errorHydrants = hydrantsOnRoof.FindAll(t => !t.HasPressureGauge);//有消火栓没安装压力表
                    if (errorHydrants.Any())
                    {
                        var detailDescription = new Description("试验消火栓未设置压力表", false);//检查点
                        var description = new Description($"{buildingCategory}试验消火栓未设置压力表", false);//具体问题
                        // Each hydrant without a gauge gets its own component, all sharing one
                        // description.
                        foreach (var errorHydrant in errorHydrants)
                        {
                            var component = IssueModelUtils.GetComponent(errorHydrant, description);
                            issues.AddComponent(new IssueCaseInfo("2", detailDescription), component);
                        }
                    }
                }
                else
                {
                    var detailDescription = new Description("设有室内消火栓的建筑未设置试验消火栓", false);//检查点
                    var description = new Description($"{buildingCategory}未设置试验消火栓", false);//具体问题
                    // With no test hydrant on the roof storey, the issue is anchored on the roof
                    // storey itself.
                    var component = IssueModelUtils.GetComponent(roofStorey, description);
                    issues.AddComponent(new IssueCaseInfo("2", detailDescription), component);
                }
            }
            return new IssueModel(issues);
        }
    }
}
