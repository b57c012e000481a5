/*
 * Checks hydrants in duplex suites and returns null when the model has none. For each suite it
 * gathers the hydrants, doors and rooms on the suite's storeys and runs two graph-distance tests.
 * First, for each room, every unfavorable vertex is matched to its nearest reachable suite
 * hydrant, and the room fails when the worst of these exceeds 27. Second, each suite hydrant fails
 * when its nearest reachable entrance door is more than 5 away. Entrance doors are chosen by
 * IsEntranceDoor. Only failures are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-7.4.15")]
    public class Check7_4_15 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            // 按套差直接过滤所有跃层套内的房间
            var typeFilter = DataFilterExtension4Space.GetSpaces(_data, SpaceCategory.OtherLivingSpace);
            List<Space> spaces = DataFilterExtension4Space.GetRooms(_data);
            List<RoomGroup> roomGroups = _data.Get<RoomGroup>();
            List<DuplexSuite> duplexSuites = SuiteTypeUtils.GetDuplexSuite(spaces, typeFilter);

            if (!duplexSuites.Any())
                return null;
            Dictionary<long, Storey> storeyDic = StoreyUtils.GetStoreyDic();
            List<Door> doors = _data.Get<Door>();
            List<Stair> stairs = _data.Get<Stair>();
            List<Hydrant> hydrants = _data.Get<Hydrant>();
            Dictionary<long, Hydrant> hydrantDic = _data.GetDict<Hydrant>();
            var description1 = new Description("跃层住宅和商业网点的室内消火栓不满足一股充实水柱到达室内任何部位");
            var description2 = new Description("消火栓与入户门的直线距离大于5m");
            foreach (DuplexSuite suite in duplexSuites)
            {
                List<long> relatedStoreyIds = suite.GetRelatedStoreyIds();
                // The storey dictionary indexer throws if a related storey id is missing from
                // StoreyUtils' map, so every related id must be a known storey.
                List<Storey> suiteStoreys = relatedStoreyIds.Select(x => storeyDic[x]).ToList();
                List<Hydrant> suiteHydrants = hydrants.FindAll(x => x.StoreyId.HasValue && relatedStoreyIds.Contains(x.StoreyId.Value));
                List<Door> suiteDoors = doors.FindAll(x => x.StoreyId.HasValue && relatedStoreyIds.Contains(x.StoreyId.Value));
                // A room counts only if its room group is on one of the suite's storeys and it is
                // also listed in suite.Rooms.
                IEnumerable<Space> suiteSpaces = roomGroups.FindAll(x => x.StoreyId.HasValue && relatedStoreyIds.Contains(x.StoreyId.Value))
                    .SelectMany(x => x.GetAllRooms(spaces)).Where(x => suite.Rooms.Contains(x));
                // This combined list of rooms and suite type spaces is attached to every component
                // from this suite, for both tests.
                var allSuiteComponents = new List<GraphicElement>();
                allSuiteComponents.AddRange(suiteSpaces);
                allSuiteComponents.AddRange(suite.SuiteTypes);
                // 首先检测室内，而不是只能检测消火栓相关的
                
                // 内部物体都实例化出最接近包围盒的一个点
                Dictionary<long, Point3d> hydrantPoint3ds = suiteHydrants.ToDictionary(x => x.Id, x =>
                    ModelGraph.GetInstance().GetGraphicElementLocationInStoreyGraph(x).Value.To3d(x.GetBoundingBox().Center.Z));
                foreach (Space suiteSpace in suiteSpaces)
                {
                    // All vertex points of a room get the Z of the room's own location point, so
                    // paths start at room level.
                    double roomHeight = JsonConverter.ToPoint3d(suiteSpace.StrLocation).Value.Z;
                    // 内部物体都实例化出最接近包围盒的一个点
                    var unfavorableVertices = ModelGraph.GetSpaceGraph(suiteSpace).GetUnfavorableVertices(suiteSpace)
                        .Select(x => x.To3d(roomHeight));
                    // maxDistance becomes double.MaxValue, with no path, when a vertex reaches no
                    // hydrant, and the room then fails the 27 m limit.
                    var maxDistance = double.MinValue;
                    List<Point3d> maxPath = null;
                    foreach (Point3d vertex in unfavorableVertices)
                    {
                        double minV = double.MaxValue;
                        List<Point3d> minPath = null;
                        // With no suite hydrants this loop never runs, minV stays double.MaxValue,
                        // and every room fails with the "no reachable hydrant" text.
                        foreach (Point3d point3d in hydrantPoint3ds.Values)
                        {
                            List<Point3d> pathV;
                            if (!ModelGraph.GetInstance().Evaluate(vertex, point3d, out pathV))
                            {
                                // 找不到从室内消火栓到顶点处的路径
                                continue;
                            }

                            // Path length is rounded to two decimals with midpoints away from
                            // zero. This rounded value is both compared with the limit and shown
                            // in the message.
                            double vertical = UnitUtils.Mm2MRound(IDBGeometryUtils.CalculateDistance(pathV), 2, MidpointRounding.AwayFromZero);
                            if (vertical < minV)
                            {
                                minV = vertical;
                                minPath = pathV;
                            }
                        }

                        // The worst vertex is the one whose nearest hydrant is farthest away;
                        // a vertex with no path to any hydrant is the worst.
                        if (minV > maxDistance)
                        {
                            maxPath = minPath;
                            maxDistance = minV;
                        }
                    }
                    // The limit is inclusive: a worst distance of 27 passes and 27.01 is reported.
                    // A room with no unfavorable vertices keeps double.MinValue and is skipped.
                    if (maxDistance <= 27) continue;
                    var issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssuePolyline(
                        IssueModelUtils.GetIssuePolyline(maxPath, $"到最近消火栓的距离 = {maxDistance} m", PolylineType.Bidirectional));
                    // A null maxPath means the worst vertex reached no hydrant. The message then
                    // says that, and no distance is given.
                    var description3 = new Description(maxPath == null ? $"跃层住宅中{suite.Name}的{suiteSpace.Name}内不满足至少一股充实水柱到达任何部位，没有可到达的消火栓"
                        : $"跃层住宅中{suite.Name}的{suiteSpace.Name}内不满足至少一股充实水柱到达任何部位，其到最近消火栓的距离最大值为{maxDistance}m，大于27m规范要求");
                    if (maxPath != null)
                    {
                        // The path's first point gets an explicitly styled red circle and its last
                        // point the default circle, so the two ends can be told apart.
                        issueAnnotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(maxPath.First(), 500, default(CircleType), AnnotationColor.Red, 5, null));
                        issueAnnotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(maxPath.Last()));
                    }
                    var component = IssueModelUtils.GetComponent(suiteSpace, description3, allSuiteComponents,
                        issueAnnotation);
                    issueDic.AddComponent(new IssueCaseInfo("2", description1, LegendId.DuplexHydrant), component);
                }

                // This sequence is lazy. It runs IsEntranceDoor again each time it is enumerated,
                // here three times, for the dictionary, the points and the icons.
                IEnumerable<Door> entranceDoors = suiteDoors.Where(x => IsEntranceDoor(x, suite));
                Dictionary<long, Door> entranceDoorDic = entranceDoors.ToDictionary(x => x.Id, x => x);
                // Doors are placed at the bottom of their bounding box, while hydrants sit at
                // their box centre, so the path runs between those heights.
                Dictionary<long, Point3d> entranceDoorPoint = entranceDoors.ToDictionary(x => x.Id, x =>
                    ModelGraph.GetInstance().GetGraphicElementLocationInStoreyGraph(x).Value.To3d(x.GetBoundingBox().Min.Z));

                // Every entrance door icon of the suite is added to each hydrant issue, not only
                // the nearest door.
                List<IssueIcon> issueIcons =
                    entranceDoors.Select(x => IssueModelUtils.GetIssueIcon(x.StrLocation.ToPoint3d().Value, IconId.Door)).ToList();

                foreach (long hydrantId in hydrantPoint3ds.Keys)
                {
                    Point3d hydrantPoint = hydrantPoint3ds[hydrantId];
                    var minDistance = double.MaxValue;
                    List<Point3d> minPath = null;
                    foreach (long doorId in entranceDoorDic.Keys)
                    {
                        Point3d doorPoint = entranceDoorPoint[doorId];
                        List<Point3d> path;
                        // The path is searched from hydrant to door, the reverse of the room test,
                        // which goes from vertex to hydrant.
                        if (!ModelGraph.GetInstance().Evaluate(hydrantPoint, doorPoint, out path))
                        {
                            // 不可达
                            continue;
                        }
                        // Distance is measured along the returned graph path, rounded the same way
                        // as in the room test.
                        double distance = UnitUtils.Mm2MRound(IDBGeometryUtils.CalculateDistance(path), 2, MidpointRounding.AwayFromZero);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            minPath = path;
                        }
                    }
                    // Unlike the room test, a hydrant with no reachable entrance door, or a suite
                    // with none, is skipped silently. 5 passes and 5.01 is reported.
                    if (minPath == null || minDistance <= 5) continue;
                    var issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssuePolyline(
                        IssueModelUtils.GetIssuePolyline(minPath, $"消火栓距离户门距离 = {minDistance} m", PolylineType.Bidirectional));
                    issueAnnotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(minPath.First()));
                    issueAnnotation.AddIssueIcon(issueIcons);
                    var description3 = new Description($"跃层住宅中{suite.Name}的消火栓与最近的户门间直线距离为{minDistance}m，不方便使用");
                    // The component is looked up in the full hydrant dictionary by the same id
                    // used to key hydrantPoint3ds.
                    var component = IssueModelUtils.GetComponent(hydrantDic[hydrantId], description3, allSuiteComponents, issueAnnotation);
                    issueDic.AddComponent(new IssueCaseInfo("2", description2, LegendId.DuplexHydrant), component);
                }
            }
            return new IssueModel(issueDic);
        }
        /// <summary>
        /// A door is an entrance door when it shares a storey with any of the suite's type spaces
        /// and lies beside that space's 2D boundary loops. The first such space returns true, and a
        /// suite with no type spaces yields false.
        /// </summary>
        private bool IsEntranceDoor(Door door, DuplexSuite suite)
        {
            foreach (Space suiteType in suite.SuiteTypes)
            {
                if (door.IsSameStorey(suiteType) && 
                    CheckUtils.BesideBoundaryLoop2d(JsonConverter.ConvertJsonToBoundaryLoops2d(suiteType.BoundaryLoops), door))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
