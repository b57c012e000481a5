/*
 * Answers stair questions from the shared model data in `_data`. It maps stairs to their steps and
 * spots spiral stairs and scalloped steps from the shape of the step tops. It also splits a
 * scalloped step into one outline per tread, tests whether a step meets an entrance, and finds
 * beams under a landing. The step-by-stair dictionary is built once, on the first call to
 * `GetStairStepDic`, and reused until `Destroy` drops it, so later step changes are not seen
 * before then. The landing width runs as a chain: `GetPlatformWidthSeg3d` finds the step edge on
 * the landing, picks the far boundary with `GetPlatformProjectingBoundary`, then casts rays across
 * the landing through `ProjectingStepPathLine`, `CheckProjectingDistance` and
 * `CheckPointSafetyRange`.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.GeomAlgoWrapper;
    using FENBEVO.IDBCommon;
    using FENBEVO.IDBModel.DataDefinition;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 楼梯工具类
    /// </summary>
    public class StairUtils : GlobalDataFilter
    {
        #region Field

        /// <summary>
        /// Static cache of steps grouped by their HostId, shared by every caller; it stays null
        /// until the first `GetStairStepDic` call builds it.
        /// </summary>
        private static Dictionary<long, List<Step>> StairStepDic;

        #endregion Field

        #region Method

        /// <summary>
        /// 手动摧毁对象
        /// </summary>
        public static void Destroy()
        {
            // Nothing to release when the cache was never built or was already destroyed.
            if (StairUtils.StairStepDic != null)
            {
                StairUtils.StairStepDic.Clear();
                // Setting the field to null, not just clearing it, makes the next
                // `GetStairStepDic` call rebuild the map from `_data`; an empty but non-null map
                // would be returned as it is.
                StairUtils.StairStepDic = null;
            }
        }

        /// <summary>
        /// 获取当前图纸楼梯主体于踏步的映射关系
        /// </summary>
        /// <returns></returns>
        public static Dictionary<long, List<Step>> GetStairStepDic()
        {
            // The map is built only on the first call; later calls return the same instance even
            // if the step data has changed since.
            if (StairUtils.StairStepDic == null)
            {
                StairUtils.StairStepDic = new Dictionary<long, List<Step>>();

                var steps = _data.Get<Step>();
                foreach (var step in steps)
                {
                    // Steps without a HostId have no stair to go under and are left out of the
                    // map.
                    if (step.HostId.HasValue)
                    {
                        StairUtils.StairStepDic.AddToDict(step.HostId.Value, step);
                    }
                }
            }

            return StairUtils.StairStepDic;
        }

        /// <summary>
        /// 获取当前图纸楼梯踏步净空(最小值)
        /// </summary>
        /// <returns></returns>
        public static double GetTrdClearance(long stairId)
        {
            // Stays 0 when the stair has no entry in the map.
            double num = 0;

            // Assigning the result back to the field only ensures the cache is built; it refers to
            // the same dictionary.
            StairStepDic = GetStairStepDic();
            if (StairStepDic.TryGetValue(stairId, out List<Step> steps))
            {
                // Min over nullable clearances skips nulls, and gives null only when every step
                // lacks a value, which GetValueOrDefault turns into 0. For example, {2100, null,
                // 2050} gives 2050, and {null, null} gives 0.
                num = steps.Min(t => t.TrdClearance).GetValueOrDefault();
            }

            return num;
        }

        /// <summary>
        /// 获取构件对应的楼梯主体构件
        /// </summary>
        /// <param name="element"></param>
        /// <param name="stairs"></param>
        /// <returns></returns>
        public static Stair GetStair(HostedElement element, List<Stair> stairs)
        {
            // Matches the stair whose Id equals the element's HostId; the result is null when no
            // stair in the list matches.
            return stairs.Find(o => o.Id == element.HostId);
        }

        /// <summary>
        /// 获取楼梯踏步对应的栏杆列表(若为落梯，需要取落梯梁上的栏杆)
        /// </summary>
        /// <param name="step"></param>
        /// <param name="railings"></param>
        /// <returns></returns>
        public static List<Railing> GetRailings(Step step, List<Railing> railings)
        {
            // Matches on the step's own HostId, so the result is the railings hosted by the same
            // stair as the step, not railings tied to the step itself.
            return railings.FindAll(o => o.HostId == step.HostId);
        }

        /// <summary>
        /// 获取楼梯主体对应的栏杆列表
        /// </summary>
        /// <param name="stair"></param>
        /// <param name="railings"></param>
        /// <returns></returns>
        public static List<Railing> GetRailings(Stair stair, List<Railing> railings)
        {
            return railings.FindAll(o => o.HostId == stair.Id);
        }

        /// <summary>
        /// 获取对应的踏步集
        /// </summary>
        /// <returns></returns>
        public static List<Step> GetRelatedSteps(Stair stair)
        {
            // Unlike `GetTrdClearance`, this scans every step in `_data` on each call and does not
            // use the cached map.
            List<Step> relatedSteps = new List<Step>();

            // A null stair, for example from a `GetStair` call with no match, yields an empty list
            // rather than an exception.
            if (stair == null)
            {
                return relatedSteps;
            }

            var steps = _data.Get<Step>();
            foreach (var item in steps)
            {
                // HostId is read through GetPropertyValue and converted with Convert.ToInt64, so
                // steps with no HostId value are skipped.
                var hostId = item.GetPropertyValue("HostId");
                if (hostId != null && Convert.ToInt64(hostId) == stair.Id)
                {
                    relatedSteps.Add(item);
                }
            }

            return relatedSteps;
        }

        /// <summary>
        /// 螺旋梯校验
        /// </summary>
        /// <returns></returns>
        public static bool CheckSpiralStair(Stair stair)
        {
            bool result;

            // With no stair there are no steps, so the stair cannot be spiral.
            if (stair == null)
            {
                return false;
            }

            //楼梯对应的所有踏步
            List<Step> steps = GetRelatedSteps(stair);

            //梯段对应踏步的上表面
            List<List<Segment3d>> stepSurfaceBoundries = new List<List<Segment3d>>();

            List<List<Segment3d>> segment3dsSortedList;
            // Each step can give several boundary groups; all groups from all steps go into one
            // flat list.
            foreach (var step in steps)
            {
                segment3dsSortedList = GetStepFaces(step);
                stepSurfaceBoundries.AddRange(segment3dsSortedList);
            }

            //圆弧曲线段数超过4的面
            int arcSegmentCount = stepSurfaceBoundries.Count(x => x.Count > 4);

            //转弯梯段上表面都有圆弧曲线段
            result = arcSegmentCount == stepSurfaceBoundries.Count;

            // A group with more than four segments is taken to hold curved edges. The stair counts
            // as spiral only when there is at least one group and every group qualifies. For
            // example, groups of 8, 8 and 4 segments give 2 of 3, so the result is false. A stair
            // with no step faces gives 0 and is also false.
            return arcSegmentCount > 0 && result;
        }

        /// <summary>
        /// 扇形踏步校验
        /// </summary>
        /// <returns></returns>
        public static bool CheckScallopedStep(Step step)
        {
            // A plain four-sided tread top gives a group of exactly four segments, so it does not
            // count as scalloped.
            List<List<Segment3d>> segment3dsSortedList = GetStepFaces(step);

            //圆弧曲线段数超过4的面
            int arcSegmentCount = segment3dsSortedList.Count(x => x.Count > 4);

            // One group with more than four segments is enough to mark the step as scalloped.
            return arcSegmentCount > 0;
        }

        /// <summary>
        /// Builds the step geometry, takes its top-surface segments with a 1e-6 tolerance and
        /// groups them by shared start and end points. A step with no top segments gives an empty
        /// list, which both checks above treat as having no curved face.
        /// </summary>
        private static List<List<Segment3d>> GetStepFaces(Step step)
        {
            // 踏步
            IDBGeometry stepGeo = new IDBGeometry(step);

            // 踏步顶面的所有线段
            List<Segment3d> segment3ds = stepGeo.GetTopSurface(1e-6);
            if (!segment3ds.Any())
            {
                return new List<List<Segment3d>>();
            }

            // 踏步上的面，按照SE点分组
            return segment3ds.SortSegment3d();
        }

        /// <summary>
        /// 获取扇形踏步
        /// </summary>
        /// <param name="stair"></param>
        /// <returns></returns>
        public static List<Step> GetScallopedSteps(Stair stair)
        {
            // A null stair gives an empty list, because `GetRelatedSteps` returns no steps for it.
            return GetRelatedSteps(stair).FindAll(o => CheckScallopedStep(o));
        }

        /// <summary>
        /// 获取扇形踏步分步通道选项
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public static List<List<ICurve2d>> GetAllScallopedStepsCurve2ds(Step step)
        {
            // 返回值
            List<List<ICurve2d>> totalCurveList = new List<List<ICurve2d>>();

            // 将踏步边界转换成线
            List<List<ICurve3d>> totalCurve3dList = JsonConverter.ConvertJsonToBoundaryLoops3d(step.BoundaryLoops);
            // A step whose BoundaryLoops yields no loops gives no tread outlines.
            if (!totalCurve3dList.Any())
            {
                return totalCurveList;
            }

            // 获取扇形部分圆弧
            List<ICurve3d> totalCurve3ds = totalCurve3dList.First().FindAll(o => o is Arc3d).ToList();
            // 圆弧弧长、圆心及分割点集合
            List<Tuple<double, Point2d, List<Point2d>>> lengthAndPointsList = new List<Tuple<double, Point2d, List<Point2d>>>();
            // The number of treads sets both how many pieces each arc is split into and how many
            // outlines are built below.
            int treadNum = step.TreadNumber;
            foreach (var curve3d in totalCurve3ds)
            {
                //将三维曲线投影到平面
                var curve2d = curve3d.To2d() as Arc2d;
                //如果曲线为顺时针方向,翻转曲线
                if (curve2d.IsClockwise())
                {
                    // Reversing clockwise arcs gives both arcs the same direction, so the break
                    // point with index i on one arc faces the point with the same index on the
                    // other.
                    curve2d.Reverse();
                }
                //对分割扇形部分的圆弧
                List<Point2d> curvePointList = new List<Point2d>();
                using (var tool = new Curve2dBreakTool())
                {
                    // The tread loop below reads break points up to index treadNum, so each arc
                    // must give at least treadNum + 1 points.
                    tool.Perform(curve2d, treadNum);
                    int num = tool.NbPoint();
                    for (int pointIndex = 0; pointIndex < num; pointIndex++)
                    {
                        curvePointList.Add(tool.Point(pointIndex));
                    }
                }
                // Arc length is kept so the two arcs can be ordered by size; the center is needed
                // to rebuild the arc pieces.
                var length = curve2d.GetLength();
                var centerPoint = curve2d.GetCenterPoint();

                lengthAndPointsList.Add(new Tuple<double, Point2d, List<Point2d>>(length, centerPoint, curvePointList));
            }
            //校验
            if (lengthAndPointsList.Count < 2)
            {
                // A tread outline needs two arcs, one on each side, so fewer than two gives no
                // result.
                return totalCurveList;
            }

            //按弧长升序排列
            var orderList = lengthAndPointsList.OrderBy(o => o.Item1).ToList();
            // After sorting by length the shortest arc comes first. When more than two arcs exist,
            // only the two shortest are used.
            var orderCenterPoint = orderList[0].Item2;//第一段圆弧圆心
            var orderPointsList = orderList[0].Item3;    //第一段圆弧的分割点集
            var otherCenterPoint = orderList[1].Item2;//第二段圆弧圆心
            var otherPointsList = orderList[1].Item3;     //第二段圆弧的分割点集

            // Tread i runs from break point i to i + 1 on both arcs. For example, with treadNum 3
            // and points p0 to p3 on each arc, the outlines span p0–p1, p1–p2 and p2–p3.
            for (int index = 0; index < treadNum; index++)
            {
                var orderStartPoint = orderPointsList[index];
                var otherStartPoint = otherPointsList[index];
                var orderEndPoint = orderPointsList[index + 1];
                var otherEndPoint = otherPointsList[index + 1];
                //构造线段
                Segment2d inner = new Segment2d(orderStartPoint, otherStartPoint);
                // The two segments join the arcs' start points and end points, so together with
                // the two arc pieces they close one tread outline.
                Segment2d other = new Segment2d(otherEndPoint, orderEndPoint);
                //构造圆弧
                Arc2d orderArc = new Arc2d(orderCenterPoint, orderStartPoint, orderEndPoint, false);
                //必须逆时针
                orderArc.Reverse();
                //另一个圆弧
                Arc2d otherArc = new Arc2d(otherCenterPoint, otherStartPoint, otherEndPoint, false);
                //添加到返回值
                List<ICurve2d> list2d = new List<ICurve2d>
                {
                    orderArc,
                    inner,
                    otherArc,
                    other
                };
                // Each outline holds the shorter arc's piece, a start segment, the longer arc's
                // piece and an end segment, in that order.
                totalCurveList.Add(list2d);
            }

            return totalCurveList;
        }

        /// <summary>
        /// 在楼梯踏步竖向范围内
        /// </summary>
        /// <returns></returns>
        public static bool IsInEntranceExit(Step step, List<Space> entranceList)
        {
            // 踏步线
            BoundingBox3d stepBox3d = step.GetBoundingBox();
            // The box's top corners, flattened to 2D, form a closed axis-aligned rectangle. The
            // test therefore uses the step's bounding box, not its real outline.
            List<Point3d> topPoints = stepBox3d.GetTopSurfacePoints();
            List<Segment2d> seg2ds = IDBGeometryUtils.Point2dsToSegment2ds(topPoints.ConvertAll(o => o.To2d()), true);

            // 各出入口
            foreach (var entrance in entranceList)
            {
                // 出入口高度低于踏步最高点高度不参与计算
                double z = JsonConverter.ToPoint3d(entrance.StrLocation).Value.Z;
                // An entrance whose location lies below the top of the step is skipped.
                if (stepBox3d.Max.Z.IsGreater(z))
                {
                    continue;
                }

                // 出入口边界Curve2d
                List<ICurve2d> bSurfCurves = entrance.GetSpaceBoundary().GetBoundarySurface2dCurves(false);
                // The step counts as being at an entrance when any entrance boundary curve almost
                // overlaps a box edge within 0.01.
                if (bSurfCurves.Any(o => seg2ds.Any(x => o.IsAlmostOverlap(x, 0.01))))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取下一步平台深度及构件
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="stairWidthLimit"></param>
        /// <param name="relatedObjs"></param>
        /// <returns></returns>
        public static Segment3d GetPlatformWidthSeg3d(Platform platform, double stairWidthLimit, out List<GraphicElement> relatedObjs)
        {
            // Filled only with columns found to narrow the landing below the width limit; it stays
            // empty on any early null return.
            relatedObjs = new List<GraphicElement>();

            //楼梯，取楼梯内踏步及栏杆
            List<Stair> stairList = _data.Get<Stair>().ToList();
            // The landing's host stair gives the steps whose edges locate the step line on the
            // landing.
            Stair hostStair = StairUtils.GetStair(platform, stairList);
            List<Step> stepsInStair = StairUtils.GetRelatedSteps(hostStair);
            // A landing with no host stair gets no railings here.
            List<Railing> railings = _data.Get<Railing>().FindAll(o => hostStair != null && o.HostId == hostStair.Id);

            //平台的边界及高度
            IDBGeometry platformGeo = new IDBGeometry(platform);
            // Invalid landing geometry, no top surface, or no step edge on the landing each end
            // the calculation with null.
            if (!platformGeo.IsVaild) { return null; }
            BoundingBox3d platformBox = platformGeo.GetBoundingBox();
            // The first grouped loop of the top surface is used as the landing outline.
            List<List<Segment3d>> segment3dsSortedList = platformGeo.GetTopSurface(1e-6).SortSegment3d();
            if (!segment3dsSortedList.Any())
            {
                return null;
            }
            // 平台上表面边界
            List<ICurve2d> platformTopSurf2dCurves = segment3dsSortedList.First().ConvertAll<ICurve2d>(o => o.To2d()).MergeCollinearSegments();
            // This surface is used only by `GetStepPathLine` to keep step edges that lie inside
            // the landing.
            BoundarySurface2d platformBSurf2d = new BoundarySurface2d();
            platformTopSurf2dCurves.ForEach(o => platformBSurf2d.AppendBoundary(o));

            //获取重叠梯段及踏步厚度
            double stepRiserThickness;
            // Finds the top or bottom edges of the steps whose height falls within the landing
            // box.
            List<Segment3d> stepPlatformOverlappedBoundary = StairUtils.GetStepPlatformOverlappedBoundary(stepsInStair, platformBox, out stepRiserThickness);

            //平台上表面高度
            double platformZ = segment3dsSortedList.First()[0].StartPoint.Z;

            //获取最后一步梯段及梯段边界线
            List<Segment3d> platformBoundSegment3ds = platformTopSurf2dCurves.ConvertAll(o => (o as Segment2d).To3d(platformZ));
            // This is the same list object, not a copy, so both names refer to the landing edges
            // at platformZ.
            List<Segment3d> allSegment3d = platformBoundSegment3ds;
            Segment3d stepPathLine = GetStepPathLine(stepPlatformOverlappedBoundary, platformBoundSegment3ds, platformBSurf2d);

            // Without a step line there is no direction to measure the landing width across.
            if (stepPathLine == null)
            {
                return null;
            }

            // 平台高度处的扶手路径曲线，及扶手偏移与伸出值
            double stepWidth = 0.5;
            List<ICurve3d> railpathCurves3d = new List<ICurve3d>();
            List<Tuple<double, double>> railPLaceoffsetProjection = new List<Tuple<double, double>>();

            foreach (var railing in railings)
            {
                double placementOffset = railing.PlacementOffset;
                double handrailProjection = railing.HandrailProjection;
                // Tuple equality compares values, so each distinct offset and projection pair is
                // stored once; only the first pair is later used to shrink the width.
                if (!railPLaceoffsetProjection.Contains(new Tuple<double, double>(placementOffset, handrailProjection)))
                {
                    railPLaceoffsetProjection.Add(new Tuple<double, double>(placementOffset, handrailProjection));
                }
                var pathLoopList = JsonConverter.ConvertJsonToBoundaryLoops3d(railing.PathLoops);
                List<ICurve3d> pathLoopCurve3ds = new List<ICurve3d>();
                pathLoopList.ForEach(o => pathLoopCurve3ds.AddRange(o));

                foreach (var pathLoopCurve3d in pathLoopCurve3ds)
                {
                    var arc3d = pathLoopCurve3d as Arc3d;
                    // For arcs the start, end and center points must all meet the height test.
                    if (arc3d != null
                        && Math.Abs(arc3d.GetStartPoint().Z - railing.HandrailHeight - platformZ) < stepWidth
                        && Math.Abs(arc3d.GetEndPoint().Z - railing.HandrailHeight - platformZ) < stepWidth
                        && Math.Abs(arc3d.GetCenterPoint().Z - railing.HandrailHeight - platformZ) < stepWidth)
                    {
                        railpathCurves3d.Add(pathLoopCurve3d);
                        // An arc that was kept skips the segment test below.
                        continue;
                    }

                    var segment3d = pathLoopCurve3d as Segment3d;
                    if (segment3d != null
                        && Math.Abs(segment3d.StartPoint.Z - railing.HandrailHeight - platformZ) < stepWidth
                        && Math.Abs(segment3d.EndPoint.Z - railing.HandrailHeight - platformZ) < stepWidth)
                    {
                        railpathCurves3d.Add(pathLoopCurve3d);
                    }
                }
            }

            // 规定距离内的平台构件点
            Dictionary<long, List<Point3d>> relatedColumnPts3dDic = new Dictionary<long, List<Point3d>>();

            // 平台边界线段上所有点
            List<Point2d> platformPts = platformTopSurf2dCurves.Select(x => x.GetStartPoint()).ToList();

            // 范围内的柱
            var columnDic = _data.GetDict<IDBModel.DataDefinition.Column>();

            // Only columns that pass through the landing level can narrow it.
            foreach (var item in columnDic)
            {
                Column column = item.Value;
                BoundingBox3d columnBox = column.GetBoundingBox();

                // 对应平台上的柱或墙柱
                if (columnBox.Max.Z > platformZ && columnBox.Min.Z <= platformZ)
                {
                    List<Point3d> columnTopPoints = new List<Point3d>();

                    // Only box top corners that fall inside the landing outline are kept,
                    // flattened onto the landing level, so each column adds just the corners that
                    // stand on the landing.
                    List<Point3d> columnTopTotalPts = columnBox.GetTopSurfacePoints();
                    foreach (var point in columnTopTotalPts)
                    {
                        //顶面点存在于平台边界内
                        if (point.To2d().IsPointInPolygon2d(platformPts))
                        {
                            columnTopPoints.Add(point.To2d().To3d(platformZ));
                        }
                    }

                    // Columns with no corner inside the landing are not recorded.
                    if (columnTopPoints.Any())
                    {
                        relatedColumnPts3dDic.Add(column.Id, columnTopPoints);
                    }
                }
            }

            //获取踏步投影方向上平台的实线边界
            List<Segment3d> platformProjectingSeg3ds;
            List<Segment3d> platformOtherRangeSeg3ds;
            // Splits the landing edges into the far boundary that rays start from and the
            // remaining edges that limit them.
            GetPlatformProjectingBoundary(stepPathLine, allSegment3d, out platformProjectingSeg3ds, out platformOtherRangeSeg3ds);

            // 将该曲线上限制范围内的非法段(踏步形状上的曲线重叠部分及截法线线段)
            List<ICurve3d> usableRailpathCurves3dInPlatform;
            // Drops railing segments that run exactly perpendicular to the step line; arcs are
            // always kept.
            RemoveNormalToStepLines(stepPathLine, railpathCurves3d, out usableRailpathCurves3dInPlatform);

            //限缩范围曲线集合
            List<ICurve3d> allRangeCurve3ds = new List<ICurve3d>();
            // Rays are stopped by landing edges, by the remaining boundary groups and by the kept
            // railing curves.
            allRangeCurve3ds.AddRange(platformBoundSegment3ds);
            allRangeCurve3ds.AddRange(platformOtherRangeSeg3ds);
            allRangeCurve3ds.AddRange(usableRailpathCurves3dInPlatform);

            //踏步投影方向的平台限缩边界线
            Segment3d minDisSeg3d = ProjectingStepPathLine(stepPathLine, platformProjectingSeg3ds, relatedColumnPts3dDic,
                allRangeCurve3ds, railPLaceoffsetProjection, stairWidthLimit, out var relatedColumnEntityIds);
            // The ids come from keys of columnDic, so the lookup always finds the column.
            foreach (var item in relatedColumnEntityIds)
            {
                relatedObjs.Add((Column)columnDic[item]);
            }

            // Null when no sample point produced a width.
            return minDisSeg3d;
        }

        /// <summary>
        /// 获取与平台重叠的梯段边界及对应的踢面厚度
        /// </summary>
        /// <param name="stepsInStair">楼梯内的踏步</param>
        /// <param name="boundingBox">平台BoundingBox3d</param>
        /// <param name="stepRiserThickness">对应的踢面厚度</param>
        public static List<Segment3d> GetStepPlatformOverlappedBoundary(List<Step> stepsInStair, BoundingBox3d boundingBox, out double stepRiserThickness)
        {
            List<Segment3d> result = new List<Segment3d>();

            // Keeps the riser thickness of the last step whose top edge matched; it stays 0 when
            // none matched.
            stepRiserThickness = 0;
            foreach (var step in stepsInStair)
            {
                //获取对应的梯段
                IDBGeometry stepGeo = new IDBGeometry(step);
                // Steps with invalid geometry are skipped.
                if (!stepGeo.IsVaild) { continue; }

                //与平台重叠的梯段边界             
                InclinedRectangle3d rectangle = stepGeo.Vertices.GetInclinedRectangle3d();

                // Midpoints of the LT–RT and LB–RB edges of the inclined rectangle decide, by
                // height alone, which edge lies at the landing.
                Point3d leftMiddle = rectangle.LTpt.Mid(rectangle.RTpt);
                Point3d rightMiddle = rectangle.LBpt.Mid(rectangle.RBpt);
                // The edge is kept when its midpoint Z lies within the landing box's Z range, ends
                // included; the same step can add both edges.
                if (leftMiddle.Z >= boundingBox.Min.Z && leftMiddle.Z <= boundingBox.Max.Z)
                {
                    result.Add(new Segment3d(rectangle.LTpt, rectangle.RTpt));
                    stepRiserThickness = step.RiserThickness;
                }
                if (rightMiddle.Z >= boundingBox.Min.Z && rightMiddle.Z <= boundingBox.Max.Z)
                {
                    result.Add(new Segment3d(rectangle.LBpt, rectangle.RBpt));
                }
            }
            // Empty when no step edge falls within the landing's height range.
            return result;
        }

        /// <summary>
        /// 计算最后一步踏步线
        /// </summary>
        /// <param name="stepPlatformOverlappedBoundary">与平台重叠的梯段边界</param>
        /// <param name="platformBoundSegment3ds">平台边界线</param>
        /// <param name="platformBSurf2d">平台边界面</param>
        /// <returns></returns>
        public static Segment3d GetStepPathLine(List<Segment3d> stepPlatformOverlappedBoundary, List<Segment3d> platformBoundSegment3ds, BoundarySurface2d platformBSurf2d)
        {
            Segment3d stepPathLine = null;

            // The line is returned at the height of the first landing edge.
            var z = platformBoundSegment3ds.First().StartPoint.Z;

            var stepPlatformOverlap2dBoundary = stepPlatformOverlappedBoundary.ConvertAll(o => o.To2d());
            var platformBoundSeg2ds = platformBoundSegment3ds.ConvertAll(o => o.To2d());

            //重叠梯段边界与平台边界重合时即为踏步线
            foreach (var boundSeg2d in platformBoundSeg2ds)
            {
                // First choice: a landing edge that overlaps a step edge in plan is itself the
                // step line.
                if (stepPlatformOverlap2dBoundary.Any(o => (o as Segment2d).IsOverlap(boundSeg2d)))
                {
                    stepPathLine = boundSeg2d.To3d(z);
                    // Later landing edges are not examined once one overlaps.
                    return stepPathLine;
                }
            }

            //根据梯段边界线边界线过滤不在平台边界内的梯段边界线
            List<Segment2d> inOverlapCurves = stepPlatformOverlap2dBoundary.FindAll(o => platformBSurf2d.Contains(o));
            List<Segment2d> canDistanceSegments = platformBoundSeg2ds.FindAll(o => inOverlapCurves.Any(x => o.IsParallel(x)));

            // Picks the landing edge closest to a contained step edge. IsLess is strict, so on a
            // tie the first edge found is kept.
            double tempDis = double.MaxValue;
            foreach (var item in canDistanceSegments)
            {
                foreach (var nextItem in inOverlapCurves)
                {
                    var distance = item.ParallelDistance2d(nextItem);
                    if (distance.IsLess(tempDis))
                    {
                        stepPathLine = item.To3d(z);
                        tempDis = distance;
                    }
                }
            }

            // Null when no landing edge overlaps or runs parallel to a step edge inside the
            // landing.
            return stepPathLine;
        }

        /// <summary>
        /// 获取踏步投影方向上平台的实线边界
        /// </summary>
        /// <param name="stepPathLine"></param>
        /// <param name="allPlatformSeg3ds"></param>
        /// <param name="platformProjectingSeg3ds"></param>
        /// <param name="platformOtherRangeSeg3ds"></param>
        public static void GetPlatformProjectingBoundary(Segment3d stepPathLine, List<Segment3d> allPlatformSeg3ds,
            out List<Segment3d> platformProjectingSeg3ds, out List<Segment3d> platformOtherRangeSeg3ds)
        {
            platformProjectingSeg3ds = new List<Segment3d>();
            platformOtherRangeSeg3ds = new List<Segment3d>();

            // The step line's 2D direction is used to reject landing edges perpendicular to it.
            Vector2d vector2d = new Vector2d(stepPathLine.StartPoint.To2d(), stepPathLine.EndPoint.To2d());

            List<Segment3d> sortedEnd;
            // sortedEnd receives the landing edges that CurveUtils finds overlapping the step
            // line; these are excluded below.
            CurveUtils.GetOverlappedSegment3dList(new List<Segment3d>() { stepPathLine }, allPlatformSeg3ds, out sortedEnd);
            //平台线段
            foreach (var seg3d1 in allPlatformSeg3ds)
            {
                var currentVector = new Vector2d(seg3d1.StartPoint.To2d(), seg3d1.EndPoint.To2d());
                // Candidates are edges that are not perpendicular to the step line and are not the
                // step line's own edge.
                if (currentVector.Dot(vector2d).IsNotEqual(0) && !sortedEnd.Contains(seg3d1))
                {
                    platformProjectingSeg3ds.Add(seg3d1);
                }
            }

            // A single candidate is the projecting boundary at once, and the other range list
            // stays empty.
            if (platformProjectingSeg3ds.Count == 1)
            {
                return;
            }

            //次边线集合
            List<Segment3d> platformSeg3ds = platformProjectingSeg3ds.Select(o => o).ToList();

            // Edges are taken off the working copy as they are grouped, so the loop ends once one
            // edge or none is left.
            List<List<Segment3d>> sortedList = new List<List<Segment3d>>();
            // Each call removes one chain of connected edges. For example, with A and B touching
            // and C apart, the first call groups {A, B}, adds {C} as its own group and leaves C in
            // the list, so the loop ends.
            while (platformSeg3ds.Count > 1)
            {
                SortSegment3d(platformSeg3ds, ref sortedList);
            }
            // With one connected group, every candidate remains the projecting boundary.
            if (sortedList.Count == 1)
            {
                return;
            }

            //获取各组边线到踏步线的距离
            var disToStepPathLineDic = new List<Tuple<double, List<Segment3d>>>();
            // Each group is sampled at every segment start, every midpoint and the last end point.
            // The shortest distance from those samples to the step line is the group's distance.
            sortedList.ForEach(o =>
            {
                var seg3dsIPt3ds = new List<Point3d>();
                o.ForEach(p => seg3dsIPt3ds.Add(p.StartPoint));
                o.ForEach(p => seg3dsIPt3ds.Add(p.StartPoint.Mid(p.EndPoint)));
                seg3dsIPt3ds.Add(o[o.Count - 1].EndPoint);
                Segment2d minDisSeg2d = null;
                seg3dsIPt3ds.ForEach(x => CheckUtils.GetDisToCurve(x.To2d(), stepPathLine.To2d(), ref minDisSeg2d));
                disToStepPathLineDic.Add(new Tuple<double, List<Segment3d>>(minDisSeg2d.GetLength(), o));
            });

            // The group farthest from the step line becomes the projecting boundary, and all other
            // groups become range edges that stop the rays.
            var sortDisStepPathLineDic = disToStepPathLineDic.OrderByDescending(o => o.Item1).ToList();
            //距离最远的一组为投影边界线
            platformProjectingSeg3ds = sortDisStepPathLineDic.First().Item2;

            sortDisStepPathLineDic.RemoveAt(0);
            List<Segment3d> otherRangeSeg3ds = new List<Segment3d>();
            sortDisStepPathLineDic.ForEach(o => otherRangeSeg3ds.AddRange(o.Item2));

            platformOtherRangeSeg3ds = otherRangeSeg3ds;
        }

        /// <summary>
        /// 将Segment3d集合按照首尾点重叠分组
        /// </summary>
        /// <param name="allSeg3ds"></param>
        /// <param name="sortSeg3ds"></param>
        private static void SortSegment3d(List<Segment3d> allSeg3ds, ref List<List<Segment3d>> sortSeg3ds)
        {
            // The pool list is changed in place: grouped segments are removed from it.
            List<Segment3d> needSortSeg3ds = new List<Segment3d>() { allSeg3ds.First() };
            allSeg3ds.Remove(allSeg3ds.First());

            // Keeps absorbing segments that touch any segment already in the chain, so the chain
            // grows even through later-added pieces.
            while (true)
            {
                List<Segment3d> connectSeg3ds;
                if (!HasConncetSegment3d(needSortSeg3ds, allSeg3ds, out connectSeg3ds))
                {
                    break;
                }
                needSortSeg3ds.AddRange(connectSeg3ds);
                allSeg3ds.RemoveAll(o => connectSeg3ds.Contains(o));
            }

            sortSeg3ds.Add(needSortSeg3ds);

            // A single leftover is added as its own group but not removed, which is what ends the
            // caller's while loop.
            if (allSeg3ds.Count == 1)
            {
                sortSeg3ds.Add(new List<Segment3d>() { allSeg3ds.First() });
            }
        }

        /// <summary>
        /// 线集合按照共同首尾点排序
        /// </summary>
        /// <param name="checkSeg3ds"></param>
        /// <param name="allSeg3ds"></param>
        /// <param name="connectSeg3ds"></param>
        /// <returns></returns>
        private static bool HasConncetSegment3d(List<Segment3d> checkSeg3ds, List<Segment3d> allSeg3ds, out List<Segment3d> connectSeg3ds)
        {
            // All four end-point pairings are compared, so segment direction does not matter;
            // IsAlmostEqualTo allows small gaps between ends.
            connectSeg3ds = allSeg3ds.FindAll(o => checkSeg3ds.Any(
                x => x.StartPoint.IsAlmostEqualTo(o.StartPoint)
                    || x.EndPoint.IsAlmostEqualTo(o.StartPoint)
                    || x.StartPoint.IsAlmostEqualTo(o.EndPoint)
                    || x.EndPoint.IsAlmostEqualTo(o.EndPoint)));

            return connectSeg3ds.Any();
        }

        /// <summary>
        /// 栏杆曲线线段上的垂直方向非法段
        /// </summary>
        /// <param name="stepPathLine"></param>
        /// <param name="railpathCurves3dInPlatform"></param> 
        /// <param name="usableRailpathCurves3dInPlatform"></param>        
        public static void RemoveNormalToStepLines(Segment3d stepPathLine, List<ICurve3d> railpathCurves3dInPlatform,
            out List<ICurve3d> usableRailpathCurves3dInPlatform)
        {
            // Arcs pass unchanged; segments are dropped only when their 2D direction has an exact
            // zero dot product with the step line.
            usableRailpathCurves3dInPlatform = new List<ICurve3d>();
            var stepPathLineVector = new Vector2d(stepPathLine.StartPoint.To2d(), stepPathLine.EndPoint.To2d());
            foreach (var curve in railpathCurves3dInPlatform)
            {
                var arc3d = curve as Arc3d;
                if (arc3d != null)
                {
                    usableRailpathCurves3dInPlatform.Add(arc3d);
                }
                var segment3d = curve as Segment3d;
                if (segment3d != null)
                {
                    var vector = new Vector2d(segment3d.StartPoint.To2d(), segment3d.EndPoint.To2d());
                    // Unlike the tolerance check in `GetPlatformProjectingBoundary`, this
                    // comparison is exact, so only exactly perpendicular segments are removed.
                    if (vector.Dot(stepPathLineVector) != 0)
                        usableRailpathCurves3dInPlatform.Add(segment3d);
                }
            }
        }

        /// <summary>
        /// 将最后一步踏步的线在垂直方向上投影与平台边界求得投影线
        /// </summary>
        /// <param name="stepPathLine">踏步线</param>
        /// <param name="platformProjectingSeg3ds">与平台投影平行的边线集合</param>
        /// <param name="columnProjectPtsDic">关联柱点集,柱的投影</param>
        /// <param name="allRangeCurve3ds">限缩范围集合</param>
        /// <param name="railPLaceoffsetProjection">扶手偏移及伸出</param>
        /// <param name="stairWidthLimit">梯段宽度限值</param>
        /// <param name="relatedObjIds">关联柱ID集合</param>
        /// <returns></returns>
        public static Segment3d ProjectingStepPathLine(Segment3d stepPathLine, List<Segment3d> platformProjectingSeg3ds,
            Dictionary<long, List<Point3d>> columnProjectPtsDic, List<ICurve3d> allRangeCurve3ds,
            List<Tuple<double, double>> railPLaceoffsetProjection, double stairWidthLimit, out List<long> relatedObjIds)
        {
            // Gets column ids whose own width is under stairWidthLimit.
            relatedObjIds = new List<long>();

            List<ICurve2d> allRangeCurve2ds = new List<ICurve2d>();
            allRangeCurve3ds.ForEach(o => allRangeCurve2ds.Add(o.To2d()));

            // The landing boundary is sampled like the groups before: each start point, each
            // midpoint and the last end point. This indexing needs at least one projecting edge.
            List<Point3d> projectingPt3dList = new List<Point3d>();
            platformProjectingSeg3ds.ForEach(o => projectingPt3dList.Add(o.StartPoint));
            platformProjectingSeg3ds.ForEach(o => projectingPt3dList.Add(o.StartPoint.Mid(o.EndPoint)));
            projectingPt3dList.Add(platformProjectingSeg3ds[platformProjectingSeg3ds.Count - 1].EndPoint);

            //最后一步踏步线
            Segment3d minDisSeg3d = null;

            // Each sample casts a ray toward the step line, and the narrowest result is kept in
            // minDisSeg3d.
            foreach (var point in projectingPt3dList)
            {
                CheckProjectingDistance(point, stepPathLine, allRangeCurve2ds, railPLaceoffsetProjection, ref minDisSeg3d);
            }

            //计算柱对应的平台限缩间距
            double extendRange = 2500;
            foreach (var item in columnProjectPtsDic)
            {
                List<Point3d> colInPlatformTopSurfacePoints = item.Value;
                Segment3d colMinDisSeg3d = null;

                // Gives the narrowest width from any corner of this column.
                foreach (var Pt3d in colInPlatformTopSurfacePoints)
                {
                    CheckProjectingDistance(Pt3d, stepPathLine, allRangeCurve2ds, railPLaceoffsetProjection, ref colMinDisSeg3d, extendRange);
                }

                //是否比最初限制距离最限定小
                if (colMinDisSeg3d != null)
                {
                    var width = colMinDisSeg3d.GetLength();
                    // For example, with a limit of 1100, a column leaving 1000 is recorded; if the
                    // landing result was 1200, the column's 1000 also replaces it.
                    if (width < stairWidthLimit)
                    {
                        //关联梯段可行范围内的柱
                        relatedObjIds.Add(item.Key);
                    }

                    if (minDisSeg3d == null || width < minDisSeg3d.GetLength())
                    {
                        //更新最终梯段扶手线
                        minDisSeg3d = colMinDisSeg3d;
                    }
                }
            }

            // Either the narrowest landing-edge width or a narrower column width.
            return minDisSeg3d;
        }

        /// <summary>
        /// 判断当前限制范围是否可行
        /// </summary>
        /// <returns></returns>
        private static bool CheckProjectingDistance(Point3d targetPt3d, ICurve3d stepPathLine, List<ICurve2d> allRangeCurve2ds,
            List<Tuple<double, double>> railPLaceoffsetProjection, ref Segment3d minDisSeg3d, double extendRange = 2500)
        {
            // 求目标点到踏步线的垂足
            Extrema2dPoint2Curve perpendicular = new Extrema2dPoint2Curve(stepPathLine.To2d());
            // Finds the foot of the perpendicular from the sample point to the step line in plan;
            // with no solution the point is skipped and the result is unchanged.
            perpendicular.Perform(targetPt3d.To2d());
            if (perpendicular.NbExt() == 0)
            {
                return true;
            }

            Point3d projectionPoint3d = perpendicular.Point(0).To3d(targetPt3d.Z);
            Vector3d vector3d = new Vector3d(targetPt3d, projectionPoint3d);
            vector3d.Normalize();

            // The ray starts at the sample point and runs extendRange along the direction to the
            // foot, so it reaches up to and past the step line.
            Point3d endPt = targetPt3d.Translated(vector3d * extendRange);
            Segment2d tempSeg2d = new Segment2d(targetPt3d.To2d(), endPt.To2d());

            double distance;
            int intersectPtsNum;
            //求线与范围曲线的交点个数
            Point2d[] segment2D = CheckPointSafetyRange(tempSeg2d, allRangeCurve2ds, out distance, out intersectPtsNum);
            // A ray that hits no range curve leaves the result unchanged.
            if (segment2D == null)
            {
                return true;
            }

            // The result is replaced only when the new hit spacing is shorter than the stored
            // width.
            if (minDisSeg3d == null || minDisSeg3d.GetLength() > distance)
            {
                var safeStartPt = new Point3d(0, 0, 0);
                var safeEndPt = new Point3d(0, 0, 0);

                double platformWidth = 0;
                double platformWidthRight = 0;
                //扶手偏移及伸出距离
                if (railPLaceoffsetProjection.Any())
                {
                    platformWidth = railPLaceoffsetProjection[0].Item1;
                    platformWidthRight = railPLaceoffsetProjection[0].Item2;
                }

                //1个交点时取目标点到交点的线段
                if (segment2D.Count() == 1)
                {
                    minDisSeg3d = new Segment3d(targetPt3d, segment2D[0].To3d(targetPt3d.Z));
                }
                //2个交点时按扶手偏移及伸出收缩
                if (intersectPtsNum == 2)
                {
                    safeStartPt = segment2D[0].To3d(targetPt3d.Z).Translated(vector3d * platformWidthRight);
                    safeEndPt = segment2D[1].To3d(targetPt3d.Z).Translated(vector3d * -(platformWidth + platformWidthRight));
                }
                //3个交点时按扶手伸出收缩
                if (intersectPtsNum == 3)
                {
                    safeStartPt = segment2D[0].To3d(targetPt3d.Z).Translated(vector3d * platformWidthRight);
                    safeEndPt = segment2D[1].To3d(targetPt3d.Z).Translated(vector3d * -platformWidthRight);
                }
                // A safe point still at the origin counts as unset, so with four or more hits
                // nothing is stored here.
                if (!safeStartPt.IsAlmostEqualTo(new Point3d(0, 0, 0)) && !safeEndPt.IsAlmostEqualTo(new Point3d(0, 0, 0)))
                {
                    minDisSeg3d = new Segment3d(safeStartPt, safeEndPt);
                    return false;
                }
            }

            // Returns false only when a shrunk two- or three-hit segment was stored; the callers
            // in this class ignore the value.
            return true;
        }

        /// <summary>
        /// 线与范围曲线求交点
        /// </summary>
        /// <param name="targetSeg2d"></param>
        /// <param name="allRangeCurve2ds"></param>
        /// <param name="distance"></param>
        /// <param name="intersectPtsNum"></param>
        /// <returns></returns>
        private static Point2d[] CheckPointSafetyRange(Segment2d targetSeg2d, List<ICurve2d> allRangeCurve2ds,
            out double distance, out int intersectPtsNum)
        {
            // Stays double.MaxValue when there are no hits.
            distance = double.MaxValue;

            //记录相交点到投影点的距离
            Dictionary<double, Point2d> dic = new Dictionary<double, Point2d>();

            //求线与范围曲线的交点
            Geom2dIntCurve intersector2d = new Geom2dIntCurve();
            foreach (var segment in allRangeCurve2ds)
            {
                intersector2d.Perform(targetSeg2d, segment);
                // Only point crossings count, and only the first point per curve; curves that
                // overlap the ray along a stretch are ignored.
                if (intersector2d.NbCurves() <= 0 && intersector2d.NbPoints() != 0)
                {
                    var point = intersector2d.Point(0);
                    //与起点重合的交点不考虑
                    if (!point.IsAlmostEqualTo(targetSeg2d.StartPoint))
                    {
                        var dis = point.Distance(targetSeg2d.StartPoint);
                        dic[dis] = point;
                    }
                }
            }

            //升序
            dic = dic.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);

            // Hit counts of 2 and 3 decide how `CheckProjectingDistance` shrinks the segment.
            intersectPtsNum = dic.Count;

            //当交点个数为一时，距离即为两者之间的距离
            if (dic.Count == 1)
            {
                // One hit: the distance is from the ray start to it.
                distance = dic.Keys.Min();
                return new Point2d[] { dic[distance] };
            }

            //交点个数大于1时，寻找间距最大的相邻交点
            if (dic.Count > 1)
            {
                double? maxRecurreceInterval = null;
                Point2d[] preExistExtendPts = new Point2d[2];
                // Finds the widest gap between neighbouring hits; on a tie the earlier gap is
                // kept. For example, hits at 100, 400 and 1300 give gaps of 300 and 900, so the
                // points at 400 and 1300 are returned with a distance of 900 and a count of 3.
                for (int i = 0; i < dic.Count - 1; i++)
                {
                    var key = Math.Abs(dic.Keys.ToList()[i + 1] - dic.Keys.ToList()[i]);
                    if (maxRecurreceInterval != null && key <= maxRecurreceInterval)
                    {
                        continue;
                    }

                    maxRecurreceInterval = key;
                    preExistExtendPts[0] = dic[dic.Keys.ToList()[i]];
                    preExistExtendPts[1] = dic[dic.Keys.ToList()[i + 1]];
                }
                if (maxRecurreceInterval != null)
                {
                    distance = maxRecurreceInterval.Value;
                    return preExistExtendPts;
                }
            }

            // No hits give null.
            return null;
        }

        /// <summary>
        /// 获取平台侧边地梁字典
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static Dictionary<Point3d, Beam> GetPlatformDownBeamsDic(Platform platform)
        {
            // 返回值
            Dictionary<Point3d, Beam> pointBeamPairs = new Dictionary<Point3d, Beam>();

            // 平台的板边界及范围
            IDBGeometry platformGeo = new IDBGeometry(platform);
            // Invalid landing geometry or no top surface gives an empty dictionary.
            if (!platformGeo.IsVaild) { return pointBeamPairs; }
            BoundingBox3d platformBox = platformGeo.GetBoundingBox();
            // As in `GetPlatformWidthSeg3d`, the first top-surface loop after merging collinear
            // edges is the landing outline.
            List<List<Segment3d>> segment3dsSortedList = platformGeo.GetTopSurface(1e-6).SortSegment3d();
            if (!segment3dsSortedList.Any())
            {
                return pointBeamPairs;
            }
            // 平台上表面边界
            List<ICurve2d> platformTopSurf2dCurves = segment3dsSortedList.First().ConvertAll<ICurve2d>(o => o.To2d()).MergeCollinearSegments();
            BoundarySurface2d platformBSurf2d = new BoundarySurface2d();
            platformTopSurf2dCurves.ForEach(o => platformBSurf2d.AppendBoundary(o));

            // 同图梁
            var beams = _data.Get<Beam>();
            // Every beam in the data is checked against the landing's height range and outline.
            foreach (var beam in beams)
            {
                // 梁位置及范围
                IDBGeometry geo = new IDBGeometry(beam);
                BoundingBox3d box = geo.GetBoundingBox();
                // A beam is skipped when its top rises above the landing top, or when its top lies
                // below the landing bottom; the second test is platformBox.Min.Z − min > max −
                // min, which reduces to platformBox.Min.Z > max.
                double max = box.Max.Z;
                double min = box.Min.Z;

                // 判断是否Beam落在平台的直接下方
                if (platformBox.Max.Z.IsLess(max) || (platformBox.Min.Z - min).IsGreater(max - min))
                {
                    continue;
                }

                // 梁
                Segment3d segment3d = JsonConverter.ToSegment3d(beam.StrLocation);
                // The midpoint of the beam's location line is the only point tested against the
                // landing outline.
                Point3d middle = segment3d.StartPoint.Mid(segment3d.EndPoint);

                // 若梁轨迹线在平台内，记入Dict
                if (platformBSurf2d.Contains(middle.To2d()))
                {
                    // Each beam is keyed by its midpoint at the beam's bottom height.
                    var point3d = middle.To2d().To3d(min);
                    pointBeamPairs.Add(point3d, beam);
                }
            }

            return pointBeamPairs;
        }
        #endregion Method
    }
}
