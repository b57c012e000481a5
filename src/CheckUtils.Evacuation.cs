/*
 * Evacuation checks over the building model: corridor width between door-to-door routes, whether a
 * corridor has rooms on one side only, which doors and stairs count for evacuation, and evacuation
 * distances from doors to safety exits and from rooms to doors. Doors, walls, spaces and stairs
 * are read from _data, and routes come from the storey and space graphs held by ModelGraph. Both
 * distance checks pick their doors through GetEvacuationDoors or the suite entrance doors, then
 * add one component per door or room to the caller's IssueDic. CheckAisleWidth instead hands back
 * its width and annotation through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// 求所有点对，找到最小路径，与这些路径构成线段有交点的线段就是无效的线段
        /// </summary>
        public static bool CheckAisleWidth(SpaceGraph aisleGraph, double distLimit, List<Door> doorList, out double minWidth, out IssueAnnotation annotation)
        {
            // db is both the search reach passed to the distance helpers and the width reported
            // when nothing is found; it is at least 20000 even when distLimit is smaller.
            var db = System.Math.Max(20000.0, distLimit);
            minWidth = 0.0;
            annotation = null;
            var z = aisleGraph.MainSpace.GetStorey().Elevation;
            var spaceBoundary = aisleGraph.OuterBoundary;
            var innerBoundaryList = aisleGraph.InnerBoundaries;

            #region 收缩边界线

            var offsetTool = new Geom2dOffsetTool();

            // The outer boundary is offset by -3 and every inner boundary by +3, and the results
            // are joined as one region with holes, so door points are snapped onto this inset
            // region rather than onto the raw space outline.
            var solidBoundary = offsetTool.Perform(spaceBoundary, -3.0);
            foreach (var innerBoundary in innerBoundaryList)
            {
                solidBoundary.AddHole(offsetTool.Perform(innerBoundary, 3.0));
            }

            #endregion 收缩边界线

            #region 获取所有内外边界线

            var allCurves = new List<ICurve2d>();

            // Outer-boundary curves are kept apart from inner-boundary curves because each group
            // is measured against a different set of targets below, while allCurves holds both for
            // the segment-to-segment test.
            var centerCurves = new List<ICurve2d>();
            var innerCurves = new List<ICurve2d>();

            //获取中心线
            for (int i = 0; i < spaceBoundary.NbCurves(); i++)
            {
                centerCurves.Add(spaceBoundary.Curve(i));
            }

            //获取内边线
            foreach (var innerBoundary in innerBoundaryList)
            {
                for (int i = 0; i < innerBoundary.NbCurves(); i++)
                {
                    innerCurves.Add(innerBoundary.Curve(i));
                }
            }

            allCurves.AddRange(centerCurves);
            allCurves.AddRange(innerCurves);

            #endregion 获取所有内外边界线

            #region 计算疏散距离

            // Only doors that connect to this aisle graph count; with fewer than two there is no
            // door-to-door route, so the check reports nothing.
            var doors = doorList.FindAll(d => aisleGraph.ConnectToSpaceGraph(d));
            if (doors.Count < 2)
            {
                return false;
            }

            var maxPaths = new List<Segment2d>();
            var doorLocations = new List<Point2d>();
            foreach (var d in doors)
            {
                var p1 = d.StrLocation.ToPoint2d();
                // Each door location is moved to its nearest point on the inset region; a door
                // with no such point is dropped, so the two-door guard above does not ensure two
                // points here.
                var p2 = BoundarySurface2dUtils.GetClosestPoint(p1.Value, solidBoundary, out var _);
                if (p2.HasValue)
                {
                    doorLocations.Add(p2.Value);
                }
            }

            if (doorLocations.Count > 1)
            {
                // maxPaths stays empty unless at least two snapped points exist, and an empty list
                // ends the check on the next test.
                maxPaths = GetAllMinPaths(solidBoundary, doorLocations);
            }

            if (!maxPaths.Any())
            {
                return false;
            }

            #endregion 计算疏散距离

            #region 检查宽度判断

            var invalidRecords = new List<InvalidPair>();
            //先考虑走廊宽度
            foreach (var curve in centerCurves)
            {
                // Only straight outer segments are measured; arcs and other curve kinds on the
                // outer boundary are passed over.
                if (curve is Segment2d seg0)
                {
                    //找最近的点到点,清除重复
                    if (GetMinDistanceInvalidCurveofPoint((curve as Segment2d).StartPoint, innerCurves, db, maxPaths, out var minRes))
                    {
                        invalidRecords.Add(new InvalidPair(curve, minRes.Item1, minRes.Item2));
                    }

                    //找最近的线对线，线对线垂线，点对线垂线，点对线中点垂线
                    if (GetMinDistanceInvalidCurveofSegment(seg0, allCurves, System.Math.PI / 2.0, db, maxPaths, out var vMinRes))
                    {
                        invalidRecords.Add(new InvalidPair(curve, vMinRes.Item1, vMinRes.Item2));
                    }
                }
            }

            // Each inner boundary contributes at most one record, its shortest hit: the dictionary
            // is keyed by dimension length, so equal lengths overwrite each other and the minimum
            // key is taken after all other boundaries are tried.
            for (int i = 0; i < innerBoundaryList.Count; i++)
            {
                //with inner boundary
                var curInner = innerBoundaryList[i];
                Dictionary<double, InvalidPair> lineKVs = new Dictionary<double, InvalidPair>();
                for (int k = 0; k < innerBoundaryList.Count; k++)
                {
                    BoundarySurface2d listInner = innerBoundaryList[k];
                    //same inner boundary: use outer boundary instead
                    if (k == i)
                    {
                        listInner = spaceBoundary;
                    }

                    //inner boundary
                    var otherCurves = new List<ICurve2d>();
                    for (int n = 0; n < listInner.NbCurves(); n++)
                    {
                        otherCurves.Add(listInner.Curve(n));
                    }

                    for (int n = 0; n < curInner.NbCurves(); n++)
                    {
                        var vv = curInner.Curve(n);
                        if (vv is Segment2d v)
                        {
                            //找最近的点到点,清除重复
                            if (GetMinDistanceInvalidCurveofPoint((vv as Segment2d).StartPoint, otherCurves, db, maxPaths, out var minRes))
                            {
                                lineKVs[minRes.Item2.GetLength()] = new InvalidPair(vv, minRes.Item1, minRes.Item2);
                            }

                            //找最近的线对线，线对线垂线，点对线垂线，点对线中点垂线
                            if (GetMinDistanceInvalidCurveofSegment(v, allCurves, -System.Math.PI / 2.0, db, maxPaths, out var vMinRes))
                            {
                                lineKVs[vMinRes.Item2.GetLength()] = new InvalidPair(vv, vMinRes.Item1, vMinRes.Item2);
                            }
                        }
                    }
                }

                if (lineKVs.Any())
                {
                    var minLength = lineKVs.Keys.Min();
                    invalidRecords.Add(lineKVs[minLength]);
                }
            }

            RemoveRedundantPairs(invalidRecords);

            #endregion 检查宽度判断

            #region 生成Annotation

            // If no record survives, the method returns false with minWidth set to db.
            minWidth = db;

            if (!invalidRecords.Any())
            {
                return false;
            }

            // Before filtering, minWidth becomes the shortest dimension of all records, so a false
            // return after the filter still reports the narrowest width found, which is at least
            // distLimit.
            minWidth = invalidRecords.Min(x => x.DimensionSegment.GetLength());

            // dimensionSs is a deferred query and is evaluated again by Any, Min and the loop.
            // Example with distLimit 1400 and dimensions 1200 and 1500: only 1200 remains,
            // minWidth becomes 1200 and one segment is annotated.
            var dimensionSs = invalidRecords.Select(x => x.DimensionSegment).ToList().Where(x => (x.GetLength() < distLimit));

            if (!dimensionSs.Any())
            {
                return false;
            }
            minWidth = dimensionSs.Min(x => x.GetLength());

            annotation = new IssueAnnotation();

            foreach (var line in dimensionSs)
            {
                var p1 = line.StartPoint;
                var p2 = line.EndPoint;
                // Each failing dimension is raised to the storey elevation and labelled with its
                // length, rounded to three places away from zero, against the limit.
                annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(new Segment3d(p1.To3d(z), p2.To3d(z)), "疏散走道宽度：" + UnitUtils.Mm2MRoundString(p1.Distance(p2), 3, MidpointRounding.AwayFromZero) + "< " + UnitUtils.Mm2MString(distLimit)));
            }
            return true;

            #endregion 生成Annotation
        }

        public static bool IsAisleOneSideRoom(Space aisle)
        {
            var stowDic = GetSpaceToWallDic();
            var wallsInStorey = _data.Get<Wall>().FindAll(o => aisle.IsSameStorey(o));
            var doorsInStorey = _data.Get<Door>().FindAll(o => aisle.IsSameStorey(o));
            // stowDic must have an entry for the aisle's Id, or the indexer throws. Only walls
            // bounding the aisle that also host at least one door on the same storey are kept.
            var attachedWalls = wallsInStorey.FindAll(o => stowDic[aisle.Id].Contains(o.Id)).Where(o => doorsInStorey.Any(x => x.HostId == o.Id)).ToList();

            // With fewer than two door-bearing walls, the aisle is treated as having rooms on one
            // side.
            if (attachedWalls.Count() < 2)
            {
                return true;
            }

            // Only the two longest door-bearing walls, by plan length, decide the result: if they
            // are parallel the doors face each other across the aisle and false is returned,
            // otherwise true.
            var orderdWalls = attachedWalls.OrderByDescending(o => o.StrLocation.ToSegment2d().GetLength()).ToList();
            var l1 = orderdWalls[0].StrLocation.ToSegment3d();
            var l2 = orderdWalls[1].StrLocation.ToSegment3d();

            return LineUtils.IsParallel(l1, l2) ? false : true;
        }

        /// <summary>
        ///《建规》6.4.2通向相邻防火分区的疏散走道或疏散楼梯其通向走道的门或楼梯至室外安全出口的最大距离
        /// </summary>
        public static List<Door> GetEvacuationDoors()
        {
            return GetEvacuationDoors(_data.Get<Door>(), _data.Get<Space>());
        }

        /// <summary>
        /// The evacuation doors among the given doors, judged by the given spaces only.
        /// </summary>
        public static List<Door> GetEvacuationDoors(List<Door> doors, IEnumerable<Space> spaces)
        {
            List<Space> aisles = spaces.Where(x => x.Is(SpaceCategory.Corridor)).ToList();
            List<Space> outsideCorridors = spaces.Where(x => x.Is(SpaceCategory.OutsideCorridor)).ToList();
            List<Space> frontsRooms = spaces.Where(x => x.Is(SpaceCategory.NormalRoom)).ToList();
            List<Space> staircases = spaces.Where(x => x.Is(SpaceCategory.Staircase)).ToList();
            // A base evacuation door opens onto a corridor or outside corridor, touches no
            // staircase or normal room, and has both room ids valid.
            var result = doors.FindAll(x => (x.ConnectToSpaces(aisles) || x.ConnectToSpaces(outsideCorridors)) && !x.ConnectToSpaces(staircases) && !x.ConnectToSpaces(frontsRooms) && x.RoomIdBothValid());

            //overlay阳台报告
            List<Space> balconyRooms = spaces.Where(x => x.Is(SpaceCategory.BalconyRoom)).ToList();
            // Doors between a balcony room and a normal room are added next, then first-floor
            // evacuation doors; the Id test keeps a door from being listed twice, and base results
            // keep their places at the front.
            foreach (Door door in doors.FindAll(x => x.ConnectToSpaces(balconyRooms) && x.ConnectToSpaces(frontsRooms)))
            {
                if (!result.Any(x => x.Id == door.Id))
                {
                    result.Add(door);
                }
            }

            foreach (Door door in doors.FindAll(x => IsFirstFloorEvacuationDoor(x)))
            {
                if (!result.Any(x => x.Id == door.Id))
                {
                    result.Add(door);
                }
            }

            return result;
        }

        /// <summary>
        ///《建规》第5.5.25条 室外安全出口
        /// </summary>
        public static void CheckEvacuationPathsInAisles(double? minDoorDistance, double? minPocketDoorDistance, string compoDesStr, Description issueDes, ref IssueDic issueDic, bool hasSprinkler = false)
        {
            List<Door> doors = new List<Door>();
            // Only "户门" and "房间疏散门" select doors; any other compoDesStr leaves the list empty and
            // no component is produced.
            if (compoDesStr == "户门")
            {
                doors = SuiteTypeUtils.GetEntranceDoors();
            }
            else if (compoDesStr == "房间疏散门")
            {
                doors = GetEvacuationDoors();
            }
            // Safety exits are fetched once and then split per storey by StoreyName, so a door is
            // only routed to exits on its own storey.
            var saftyExits = GetSafetyExits(false);
            foreach (var storey in StoreyUtils.GetStoreys())
            {
                var z = storey.Elevation;
                StoreyGraph storeygraph = ModelGraph.GetStoreyGraph(storey);
                var saftyExitsAtSameStorey = saftyExits.FindAll(x => x.StoreyName == storey.StoreyName);
                // A lambda cannot capture a ref parameter, so the dictionary reference is copied
                // to a local before the ForEach.
                var localIssueDic = issueDic;
                doors.FindAll(x => x.StoreyName == storey.StoreyName).ForEach(x =>
                {
                    FindClosestSafetyExit findResult = new FindClosestSafetyExit(storeygraph, x, saftyExitsAtSameStorey);

                    var pathRes = findResult.GetEvacuationPath(DoorLocation.CenterPoint);

                    // A door with no route to any exit gets a component stating it cannot reach a
                    // safety exit, and no distance check is done.
                    if (pathRes == null)
                    {
                        Description noPathDesc = new Description(storey.StoreyName + "直通疏散走道的" + compoDesStr + "无法直通安全出口", false);
                        var noPathComponent = IssueModelUtils.GetComponent(x, noPathDesc);
                        localIssueDic.AddComponent(new IssueCaseInfo("0", issueDes, LegendId.EvacuationDoor1, ViewType.Normal), noPathComponent);
                        return;
                    }

                    DrawPath.SavePath(pathRes.Value.Path, true);

                    {
                        ComponentResult result = ComponentResult.Success;
                        AnnotationColor color = AnnotationColor.Red;
                        var path = pathRes.Value;
                        double dis = path.GetDistance(2); // 最近距离 只计算到安全出口门口
                        Description des1 = new Description(storey.StoreyName + "直通疏散走道的" + compoDesStr + "至最近安全出口的直线距离为" + UnitUtils.ToMString(dis), false);
                        bool isBetween2SafetyExit = findResult.GetDoorLocationType() == DoorLocationType.BetweenTwoSafetyExit;

                        // The limit depends on where the door sits: between two safety exits uses
                        // minDoorDistance, otherwise minPocketDoorDistance; if that limit is null,
                        // no component is added for the door.
                        double? maxDistance = isBetween2SafetyExit ? minDoorDistance : minPocketDoorDistance;
                        if (maxDistance.HasValue)
                        {
                            var threshold = maxDistance.Value;
                            //检查路径是否与开敞式疏散走廊相交，如果路径有穿过开敞式疏散走廊，则疏散距离加5m
                            bool passByOpenOutsideCorridor = findResult.IsPassByOpenOutsideCorridor(path);
                            // Passing an open outside corridor raises the limit by 5, and ending
                            // in a staircase lowers it by 5 between two exits or by 2 otherwise.
                            // Example: limit 40, open corridor passed, staircase end between two
                            // exits gives 40 + 5 - 5 = 40.
                            if (passByOpenOutsideCorridor)
                            {
                                threshold += 5;
                            }

                            //目的地是Staircase
                            if (path.EndGraphicElement is Space s && s.Is(SpaceCategory.Staircase))
                            {
                                if (isBetween2SafetyExit)
                                {
                                    threshold -= 5;
                                }
                                else
                                {
                                    threshold -= 2;
                                }
                            }
                            // A distance equal to the limit passes; only a strictly greater one
                            // fails.
                            if (dis > threshold)
                            {
                                result = ComponentResult.Failure;
                                des1.Append("大于" + UnitUtils.ToMString(threshold), Separator.Space);
                            }
                            else
                            {
                                result = ComponentResult.Success;
                                color = AnnotationColor.DarkGreen;
                                des1.Append("不大于" + UnitUtils.ToMString(threshold), Separator.Space);
                            }

                            // The path is drawn as an arrow at the storey elevation, red on
                            // failure and dark green on pass, labelled with the calculation
                            // expression built for this path.
                            var polyline = path.GetPath3d(z).GetIssuePolyline((findResult.GetCalculationExpression(path, compoDesStr, hasSprinkler)).ToString(), PolylineType.Arrow, color);
                            IssueAnnotation annotation = new IssueAnnotation();
                            annotation.AddIssuePolyline(polyline);

                            var endObj = path.EndGraphicElement;
                            List<GraphicElement> residualObjs = new List<GraphicElement>() { endObj };
                            var icon = endObj.GetSaftyExitIcon();
                            annotation.AddIssueIcon(icon);

                            var comp = IssueModelUtils.GetComponent(result, x, des1, residualObjs, annotation);
                            localIssueDic.AddComponent(new IssueCaseInfo("0", issueDes, LegendId.EvacuationDoor1, ViewType.Normal), comp);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 房间（户）内任一点至最近的直通疏散走道的疏散门（户门）的直线距离不应大于 maxDistance：
        /// 每个能走到这些门的房间，取其最不利点至最近一个门的疏散路径
        /// </summary>
        public static void CheckEvacuationPathsInSpaceGraph(double maxDistance, string compoDesStr, Description issueDes, ref IssueDic issueDic)
        {
            // Any compoDesStr other than "户门" falls back to the evacuation doors.
            List<Door> doors = compoDesStr == "户门" ? SuiteTypeUtils.GetEntranceDoors() : GetEvacuationDoors();
            if (!doors.Any())
            {
                return;
            }
            // Corridors, staircases and front rooms lead to the doors rather than being served by
            // them, so they are not measured; nor are rooms outside every room group, which have
            // no place in a storey graph.
            var rooms = _data.GetRooms().FindAll(x => !x.IsOneOf(SpaceCategory.Corridor, SpaceCategory.OutsideCorridor,
                SpaceCategory.OpenOutsideAisle, SpaceCategory.Staircase, SpaceCategory.FrontRoom) && ModelGraph.GetSpaceGraph(x) != null);
            foreach (var room in rooms)
            {
                // Each room is measured from path vertices to the doors rather than from the door
                // centre used for the aisle check.
                var path = new FindMUFPath(room, doors).GetEvacuationPath(DoorLocation.VertexPoint);
                // No such door can be reached from the room without passing another one first.
                if (path == null)
                {
                    continue;
                }
                var storey = StoreyUtils.GetStorey(room);
                double dis = path.Value.GetDistance(2);
                // Equality passes, so a distance exactly at maxDistance is reported as not greater
                // than the limit.
                bool pass = !(dis > maxDistance);
                var des = new Description(storey.StoreyName + room.Name + "内任一点至最近" + compoDesStr + "的直线距离为" + UnitUtils.ToMString(dis), false);
                des.Append((pass ? "不大于" : "大于") + UnitUtils.ToMString(maxDistance), Separator.Space);
                var annotation = new IssueAnnotation();
                annotation.AddIssuePolyline(IssueModelUtils.GetIssuePolyline(path.Value.GetPath3d(storey.Elevation), "D = " + UnitUtils.ToMString(dis),
                    PolylineType.Arrow, pass ? AnnotationColor.DarkGreen : AnnotationColor.Red, 5));
                var relatedObjs = new List<GraphicElement>() { path.Value.EndGraphicElement };
                var comp = IssueModelUtils.GetComponent(pass ? ComponentResult.Success : ComponentResult.Failure, room, des, relatedObjs, annotation);
                issueDic.AddComponent(new IssueCaseInfo("0", issueDes, LegendId.EvacuationDoor1, ViewType.Normal), comp);
            }
        }

        /// <summary>
        /// 获取IDBGeometry对象最下面曲线的轮廓
        /// </summary>
        /// <param name="obj">IDBGeometry对象</param>
        /// <param name="botSegments3d">最下面曲线的轮廓</param>
        public static bool GetBottomCurveLoops(GraphicElement obj, out List<Segment3d> botSegments3d)
        {
            // The out list is set before any test, so callers get an empty list, never null, when
            // false is returned.
            botSegments3d = new List<Segment3d>();
            var geomObj = new IDBGeometry(obj);
            if (!geomObj.IsVaild)
            {
                return false;
            }
            // Bottom-surface segments, found with tolerance 1e-06, are sorted into loops; only the
            // first loop is returned and any further loops are ignored.
            var boundaryCurves = CurveUtils.SortSegment3d(geomObj.GetBottomSurface(1e-06));
            if (!boundaryCurves.Any())
            {
                return false;
            }

            botSegments3d = boundaryCurves.First();

            return true;
        }

        public static List<Stair> GetEvacuationStairs()
        {
            var result = new List<Stair>();
            List<Stair> allStairs = _data.Get<Stair>();
            // The staircase spaces are read once and shared by the test for every stair.
            List<Space> scList = StaircaseUtils.GetStaircase();
            allStairs.ForEach(s =>
            {
                if (IsEvacuationStair(s, scList))
                {
                    result.Add(s);
                }
            });
            return result;
        }

        public static bool IsEvacuationStair(Stair stair, List<Space> scList)
        {
            // A stair already flagged as evacuation is accepted without any geometric test.
            if (stair.IsEvacuation)
            {
                return true;
            }
            var box = stair.GetBoundingBox();
            foreach (var sc in scList)
            {
                // The staircase location must convert to a point, since Value is read directly. A
                // stair belongs to a staircase when that location's height lies within the stair's
                // bounding box heights (tolerance 1e-06) and the box centre falls inside the space
                // outline in plan.
                var scPoint3d = sc.StrLocation.ToPoint3d().Value;
                if (scPoint3d.Z.IsBetween(box.Min.Z, box.Max.Z, 1e-06) && BoundarySurface2dUtils.IsPointInsideSurface(box.Center.To2d(), sc.GetSpaceBoundary()))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool GetStairInRooms(Stair stair, out List<Space> stairInRooms)
        {
            // Uses the same height and plan test as IsEvacuationStair but collects every matching
            // staircase, so the out list may hold more than one space; it is empty, not null, when
            // none match.
            stairInRooms = new List<Space>();
            List<Space> scList = StaircaseUtils.GetStaircase();
            var box = stair.GetBoundingBox();
            foreach (var sc in scList)
            {
                var scPoint3d = sc.StrLocation.ToPoint3d().Value;
                if (scPoint3d.Z.IsBetween(box.Min.Z, box.Max.Z, 1e-06) && BoundarySurface2dUtils.IsPointInsideSurface(box.Center.To2d(), sc.GetSpaceBoundary()))
                {
                    stairInRooms.Add(sc);
                }
            }
            return stairInRooms.Any();
        }
    }
}
