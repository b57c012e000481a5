/*
 * Checks, storey by storey, whether every boundary vertex of every space can reach its two nearest
 * located hydrants within 27 m of walking path, and records an issue for each vertex where more of
 * those two exceed 27 m than the building allows. The hydrant space lookup in hydrantDic must be
 * filled first. The hydrant-to-door paths in spaceGraph2Doors come next. Only then does the vertex
 * loop run, since it joins start-to-door, cached door-to-door Dijkstra and door-to-hydrant
 * segments into one path. The door-pair cache spaceGraph2Doors1 lives for one storey and is shared
 * by all its spaces and vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-7.4.6")]
    public class Check7_4_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issues = new IssueDic();

            var hydrants = _data.Get<Hydrant>();
            var storeys = StoreyUtils.GetStoreys();
            var spaces4hydrant = _data.GetSpaces(SpaceCategory.HydrantChamber);

            // Number of the two nearest hydrants that may lie beyond 27 m: if GetMinHydrantCount
            // returns 2 this is 0, so one distant hydrant raises an issue; if it returns 1 this is
            // 1, so only both being distant does.
            var minHydrantCount = 2 - FireProtectionUtils.GetMinHydrantCount(_data);
            var detailDescription = new Description("楼层应满足消火栓保护要求", false);
            foreach (var storey in storeys)
            {
                var storeyId = storey.Id;
                var storeyElevation = storey.Elevation; //计算部件距离标高
                var hydrantsOnStorey = hydrants.FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                // Storeys without hydrants produce no issues, because their vertices have nothing
                // to measure against.
                if (!hydrantsOnStorey.Any()) continue;
                var spacesOnStorey = spaces4hydrant.FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                var storeyGraph = ModelGraph.GetStoreyGraph(storey);

                //获取消火栓所在空间
                var hydrantDic = new Dictionary<long, Tuple<SpaceGraph, Point2d>>();
                foreach (var hydrant in hydrantsOnStorey)
                {
                    // Hydrants that cannot be placed in a space graph are left out of hydrantDic,
                    // and the vertex loop later skips them.
                    if (!FireProtectionUtils.LocateGraphicElementInSpaceGraph(hydrant, storeyGraph, out SpaceGraph fireHydrantSpaceGraph, out Point2d localtionOnSpaceGraph)) continue;
                    // Dictionary.Add throws on a repeated key, so each hydrant Id on a storey must
                    // occur once.
                    hydrantDic.Add(hydrant.Id, new Tuple<SpaceGraph, Point2d>(fireHydrantSpaceGraph, localtionOnSpaceGraph));

                }
                //获取距消火栓最近的门
                var spaceGraph2Doors = new Dictionary<long, List<Tuple<long, List<Point2d>>>>();//Hydrant.Id,List<Door.Id,MinPath>
                foreach (var hydrantSpace in hydrantDic)
                {
                    var spaceGraph = hydrantSpace.Value.Item1;
                    var hydrantLocation = hydrantSpace.Value.Item2;
                    var doorsOnSpace = storeyGraph.GetConnectDoor(spaceGraph);

                    var spaceBoundaryVertex = spaceGraph.VerticesBoundary;

                    //获取最近的门
                    foreach (var door in doorsOnSpace)
                    {
                        // Value throws if the door has no location on this space graph, so every
                        // connected door must have one.
                        var doorVertex = storeyGraph.GetDoorLocationOnSpaceGraph(door, spaceGraph).Value; //输入门的位置,计算一个最短路径
                        // The path runs from the door to the hydrant, so it can be appended after
                        // a path that ends at a door.
                        var calculateMinPath = spaceGraph.Evaluate(doorVertex, hydrantLocation, out List<Point2d> doorPathPoints);
                        // Keyed by hydrant Id, each entry holds one door Id and door-to-hydrant
                        // path per door of the hydrant's space.
                        DictUtils.AddToDict(spaceGraph2Doors, hydrantSpace.Key, new Tuple<long, List<Point2d>>(door.Id, doorPathPoints));
                    }
                }

                // Cache of door-to-door paths keyed by graph door index, then target index, so
                // each Dijkstra pair is computed once per storey.
                var spaceGraph2Doors1 = new Dictionary<int, Dictionary<int, List<Point2d>>>();
                foreach (var spaceGraph in storeyGraph.SpaceGraphs)
                {
                    var doorsOnSpace = storeyGraph.GetConnectDoor(spaceGraph);

                    //获取起点
                    var startPointsOnBoundary = BoundarySurface2dUtils.GetVertices(spaceGraph.VerticesBoundary, true);
                    // Each boundary vertex is a start point tested on its own, and each failing
                    // vertex yields a separate issue.
                    foreach (var startPoint in startPointsOnBoundary)
                    {
                        var door2Points = new Dictionary<long, List<Point2d>>();
                        foreach (var door in doorsOnSpace)
                        {
                            var doorVertex = storeyGraph.GetDoorLocationOnSpaceGraph(door, spaceGraph).Value; //输入门的位置,计算一个最短路径
                            // Paths go from the start point to the door, the reverse of the
                            // hydrant side, so the two halves meet at doors.
                            var calculateMinPath = spaceGraph.Evaluate(startPoint, doorVertex, out List<Point2d> doorPathPoints);
                            DictUtils.AddToDict(door2Points, door.Id, doorPathPoints);
                        }

                        // se keeps the nearest hydrant path and se1 the second nearest, both
                        // starting at double.MaxValue as "none found".
                        var se = new MinPath();
                        var se1 = new MinPath();
                        var flag = false;
                        foreach (var hydrant in hydrantsOnStorey)
                        {
                            if (!hydrantDic.ContainsKey(hydrant.Id)) continue;
                            {
                                var hydrantSpaceGraph = hydrantDic[hydrant.Id].Item1;
                                var hydrantLocation = hydrantDic[hydrant.Id].Item2;

                                var pathPoints = new List<Point2d>();
                                // A hydrant in the same space as the start point is measured by a
                                // direct path inside that space graph.
                                if (hydrantSpaceGraph.MainId == spaceGraph.MainId)
                                {
                                    var calculateMinPath = spaceGraph.Evaluate(startPoint, hydrantLocation, out pathPoints);
                                }
                                else
                                {
                                    //从起点到门：从门到消火栓
                                    if (!spaceGraph2Doors.ContainsKey(hydrant.Id)) continue;
                                    {
                                        // Every pair of start-side door and hydrant-side door is
                                        // tried, and the shortest joined path is kept.
                                        var minLength = double.MaxValue;
                                        foreach (var door in door2Points.Keys)
                                        {
                                            var p1 = door2Points[door];
                                            var index1 = storeyGraph.GetDoorIndex(door);
                                            if (!spaceGraph2Doors1.ContainsKey(index1))
                                            {
                                                spaceGraph2Doors1[index1] = new Dictionary<int, List<Point2d>>();
                                            }
                                            foreach (var tuple in spaceGraph2Doors[hydrant.Id])
                                            {
                                                var p2 = tuple.Item2;
                                                var index2 = storeyGraph.GetDoorIndex(tuple.Item1);

                                                var tempPoints = new List<Point2d>();
                                                tempPoints.AddRange(p1);
                                                var p = new List<Point2d>();
                                                // When both doors are the same, the start-to-door
                                                // path ends where the door-to-hydrant path begins,
                                                // so no middle segment is added.
                                                if (index1 != index2)//先求门的最短路径
                                                {
                                                    if (spaceGraph2Doors1[index1].ContainsKey(index2))
                                                    {
                                                        p = spaceGraph2Doors1[index1][index2];
                                                    }
                                                    else
                                                    {
                                                        // Shortest route between the two doors over the
                                                        // storey graph's edges, stored in the cache for
                                                        // later vertices.
                                                        ShortestPath.Dijkstra(storeyGraph.GraphMap.EdgeMap, index1, index2, out var p_ids);
                                                        p = storeyGraph.GraphMap.GetPath(p_ids);
                                                        spaceGraph2Doors1[index1][index2] = p;
                                                    }
                                                    tempPoints.AddRange(p);
                                                }
                                                tempPoints.AddRange(p2);
                                                // Length of the joined path; for example 3000 +
                                                // 10000 + 5000 mm segments give 18000.
                                                var temp = IDBGeometryUtils.CalculateDistance(tempPoints);
                                                if (temp < minLength)
                                                {
                                                    pathPoints = tempPoints;
                                                    minLength = temp;
                                                }
                                            }
                                        }
                                    }

                                }
                                // An empty path means no route was found, so this hydrant is not
                                // ranked.
                                if (!pathPoints.Any()) continue;
                                // Millimetres to metres at two decimals, rounding halves up: 27005
                                // mm gives 27.01 m and so fails the 27 m test.
                                var distance = UnitUtils.Mm2MRound(IDBGeometryUtils.CalculateDistance(pathPoints), 2, MidpointRounding.AwayFromZero);
                                // Keeps the two smallest distances in order: inputs 30, 20, 25
                                // leave se at 20 and se1 at 25.
                                if (distance < se.distance)
                                {
                                    se1.distance = se.distance;
                                    se1.path = se.path;

                                    se.distance = distance;
                                    se.path = pathPoints;
                                }
                                else if (distance < se1.distance)
                                {
                                    se1.distance = distance;
                                    se1.path = pathPoints;
                                }

                                // Once the second nearest is within 27 m, both nearest hydrants
                                // reach this vertex, so the vertex passes and the search stops.
                                if (se1.distance <= 27)
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }

                        // A hydrant not found leaves se or se1 at double.MaxValue, so it counts
                        // towards cnt like one beyond 27 m.
                        if (flag) continue;
                        var cnt = 0;
                        // cnt counts how many of the two nearest hydrants are beyond 27 m or
                        // missing, from 0 to 2.
                        if (se.distance > 27) cnt++;
                        if (se1.distance > 27) cnt++;
                        // With minHydrantCount 0 and distances 20 and 30, cnt is 1 and an issue is
                        // raised; with minHydrantCount 1 it is not.
                        if (cnt > minHydrantCount)
                        {
                            var annotation = new IssueAnnotation();
                            // The nearest path is drawn at storey elevation, coloured by whether
                            // it is under 27 m.
                            annotation.AddIssuePolyline(IssueModelUtils.GetIssuePolyline(se.path.Select(x => new Point3d(x.X, x.Y, storeyElevation)).ToList(),
                                String.Format("最近的消火栓距离 = {0}m", se.distance), PolylineType.StartArrow, se.distance < 27 ? AnnotationColor.Success : AnnotationColor.Error));
                            if (se.IsVaild())
                            {
                                // Circles of radius 500 mark the first and last points of the
                                // nearest path; they are drawn only when one was found.
                                annotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(se.path.First().To3d(storeyElevation), 500, colorNo: se.distance < 27 ? AnnotationColor.Success : AnnotationColor.Error));
                                annotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(se.path.Last().To3d(storeyElevation), 500, fillColorNo: AnnotationColor.Lightblue, strokeColorNo: AnnotationColor.Error));
                            }
                            // Reports 2 - cnt reachable hydrants against 2 - minHydrantCount
                            // required; with cnt 1 and minHydrantCount 0 that reads one against
                            // two.
                            var description = new Description($"{StoreyUtils.GetStoreyNo(storey)}层的{spaceGraph.MainSpace.Name}的室内部位在同一平面内仅有{2 - cnt}支消防水枪的{2 - cnt}股充实水柱能够到达，不满足规范要求的{2 - minHydrantCount}支消防水枪的{2 - minHydrantCount}股充实水柱", false);

                            // The second path is drawn only when both hydrants are required and a
                            // second one was found.
                            if (minHydrantCount == 0 && se1.IsVaild())
                            {
                                annotation.AddIssuePolyline(IssueModelUtils.GetIssuePolyline(se1.path.Select(x => new Point3d(x.X, x.Y, storeyElevation)).ToList(),
                                    String.Format("最近的消火栓距离 = {0}m", se1.distance), PolylineType.StartArrow, se1.distance < 27 ? AnnotationColor.Success : AnnotationColor.Error));
                                annotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(se1.path.First().To3d(storeyElevation), 500, colorNo: se1.distance < 27 ? AnnotationColor.Success : AnnotationColor.Error));
                                annotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(se1.path.Last().To3d(storeyElevation), 500, fillColorNo: AnnotationColor.Lightblue, strokeColorNo: AnnotationColor.Error));
                                description.Append($"最近的两个消火栓距离分别为{se.distance}m，{se1.distance}m", Separator.Number);
                            }
                            else if (se.IsVaild())
                            {
                                description.Append($"最近的消火栓距离为{se.distance}m", Separator.Number);
                            }

                            var info = new IssueCaseInfo("2", detailDescription, LegendId.Hydrant, ViewType.Plan);//指定定位图例
                            // Every main space on the storey is listed, plus the hydrant chamber
                            // space containing the start point, if any.
                            var relevantElements = storeyGraph.SpaceGraphs.Select(x => x.MainSpace).ToList<GraphicElement>();
                            var targetSpace = spacesOnStorey.FirstOrDefault(x => BoundarySurface2dUtils.IsPointInsideSurface(startPoint, BoundarySurface2dUtils.GetSpaceBoundary(x)));
                            if (targetSpace != null)
                            {
                                relevantElements.Add(targetSpace);
                            }
                            var component = IssueModelUtils.GetComponent(spaceGraph.MainSpace, description, relevantElements, annotation);
                            issues.AddComponent(info, component);
                        }
                    }
                }


            }

            return new IssueModel(issues);
        }

        /// <summary>
        /// Holds one ranked path; distance double.MaxValue marks it as unset, which IsVaild checks,
        /// and path stays empty until assigned.
        /// </summary>
        public class MinPath
        {
            public double distance = double.MaxValue;
            public List<Point2d> path = new List<Point2d>();
            public bool IsVaild()
            {
                return distance != double.MaxValue;
            }
        }
    }
}
