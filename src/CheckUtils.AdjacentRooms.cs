/*
 * Geometry and rule helpers for building checks. They pick an element's horizontal outline and
 * gather the slab, beam, ceiling, pipe, duct and tray elements from the shared _data store. They
 * test step tread sizes, tread count and slope, appending the result text to a shared Description.
 * They find rooms directly above or below a room, either by estimated overlap ratio or by outline
 * overlap and containment. They also find slabs and walls that adjoin a space. One routine raises
 * issues when the walking distance from a space's unfavorable vertices to the nearest listed
 * element exceeds a limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBAlgorithm;
using FENBEVO.IDBModel;
using Component = FENBEVO.IDBCommon.Component;
using Point3d = FENBEVO.GeomAlgoWrapper.Point3d;
namespace FENBEVO.IDBAlgorithm
{
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// Returns an element's horizontal outline in surfOutline, chosen from its top and bottom
        /// surfaces. Each surface's segments are sorted into loops and only the first loop is kept.
        /// If only one side yields a loop, that loop is used. If both do, their 2D projected areas
        /// are compared and the larger wins, with ties going to the bottom. The result is true only
        /// when the chosen outline has at least three segments, so an empty or degenerate loop
        /// returns false.
        /// </summary>
        public static bool GetGraphicElementHorizontalSurfaceOutline(GraphicElement graEle, out List<Segment3d> surfOutline)
        {
            surfOutline = new List<Segment3d>();
            IDBGeometry geometry = new IDBGeometry(graEle);
            if (!geometry.IsVaild) return false;
            // Both surfaces are read with a 1e-6 tolerance and ordered into loops by SortSegment3d
            // before the first loop is taken.
            var topLists = CurveUtils.SortSegment3d(geometry.GetTopSurface(1e-6));
            var botLists = CurveUtils.SortSegment3d(geometry.GetBottomSurface(1e-6));
            if (!topLists.Any() && !botLists.Any())
            {
                return false;
            }
            var outlineTop = new List<Segment3d>();
            var topSFace2d = new BoundarySurface2d();
            if (topLists.Any())
            {
                outlineTop = topLists.First();
                outlineTop.ForEach(o => topSFace2d.AppendBoundary(o.To2d()));
            }
            var outlineBot = new List<Segment3d>();
            var botSFace2d = new BoundarySurface2d();
            if (botLists.Any())
            {
                outlineBot = botLists.First();
                outlineBot.ForEach(o => botSFace2d.AppendBoundary(o.To2d()));
            }
            // This is true when exactly one side produced a non-empty loop; when both are empty
            // the else branch compares two zero areas and returns an empty outline.
            if (outlineTop.Any() != outlineBot.Any())
            {
                surfOutline = outlineTop.Any() ? outlineTop : outlineBot;
            }
            else
            {
                double topArea = topSFace2d.GetArea();
                double botArea = botSFace2d.GetArea();
                surfOutline = (topArea > botArea) ? outlineTop : outlineBot;
            }
            return surfOutline.Count > 2;
        }

        /// <summary>
        /// 获取与净高相关的构件
        /// </summary>
        /// <returns></returns>
        public static List<GraphicElement> GetNetHeightRelatedElements()
        {
            // Elements are added in a fixed type order: slabs, beams, ceilings, water pipes, air
            // ducts, then cable trays.
            List<GraphicElement> res = new List<GraphicElement>();

            res.AddRange(_data.Get<Slab>());
            res.AddRange(_data.Get<Beam>());
            res.AddRange(_data.Get<Ceiling>());
            res.AddRange(_data.Get<WaterPipe>());
            res.AddRange(_data.Get<AirDuct>());
            res.AddRange(_data.Get<CableTray>());
            return res;
        }


        /// <summary>
        /// Checks tread depth and height together. Both messages are always appended, so the
        /// description reports both values even when the first check fails. Depth passes when it is
        /// at or above stepDepthLimit and height passes when it is at or below stepHeightLimit,
        /// each with a tolerance of 3. The result is Fail if either check fails.
        /// </summary>
        public static ComponentResult CheckStepDepthHeight(Step step, double stepDepthLimit, double stepHeightLimit, ref Description componentDesStr)
        {
            bool depthFlag = CheckDimension(step.TreadDepth, stepDepthLimit, RelationOption.GreaterThanOrEqualTo, 3d);
            // A passed check inserts the negating word so the sentence reads as compliant; a
            // failed check leaves it out.
            string strLimitDepth = depthFlag ? "不" : "";
            // The blank-space separator is used only if the description already holds text, so the
            // first appended phrase gets no leading space.
            componentDesStr.Append($"踏步宽度为{step.TreadDepth.Mm2MRoundString()}，{strLimitDepth}小于{stepDepthLimit.Mm2MString()}", componentDesStr.IsValid() ? Separator.BlankSpace : Separator.Null);

            bool heightFlag = CheckDimension(step.TreadHeight, stepHeightLimit, RelationOption.LessThanOrEqualTo, 3d);
            string strLimitHeight = heightFlag ? "不" : "";
            componentDesStr.Append($"踏步高度为{step.TreadHeight.Mm2MRoundString()}，{strLimitHeight}大于{stepHeightLimit.Mm2MString()}", componentDesStr.IsValid() ? Separator.BlankSpace : Separator.Null);
            if (!depthFlag || !heightFlag)
            {
                return ComponentResult.Fail;
            }

            return ComponentResult.Pass;

        }

        /// <summary>
        /// Passes only when the tread count is between 3 and 18 inclusive. For example, 2 fails as
        /// too few, 19 fails as too many, and 3 or 18 pass. Each branch appends exactly one phrase
        /// with a blank-space separator.
        /// </summary>
        public static ComponentResult CheckStepTreadNumber(Step step, ref Description componentDesStr)
        {
            ComponentResult componentResult = ComponentResult.Fail;
            if (step.TreadNumber < 3)
                componentDesStr.Append($"少于3级", Separator.BlankSpace);
            else if (step.TreadNumber > 18)
                componentDesStr.Append($"超过18级", Separator.BlankSpace);
            else
            {
                componentResult = ComponentResult.Pass;
                componentDesStr.Append($"不少于3级，不超过18级", Separator.BlankSpace);
            }
            return componentResult;
        }

        public static ComponentResult CheckStepSlope(Step step, double slopeLimit, ref Description componentDesStr)
        {
            // The slope angle in degrees is atan(height / depth) converted from radians. For a 150
            // high by 300 deep tread, atan(0.5) is about 26.565°, which rounds to 26.6° on the
            // next line.
            double slope = Math.Atan(step.TreadHeight / step.TreadDepth) / Math.PI * 180.0;
            double roundSlope = slope.RoundAwayFromZero(1);
            // The rounded angle, not the raw one, is compared with slopeLimit, so a raw 30.04°
            // rounds to 30.0° and passes a limit of 30.
            var slopeFlag = CheckDimension(roundSlope, slopeLimit, RelationOption.LessThanOrEqualTo, 1e-6);
            string strLimit = slopeFlag ? "不" : "";
            componentDesStr.Append($"{roundSlope}°，{strLimit}大于30°", "");
            if (!slopeFlag)
            {
                return ComponentResult.Fail;
            }

            return ComponentResult.Pass;
        }

        /// <summary>
        /// Resolves the target room's storey number and parses its boundary loops, then delegates
        /// the overlap test to FindDownUpRoomsInRoomLoops. It returns false early if the room has
        /// no storey or its loops cannot be parsed.
        /// </summary>
        public static bool FindDownUpRooms(Space targetRoom, List<Space> allRooms, out List<Space> downUpRooms, bool getDownRoom = true, int estimateSegments = 20, double rejectRatio = 0.35)
        {
            downUpRooms = new List<Space>();
            var storey = targetRoom.GetStorey();
            if (storey == null) return false;
            var no = storey.GetStoreyNo();
            var newloops = targetRoom.BoundaryLoops.ConvertJsonToBoundaryLoops3d();
            List<List<Segment3d>> roomLoops = new List<List<Segment3d>>();
            var isSuccess = CurveUtils.ParseBoundLine(newloops, out roomLoops);
            if (!isSuccess)
            {
                return false;
            }

            return FindDownUpRoomsInRoomLoops(roomLoops, no, allRooms, out downUpRooms, getDownRoom, estimateSegments, rejectRatio);
        }

        /// <summary>
        /// Variant of FindDownUpRooms that accepts a room on the adjacent storey when its outer
        /// loop overlaps the target's outer loop or either loop lies inside the other. It does not
        /// use an area ratio.
        /// </summary>
        public static bool FindDownUpRoomsByInserted(Space targetRoom, List<Space> allRooms, out List<Space> downUpRooms, bool getDownRoom = true)
        {
            downUpRooms = new List<Space>();
            var storey = targetRoom.GetStorey();
            if (storey == null) return false;
            var no = storey.GetStoreyNo();
            var newloops = targetRoom.BoundaryLoops.ConvertJsonToBoundaryLoops3d();
            List<List<Segment3d>> roomLoops = new List<List<Segment3d>>();
            var isSuccess = CurveUtils.ParseBoundLine(newloops, out roomLoops);
            if (!isSuccess)
            {
                return false;
            }

            foreach (var r in allRooms)
            {
                // Rooms with zero area are skipped before any geometry is parsed.
                if (r.Area == 0)
                {
                    continue;
                }
                var st = r.GetStorey();

                if (st == null)
                    continue;
                var nextRoomStoreyNo = st.GetStoreyNo();
                //需要判断上下层
                if (getDownRoom)
                {
                    // With getDownRoom the candidate must be exactly one storey number below the
                    // target, for example storey 2 for a target on storey 3. Otherwise it must be
                    // exactly one above.
                    if (nextRoomStoreyNo + 1 != no)
                    {
                        continue;
                    }
                }
                else
                {
                    if (nextRoomStoreyNo - 1 != no)
                    {
                        continue;
                    }
                }
                List<List<Segment3d>> nextRoomLoops = new List<List<Segment3d>>();
                var nextLoops = r.BoundaryLoops.ConvertJsonToBoundaryLoops3d();
                if (!CurveUtils.ParseBoundLine(nextLoops, out nextRoomLoops)) continue;

                // The target's outer loop is taken inside the loop; a candidate is skipped
                // whenever either outer loop comes back empty.
                var roomOutLoop = CurveUtils.GetOutsideLoop(roomLoops);
                if (!roomOutLoop.Any()) continue;
                var nextRoomOutloop = CurveUtils.GetOutsideLoop(nextRoomLoops);
                if (!nextRoomOutloop.Any()) continue;

                if (CurveUtils.IsOverLap(roomOutLoop, nextRoomOutloop) ||
                    CurveUtils.IsInsideCurveLoop(roomOutLoop, nextRoomOutloop) ||
                    CurveUtils.IsInsideCurveLoop(nextRoomOutloop, roomOutLoop))
                {
                    downUpRooms.Add(r);
                }
            }

            return downUpRooms.Any();
        }

        /// <summary>
        /// Collects the rooms on the storey directly below (getDownRoom) or above levelNo whose
        /// estimated overlap with the given loops reaches rejectRatio. The ratio is estimated with
        /// estimateSegments as its resolution. It returns whether any room was found.
        /// </summary>
        public static bool FindDownUpRoomsInRoomLoops(List<List<Segment3d>> bathRoomLoops, int levelNo, List<Space> allRooms, out List<Space> downUpRooms, bool getDownRoom = true, int estimateSegments = 20, double rejectRatio = 0.35)
        {
            downUpRooms = new List<Space>();
            foreach (var r in allRooms)
            {
                if (r.Area == 0)
                {
                    continue;
                }
                //相邻也可能是上层房间，需要再次判断是不是上层
                var st = r.GetStorey();
                if (st == null)
                    continue;
                var nextRoomStoreyNo = st.GetStoreyNo();
                //需要判断上下层
                if (getDownRoom)
                {
                    if (nextRoomStoreyNo + 1 != levelNo)
                    {
                        continue;
                    }
                }
                else
                {
                    if (nextRoomStoreyNo - 1 != levelNo)
                    {
                        continue;
                    }
                }

                var nextLoops = r.BoundaryLoops.ConvertJsonToBoundaryLoops3d();
                List<List<Segment3d>> roomLoops = new List<List<Segment3d>>();
                if (!CurveUtils.ParseBoundLine(nextLoops, out roomLoops)) continue;
                // The candidate's loops are passed first and the given loops second. The returned
                // ratio is then compared against rejectRatio.
                var rote = CurveUtils.EstimateOverlapAreaPerRightArea(roomLoops, bathRoomLoops, estimateSegments);

                //重叠面积小于设定值，不视为上下层空间
                if (rote < rejectRatio)
                {
                    continue;
                }
                downUpRooms.Add(r);
            }
            return downUpRooms.Any();
        }

        /// <summary>
        /// Keeps a running shortest segment from checkPt to a series of curves. disSeg2d is
        /// replaced only when it is null or the first extremum is closer than its current length.
        /// The method returns true only when it replaces disSeg2d, so callers can pass the same ref
        /// over many segments to end with the nearest one.
        /// </summary>
        public static bool GetDisToCurve(Point2d checkPt, Segment2d seg2d, ref Segment2d disSeg2d)
        {
            var ext = new Extrema2dPoint2Curve(seg2d);

            ext.Perform(checkPt);
            // No extremum means no projection was found, and disSeg2d is left unchanged.
            if (ext.NbExt() == 0)
            {
                return false;
            }
            //存储最小的那条线段
            if (disSeg2d == null || ext.Distance(0) < disSeg2d.GetLength())
            {
                var nearestPt2d = ext.Point(0);
                // A point lying on the segment would give a zero-length segment, so it is rejected
                // and the previous shortest segment is kept.
                if (checkPt.IsAlmostEqualTo(nearestPt2d))
                {
                    return false;
                }
                disSeg2d = new Segment2d(checkPt, nearestPt2d);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 碰到设备等，暂时不算障碍物，如果有路要避免经过
        /// </summary>
        /// <param name="graEleList"></param>
        /// <param name="storey"></param>
        /// <param name="targetSpaces"></param>
        /// <param name="distLimit"></param>
        /// <param name="issueDes"></param>
        /// <param name="compoDesStr"></param>
        /// <param name="issueDic"></param>
        public static void CheckAllGraphicElementsDistPathMatInSpaceGraph(List<GraphicElement> graEleList, Storey storey, List<Space> targetSpaces, double distLimit, Description issueDes, string compoDesStr, ref IssueDic issueDic)
        {
            // Locations are looked up once per element and stay index-aligned with graEleList. An
            // element without a location keeps a null entry and is skipped for every vertex.
            StoreyGraph storeyGraph = ModelGraph.GetStoreyGraph(storey);
            List<Point2d?> gtLocations = graEleList.Select(x => storeyGraph.GetGraphicElementLocation(x)).ToList();

            List<Point2d> searchingPt2ds = new List<Point2d>();
            // Unfavorable vertices from all target spaces are concatenated without merging
            // duplicates, so a vertex shared by two spaces is evaluated twice.
            foreach (var targetSpace in targetSpaces)
            {
                SpaceGraph spaceGraph = storeyGraph.GetSpaceGraph(targetSpace);
                List<Point2d> tempPt2ds = spaceGraph.GetUnfavorableVertices(targetSpace);
                searchingPt2ds.AddRange(tempPt2ds);
            }

            int gtlLocationCnt = graEleList.Count();
            foreach (var pt2d in searchingPt2ds)
            {
                List<EvacuationPath> disPaths = new List<EvacuationPath>();
                for (int i = 0; i < gtlLocationCnt; i++)
                {
                    if (!gtLocations[i].HasValue)
                        continue;
                    Point2d endPt = gtLocations[i].Value;
                    // Only elements reachable from the vertex through the storey graph produce a
                    // path; unreachable ones are ignored.
                    if (!storeyGraph.Evaluate(pt2d, endPt, out var ptList))
                        continue;
                    var dis = ptList.CalculateDistance();
                    disPaths.Add(new EvacuationPath(null, graEleList[i], dis, ptList));
                }
                if (!disPaths.Any())
                    continue;
                // The shortest path among the reachable elements decides the result for this
                // vertex.
                EvacuationPath ep = disPaths.OrderBy(o => o.Dist).ToList().First();
                var dist = ep.GetDistance(2);
                // An issue is raised only when the distance is strictly greater than distLimit;
                // equal distances pass.
                if (DoubleExtend.IsGreater(dist, distLimit))
                {
                    Description componentDesStr = new Description($"{compoDesStr}为{dist.ToMString()}，大于规范规定的{distLimit.ToMString()}");
                    var endGraEle = ep.EndGraphicElement;
                    // The path is lifted to the Z of the nearest element's location point so the
                    // annotation polyline is drawn at that element's height.
                    var endZ = endGraEle.StrLocation.ToPoint3d().Value.Z;
                    var issuePolyline = IssueModelUtils.GetIssuePolyline(ep.GetPath3d(endZ), $"距离最近的{endGraEle.TypeName}的距离 = {dist.ToMString()}", PolylineType.DoublePolygon);
                    IssueAnnotation annotation = new IssueAnnotation();
                    annotation.AddIssuePolyline(issuePolyline);
                    Component comp = IssueModelUtils.GetComponent(endGraEle, componentDesStr, null, annotation);
                    // Every such vertex adds a component under the same issue case "2", with a
                    // common warning legend and plan view.
                    issueDic.AddComponent(new IssueCaseInfo("2", issueDes, LegendId.CommonWarning, ViewType.Plan), comp);
                }
            }
        }

        /// <summary>
        /// Collects every interior point of every path stored in the matrix, deduplicated with
        /// IsAlmostEqualTo. Null cells are skipped and paths of fewer than three points contribute
        /// nothing. For example, a path A, B, C, D contributes B and C. The result is true when at
        /// least one point was found.
        /// </summary>
        public static bool GetAllCornerPtsInPathMat(List<Point2d>[,] pathMat, out List<Point2d> cornerPt2ds)
        {
            cornerPt2ds = new List<Point2d>();
            // GetUpperBound returns the last index, so the loops use <= and start from the array's
            // own lower bounds.
            int rowNum = pathMat.GetUpperBound(0);
            int colNum = pathMat.GetUpperBound(1);
            for (int i = pathMat.GetLowerBound(0); i <= rowNum; i++)
            {
                for (int j = pathMat.GetLowerBound(1); j <= colNum; j++)
                {
                    List<Point2d> tempPt2ds = pathMat[i, j];
                    if (tempPt2ds == null)
                        continue;

                    int tempPt2dNum = tempPt2ds.Count();
                    // Starting at 1 and stopping before the last index excludes each path's start
                    // and end points.
                    for (int k = 1; k < tempPt2dNum - 1; k++)
                    {
                        Point2d tempPt2d = tempPt2ds[k];
                        // Each new point is checked against all points gathered so far, so
                        // near-equal corners from different paths are kept once.
                        if (!cornerPt2ds.Any(c => c.IsAlmostEqualTo(tempPt2d)))
                        {
                            cornerPt2ds.Add(tempPt2d);
                        }
                    }
                }
            }

            return cornerPt2ds.Any();
        }

        /// <summary>
        /// 获取空间相邻楼板进行分析
        /// 1.楼板和当前空间在同一平面，边界与空间边界完全重合
        /// 2.楼板在空间上一平面的边界，部分或者完全重合
        /// </summary>
        /// <param name="targetRoom"></param>
        /// <param name="floorList"></param>
        /// <param name="nearbySpacesCntFloors"></param>
        /// <returns></returns>
        public static bool GetNearbySpacesCntFloors(Space targetRoom, List<Slab> floorList,
            out List<Tuple<Slab, Space>> nearbySpacesCntFloors)
        {
            nearbySpacesCntFloors = new List<Tuple<Slab, Space>>();
            var storey = targetRoom.GetStorey();
            if (storey == null)
                return false;
            //获取本层及上层的楼板
            var storyFloors = floorList.FindAll(f => f.IsOnStorey(storey) || f.GetStorey() == StoreyUtils.GetAboveStorey(storey));
            var newloops = targetRoom.BoundaryLoops.ConvertJsonToBoundaryLoops3d();
            List<List<Segment3d>> roomLoops = new List<List<Segment3d>>();
            var isSuccess = CurveUtils.ParseBoundLine(newloops, out roomLoops);
            if (!isSuccess)
            {
                return false;
            }

            //取房间外轮廓
            var outerLoop = CurveUtils.GetOutsideLoop(roomLoops);
            foreach (var f in storyFloors)
            {
                // The slab's oriented minimum bounding box stands in for its outline, so a
                // non-rectangular slab is matched by its box, not its exact shape.
                var omb = f.GetOMBB();
                var edges = omb.GetEdges();
                List<Segment3d> floorBoundaryLoops = new List<Segment3d>();
                edges.ForEach(s => floorBoundaryLoops.Add(s.To3d()));
                if(floorBoundaryLoops == null) continue;

                // A slab is matched when its box overlaps the room's outer loop or either one lies
                // inside the other. Each match is paired with the target room itself.
                if (CurveUtils.IsOverLap(outerLoop, floorBoundaryLoops) ||
                    CurveUtils.IsInsideCurveLoop(outerLoop, floorBoundaryLoops) ||
                    CurveUtils.IsInsideCurveLoop(floorBoundaryLoops, outerLoop))
                {
                    nearbySpacesCntFloors.Add(new Tuple<Slab, Space>(f, targetRoom));
                }
            }
            return nearbySpacesCntFloors.Any();
        }

        /// <summary>
        /// 接壤墙，房间位于墙定位线两侧
        /// </summary>
        /// <param name="targetSpace"></param>
        /// <param name="relatedSpaces"></param>
        /// <param name="wallList"></param>
        /// <param name="wtosDic"></param>
        /// <param name="stowDic"></param>
        /// <param name="nearbySpacesCntWalls"></param>
        /// <returns></returns>
        public static bool GetNearbySpacesCntWalls(Space targetSpace, List<Space> relatedSpaces, List<Wall> wallList,
            Dictionary<long, List<long>> wtosDic,
            Dictionary<long, List<long>> stowDic,
            out List<Tuple<Wall, Space>> nearbySpacesCntWalls)
        {
            // stowDic maps a space id to its wall ids, and wtosDic maps a wall id to its space
            // ids. The target must appear in stowDic, and each of its walls must appear in wtosDic
            // to be examined.
            nearbySpacesCntWalls = new List<Tuple<Wall, Space>>();
            if (!stowDic.ContainsKey(targetSpace.Id))
            {
                return false;
            }
            // The target's location point is taken with .Value, so this line requires the location
            // to convert to a point.
            Point2d tPt2d = targetSpace.StrLocation.ToPoint2d().Value;

            foreach (var wallToSId in stowDic[targetSpace.Id])
            {
                if (!wtosDic.ContainsKey(wallToSId))
                    continue;
                var wallRelated = wallList.Find(p => p.Id == wallToSId);

                if (wallRelated == null) continue;
                //设计施工面存在空值的情况
                var tSeg2d = wallRelated.StrLocation.ToSegment2d();
                if (tSeg2d == null) continue;
                // The wall's location line gives the reference direction. The target and each
                // other space are measured from the same wall end point, so their side of the line
                // can be compared.
                Vector2d spPWVetor = new Vector2d(tSeg2d.EndPoint, tSeg2d.StartPoint);
                spPWVetor.Normalize();
                Vector2d reSpPVector = new Vector2d(tSeg2d.EndPoint, tPt2d);
                reSpPVector.Normalize();

                foreach (var sId in wtosDic[wallToSId])
                {
                    var sp = relatedSpaces.Find(o => o.Id == sId);
                    if (sp == null)
                        continue;
                    Point2d insectPt2d = sp.StrLocation.ToPoint2d().Value;
                    //和墙相连的另一个空间和target相同，有则说明，target空间靠这堵墙
                    Vector2d achSpPVector = new Vector2d(tSeg2d.EndPoint, insectPt2d);
                    achSpPVector.Normalize();
                    // The two Crossed results share spPWVetor, so their product is negative only
                    // when they have opposite signs. That means the two location points lie on
                    // opposite sides of the wall line. The target itself, if listed, gives a
                    // positive product, and a point exactly on the line gives zero; neither is
                    // added.
                    if (spPWVetor.Crossed(achSpPVector) * spPWVetor.Crossed(reSpPVector) < 0)
                    {
                        nearbySpacesCntWalls.Add(new Tuple<Wall, Space>(wallRelated, sp));
                    }
                }
            }

            return nearbySpacesCntWalls.Any();
        }
    }
}
