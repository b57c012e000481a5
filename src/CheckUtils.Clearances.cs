/*
 * Clearance checks that measure building elements against the elements below or around them. The
 * height checks share one path. They read the space boundary and filter the given lower elements
 * by the boundary's elevation and then by its outline. For each remaining element whose top
 * outline contains the check point in plan, they measure a vertical segment to that top. The fire
 * sensor checks build a circle of the safety radius around the sensor, find obstacles on the same
 * storey that lie inside or cross it, and write the horizontal distances into an issue dictionary.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// Returns the vertical length, passed through Mm2MRound, from a check point of
        /// targetElement to the top of a lower element whose top outline contains that point in
        /// plan. A failed lookup or no match returns 0 with both out values null. Each match
        /// overwrites minValue and relatedEleObj, so the last match in list order is reported, not
        /// the nearest.
        /// </summary>
        public static double GetDistanceofElementToGround(GraphicElement targetElement, Space targetSpace, List<GraphicElement> downEleObjs, out Segment3d minValue, out GraphicElement relatedEleObj, bool elementCenter = true)
        {
            minValue = null;
            relatedEleObj = null;
            Point3d checkPt = new Point3d();
            BoundingBox3d box = IDBGeometryUtils.GetBoundingBox(targetElement);
            if(elementCenter)
            {
                checkPt = box.Center;
            }
            else
            {
                // With elementCenter false the point keeps the box centre in plan but drops to the
                // box bottom: a box from Z 2400 to 3000 gives a check point at Z 2400.
                checkPt = Point2dUtils.To3d(box.Center.To2d(), box.Min.Z); //高程角点
            }
            List<Segment3d> spaceBoundary;
            if (!IDBGeometryUtils.GetSpaceBoundarySegment3ds(targetSpace, out spaceBoundary)) { return 0; }
            // The Z of the first boundary segment's start point is used as the space elevation
            // when filtering downEleObjs.
            if(!CheckObjsElevationInSpace(spaceBoundary.First().StartPoint.Z, 0, 0, downEleObjs, out List<GraphicElement> elevationObjs))
            {
                return 0;
            }
            List<GraphicElement> objsInSpace;
            if (!GetElevationObjsInSpace(spaceBoundary, elevationObjs, out objsInSpace))  { return 0; }
            foreach (GraphicElement x in objsInSpace)
            {
                IDBGeometry roofGeo = new IDBGeometry(x);
                var topSegs = roofGeo.GetTopSurface();
                var ptsList = CurveUtils.SortSegment3d(topSegs);
                if (!ptsList.Any()){ continue; }
                // Only the first sorted loop is used, and the start points of its segments form
                // the polygon for the containment test.
                var topPts = ptsList.First();
                //判断检测原点是否在范围中
                if (!CurveUtils.IsPointInPolygon(checkPt, topPts.Select(o => o.StartPoint).ToList())) { continue; }
                // The top height is read from the first top segment only, so the top is treated as
                // flat.
                var roofZ = topSegs.First().StartPoint.Z;
                var checkEnd = new Point3d(checkPt.X, checkPt.Y, roofZ);
                minValue = new Segment3d(checkPt, checkEnd);
                relatedEleObj = x;
            }
            // minValue is vertical, so its length is the absolute Z difference whether the point
            // lies above or below the top.
            return minValue != null ? minValue.GetLength().Mm2MRound() : 0;
        }
        /// <summary>
        /// Applies the same space and elevation filtering, then hands the remaining elements to
        /// CheckLimitHeightToElevationObjs. Returns true only when some element top lies below
        /// checkPt by a height that satisfies option against limitHeight.
        /// </summary>
        public static bool CheckGraphicElementInLimitHeight(Point3d checkPt, double limitHeight, RelationOption option, Space targetSpace, List<GraphicElement> downEleObjs, out Segment3d minValue, out GraphicElement relatedEleObj)
        {
            minValue = null;
            relatedEleObj = null;
            List<Segment3d> spaceBoundary;
            if (!IDBGeometryUtils.GetSpaceBoundarySegment3ds(targetSpace, out spaceBoundary)) { return false; }
            if (!CheckObjsElevationInSpace(spaceBoundary.First().StartPoint.Z, 0, 0, downEleObjs, out List<GraphicElement> elevationObjs))
            {
                return false;
            }
            List<GraphicElement> objsInSpace;
            if (!GetElevationObjsInSpace(spaceBoundary, elevationObjs, out objsInSpace)) { return false; }
            if(!CheckLimitHeightToElevationObjs(checkPt, objsInSpace, limitHeight, option, out minValue, out relatedEleObj)) { return false; }
            return minValue != null;   
        }
        /// <summary>
        /// Compares the height of targetPt above each element top that contains it in plan with
        /// limitHeight, using option as the operator. Only GreaterThan, LessThan,
        /// GreaterThanOrEqualTo and LessThanOrEqualTo can match. Any other option leaves minValue
        /// null and returns false.
        /// </summary>
        public static bool CheckLimitHeightToElevationObjs(Point3d targetPt, List<GraphicElement> downEleObjs, double limitHeight, RelationOption option, out Segment3d minValue, out GraphicElement relatedEleObj)
        {
            minValue = null;
            relatedEleObj = null;
            foreach (GraphicElement x in downEleObjs)
            {
                IDBGeometry roofGeo = new IDBGeometry(x);
                var topSegs = roofGeo.GetTopSurface();
                var ptsList = CurveUtils.SortSegment3d(topSegs);
                // An element with no sorted top outline is skipped.
                if (!ptsList.Any()) { continue; }
                var topPts = ptsList.First();
                //判断检测原点是否在范围中
                if (!CurveUtils.IsPointInPolygon(targetPt, topPts.Select(o => o.StartPoint).ToList())) { continue; }
                var roofZ = topSegs.First().StartPoint.Z;
                var checkEnd = new Point3d(targetPt.X, targetPt.Y, roofZ);

                // Tops that are level with or above the point are skipped, so the difference
                // tested below is always positive.
                if (targetPt.Z <= roofZ) { continue; }
                // Example: targetPt.Z 3000 over a top at 500 gives 2500. That passes GreaterThan
                // with a limit of 2200 and fails LessThan.
                if((option == RelationOption.GreaterThan && (targetPt.Z - roofZ) > limitHeight) || (option == RelationOption.LessThan && (targetPt.Z - roofZ) < limitHeight) ||
                    (option == RelationOption.GreaterThanOrEqualTo && (targetPt.Z - roofZ) >= limitHeight) || (option == RelationOption.LessThanOrEqualTo && (targetPt.Z - roofZ) <= limitHeight))
                {
                    // ControlMinValueInHeight decides by ref whether this segment replaces
                    // minValue. The element is recorded only when it does, so relatedEleObj stays
                    // in step with minValue.
                    if(ControlMinValueInHeight(targetPt, checkEnd, option, ref minValue))
                    {
                        relatedEleObj = x;
                    }
                }              
            }
            return minValue != null;
        }

        /// <summary>
        /// Runs CheckFireSensorSafetyRange against obstacles on the sensor's storey with a 500
        /// height tolerance and records the outcome under case "2". Returns true when some obstacle
        /// is too close, so false means the sensor passed.
        /// </summary>
        public static bool CheckFireSensorSafetyRangeForObstacles(FireSensor fireSensor, List<GraphicElement> obstacles, double safetyRadius, Description issueDescription, Description compoDesStr, ref IssueDic issueDic)
        {
            var fireSensorExObjs = obstacles.FindAll(o => StoreyUtils.IsSameStorey(o, fireSensor));
            if (!CheckFireSensorSafetyRange(fireSensor, fireSensorExObjs, safetyRadius, out var errorObjsDis, 500))
            {
                var description = new Description($"{compoDesStr}的最小水平距离，大于规范规定的" + safetyRadius.Mm2MString());
                var component2 = IssueModelUtils.GetComponent(ComponentResult.Correct, fireSensor, description);
                issueDic.AddComponent(new IssueCaseInfo("2", issueDescription, LegendId.Right, ViewType.PlanView), component2);

                return false;
            }

            var issueAnnotation = new IssueAnnotation();
            // errorObjsDis is non-empty on this path, so minLen always drops from double.MaxValue
            // to a real rounded distance.
            var minLen = double.MaxValue;
            foreach (var tuple in errorObjsDis)
            {
                var len = tuple.Item2.GetLength().Mm2MRound();
                if (len < minLen)
                {
                    minLen = len;
                }

                // Each offending obstacle gets its own annotated segment, labelled with its
                // UserLabel and distance.
                var issueSegment = IssueModelUtils.GetIssueSegment(tuple.Item2, $"点型探测器至{tuple.Item1.UserLabel}的水平距离 = {len.ToMString()}");
                issueAnnotation.AddIssueSegment(issueSegment);
            }

            var compDesc = new Description($"{compoDesStr}的最小水平距离为{minLen.ToMString()}，小于规范规定的{safetyRadius.Mm2MString()}");
            var component = IssueModelUtils.GetComponent(ComponentResult.Error, fireSensor, compDesc, errorObjsDis.Select(o => o.Item1).ToList(), issueAnnotation);
            issueDic.AddComponent(new IssueCaseInfo("2", issueDescription, LegendId.Right, ViewType.PlanView), component);

            return true;
        }

        /// <summary>
        /// Collects each element of checkObjs within safetyRadius of the sensor in plan, paired
        /// with a horizontal distance segment at the sensor's Z. Returns true if any were found.
        /// The sensor location must parse to a point, because Value is read directly.
        /// </summary>
        public static bool CheckFireSensorSafetyRange(FireSensor fireSensor, List<GraphicElement> checkObjs, double safetyRadius, out List<Tuple<GraphicElement, Segment3d>> errorObjsDis, double heightTolerance = 500)
        {
            errorObjsDis = new List<Tuple<GraphicElement, Segment3d>>();
            var fireSensorPt = fireSensor.StrLocation.ToPoint3d().Value;

            //已点为探测器位置建立探测半径的外包框
            var pt1 = fireSensorPt.Translated(new Vector3d(0, safetyRadius, 0));
            var pt2 = fireSensorPt.Translated(new Vector3d(0, -safetyRadius, 0));
            // The two half-arcs run between the points safetyRadius north and south of the sensor,
            // in swapped order, and together close a full circle. That circle serves both as a
            // region and as outline curves.
            var arc1 = new Arc3d(Vector3d.BasisZ, fireSensorPt, pt1, pt2);
            var arc2 = new Arc3d(Vector3d.BasisZ, fireSensorPt, pt2, pt1);

            var outlines2Ds = new List<ICurve2d>(){ arc1.To2d(), arc2.To2d() };
            var surface = new BoundarySurface2d();
            surface.AppendBoundary(arc1.To2d());
            surface.AppendBoundary(arc2.To2d());

            var fireSensorBbox = fireSensor.GetBoundingBox();
            // A sensor without a bounding box gives false and an empty errorObjsDis, the same
            // result as no obstacle in range.
            if (fireSensorBbox == null)
                return false;

            //目标类型计算
            foreach (var exObj in checkObjs)
            {
                var eleIDBGeo = new IDBGeometry(exObj);
                if(eleIDBGeo.IsVaild == false)
                    continue;

                var box = eleIDBGeo.GetBoundingBox();

                //Z值范围内相交的时候进入计算
                if (fireSensorBbox.Min.Z - box.Max.Z > heightTolerance || fireSensorBbox.Max.Z - box.Min.Z < -heightTolerance)
                    continue;

                Segment3d minDis = null;
                //判断检测原点是否在范围中
                var location = exObj.StrLocation.ToPoint3d();
                // An obstacle whose location point falls inside the circle is reported with the
                // plan distance to that point, and its outline is not examined.
                if (location.HasValue && surface.Contains(location.Value.To2d()))
                {
                    minDis = new Segment2d(fireSensorPt.To2d(), location.Value.To2d()).To3d(fireSensorPt.Z, fireSensorPt.Z);
                    errorObjsDis.Add(new Tuple<GraphicElement, Segment3d>(exObj, minDis));
                    continue;
                }

                var topOutlines = eleIDBGeo.GetTopSurface().ConvertAll<ICurve2d>(o => o.To2d());
                if (CheckOutlinesIntersection(outlines2Ds, topOutlines, out var insetTuples))
                {
                    var insetOutlines = insetTuples.Select(o => o.Item2).ToList();
                    var locationSeg2d = exObj.StrLocation.ToSegment2d();
                    // When the location is a segment, only intersecting outline curves parallel to
                    // it remain as candidates.
                    if (locationSeg2d != null)
                        RemoveNotParallelCurves(locationSeg2d, insetOutlines);

                    Segment2d minDis2d = null;
                    insetOutlines.ForEach(o => { GetMinDistanceToCurve(fireSensorPt.To2d(), o, ref minDis2d, true); }); //求最小距离
                    // If no candidate yields a segment, for instance when the sensor lies on each
                    // of them, the obstacle is not reported.
                    if (minDis2d != null)
                    {
                        minDis = minDis2d.To3d(fireSensorPt.Z, fireSensorPt.Z);
                        errorObjsDis.Add(new Tuple<GraphicElement, Segment3d>(exObj, minDis));
                        continue;
                    }
                }
            }
            return errorObjsDis.Any(); //返回不满足条件的对象
        }

        /// <summary>
        /// Tests every pair of curves across the two lists and keeps a tuple for each pair that
        /// intersects, storing only the first intersection point. A curve that crosses both arcs
        /// appears twice.
        /// </summary>
        public static bool CheckOutlinesIntersection(List<ICurve2d> segments2ds1, List<ICurve2d> segments2ds2, out List<Tuple<ICurve2d, ICurve2d, Point2d>> insetTuples)
        {
            insetTuples = new List<Tuple<ICurve2d, ICurve2d, Point2d>>();
            foreach (var seg1 in segments2ds1)
            {
                foreach (var seg2 in segments2ds2)
                {
                    if (CurveUtils.GetInsertPoints(seg1, seg2, out var pts))
                        insetTuples.Add(new Tuple<ICurve2d, ICurve2d, Point2d>(seg1, seg2, pts.First()));
                }
            }
            return insetTuples.Any();
        }

        /// <summary>
        /// Removes in place every curve whose start-to-end chord is not parallel to the chord of
        /// curve, so an arc is judged by its chord. The removals are gathered first so allCurves is
        /// not changed during enumeration.
        /// </summary>
        private static void RemoveNotParallelCurves(ICurve2d curve, List<ICurve2d> allCurves)
        {
            var segment = new Vector2d(curve.GetStartPoint(), curve.GetEndPoint());
            var notParallelCurves = new List<ICurve2d>();
            foreach (var item in allCurves)
            {
                var vector = new Vector2d(item.GetStartPoint(), item.GetEndPoint());
                if (!segment.IsParallel(vector))
                {
                    notParallelCurves.Add(item);
                }
            }
            notParallelCurves.ForEach(o => allCurves.Remove(o));
        }

        /// <summary>
        /// Replaces minDis with the segment from pt2d to curve2d when minDis is null or the new
        /// segment is shorter. Only the first extremum is considered.
        /// </summary>
        public static void GetMinDistanceToCurve(Point2d pt2d, ICurve2d curve2d, ref Segment2d minDis, bool concernProjectPt = false)
        {
            Segment2d segmentMind = null;
            var extrema2DPoint2Curve = new Extrema2dPoint2Curve(curve2d);
            extrema2DPoint2Curve.Perform(pt2d);
            if (extrema2DPoint2Curve.NbExt() == 0)
            {
                if (concernProjectPt)
                {
                    // With no extremum, the perpendicular foot on the curve's extended line is
                    // used only when concernProjectPt is set. Otherwise minDis is left unchanged.
                    segmentMind = GetProjectDisInExtention(pt2d, curve2d);
                }
            }
            else
            {
                var pt2d2 = extrema2DPoint2Curve.Point(0);
                if (Point2dUtils.IsAlmostEqualTo(pt2d, pt2d2, 1e-6))
                {
                    // A point lying on the curve leaves minDis untouched, so a zero-length
                    // distance is never recorded.
                    return;
                }
                segmentMind = new Segment2d(pt2d, pt2d2);
            }

            if (segmentMind != null)
            {
                if (minDis == null || segmentMind.GetLength() < minDis.GetLength()) //比较长度
                {
                    minDis = segmentMind;
                }
            }
        }

        private static Segment2d GetProjectDisInExtention(Point2d pt2d, ICurve2d curve2d)
        {
            var direction = new Vector2d(curve2d.GetStartPoint(), curve2d.GetEndPoint());
            direction.Normalize();
            var toStart = new Vector2d(pt2d, curve2d.GetStartPoint());
            toStart.Normalize();
            // The sine of the angle to the start point, times the distance to it, is the
            // perpendicular distance. Example: start (0,0), end (1,0), point (3,4): the dot is
            // −0.6, the sine is 0.8, and 0.8 × 5 = 4.
            var distance = Math.Sin(Math.Acos(direction.Dot(toStart))) * pt2d.Distance(curve2d.GetStartPoint());
            var normal = direction.GetNormal();
            var projectPt = pt2d.Translated(normal * distance);
            // The normal's sign is unknown, so it is flipped when the first move misses the line
            // extension. In the example the foot is (3,0).
            if (!CurveUtils.IsPointInLineExtension(projectPt, curve2d as Segment2d, out double? param))
            {
                projectPt = pt2d.Translated(normal * -distance);
            }
            return new Segment2d(pt2d, projectPt);
        }

        /// <summary>
        /// Gathers every Wall, Beam and Column from the shared _data store.
        /// </summary>
        public static List<GraphicElement> GetAllVerticalObjs()
        {
            List<GraphicElement> verticals = new List<GraphicElement>();
            verticals.AddRange(_data.Get<Wall>());
            verticals.AddRange(_data.Get<Beam>());
            verticals.AddRange(_data.Get<Column>());

            return verticals;
        }

        /// <summary>
        /// Gathers every Slab, Ramp, Roof and Ceiling from the shared _data store.
        /// </summary>
        public static List<GraphicElement> GetAllHorizontalObjs()
        {
            List<GraphicElement> horizontals = new List<GraphicElement>();
            horizontals.AddRange(_data.Get<Slab>());
            horizontals.AddRange(_data.Get<Ramp>());
            horizontals.AddRange(_data.Get<Roof>());
            horizontals.AddRange(_data.Get<Ceiling>());

            return horizontals;
        }

        /// <summary>
        /// Only a HostedElement whose HostId matches an element in verticalObjs can be hanging. A
        /// non-Beam host counts as hanging. A Beam host counts only when the beam box's Min Z
        /// IsLess than the element's.
        /// </summary>
        public static bool CheckObjHanging(GraphicElement targetObj, List<GraphicElement> verticalObjs)
        {
            GraphicElement hostedObj = null;
            if(targetObj is HostedElement hostedElement)
            {
                hostedObj = verticalObjs.Find(x => x.Id == hostedElement.HostId);
            }
            if (hostedObj == null) { return false; }
            if(!(hostedObj is Beam beam))
            {
                return true;
            }
            var elmBbox = targetObj.GetBoundingBox();
            return beam.GetBoundingBox().Min.Z.IsLess(elmBbox.Min.Z);
        }

    }
}
