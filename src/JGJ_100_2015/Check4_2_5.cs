/*
 * Reports building elements whose underside is too low above a ramp entrance. For each ramp
 * entrance, Inspect gets a minimum clearance from the largest vehicle size that the parkings give
 * for that ramp. It then tests each nearby net-height-related element or curtain wall with
 * CheckGraphicElementLimitHeightToRampEntrance. That method tries vertex projections first, then
 * plan-view crossings of outline segments, then a containment projection, and stops at the first
 * stage that finds a gap below the clearance. Beams found too low must also pass CheckIllegalBeam,
 * which can exempt them. Each remaining hit becomes an annotated segment, and the hits are grouped
 * into one issue component per ramp.
 */
using Newtonsoft.Json.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.2.5")]
    public class Check4_2_5 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            var reLst = _data.Get<RampEntrance>();
            // With no ramp entrances the method returns null rather than an empty IssueModel, and
            // the same holds below when there are no constraint elements.
            if (!reLst.Any())
                return null;

            // The constraint set is the net-height-related elements plus every curtain wall in the
            // data.
            var constraintEle = CheckUtils.GetNetHeightRelatedElements();
            constraintEle.AddRange(_data.Get<CurtainWall>());
            if (!constraintEle.Any())
                return null;

            Dictionary<Int64, List<List<Segment3d>>> geBotsv3dListListDic;
            // The downward-facing (-Z) surfaces of all constraint elements are computed once,
            // keyed by element Id, and reused for every ramp. Elements missing from the dictionary
            // are skipped in the loop below.
            CheckUtils.GetObjsSurfaceVertices3ds(constraintEle, Vector3d.BasisZ * -1, out geBotsv3dListListDic);

            var parkingList = _data.Get<Parking>();
            var blockWallLst = _data.Get<Wall>();

            foreach (RampEntrance re in reLst)
            {
                // The clearance is worked out for each ramp, because the largest vehicle size
                // depends on the parkings tied to that ramp.
                ParkingSpaceType vehicleSize = ParkingUtils.GetMaxVehicleSize(parkingList, re);
                double minClearance = ParkingUtils.GetParkingMinClearance(vehicleSize);

                var reGeo = new IDBGeometry(re);
                // A ramp with invalid geometry is skipped silently and produces no issue.
                if (!reGeo.IsVaild) continue;
                // The ramp's upward-facing (+Z) surface acts as the floor that is measured against
                // the element's bottom surface as the ceiling.
                List<List<Segment3d>> retopsv3dListList = IDBGeometryUtils.GetSurfaceVertices3dList(reGeo, Vector3d.BasisZ);

                List<IDBObject> insertObjLst = new List<IDBObject>();
                // One annotation collects the low segments of every offending element for this
                // ramp.
                var ia = new IssueAnnotation();

                Description desIssue = new Description("车辆出入口及坡道的最小净高不符合表4．2．5 的规定");

                foreach (GraphicElement ge in constraintEle)
                {
                    // An element is tested only if its bounding box meets the ramp's, with
                    // minClearance passed to that test, and only if its bottom surface was found
                    // above.
                    if (!CheckUtils.CheckGraphicElementsBoundingBoxIntersectOrOverlap(re, ge, minClearance) || !geBotsv3dListListDic.ContainsKey(ge.Id))
                        continue;

                    List<List<Segment3d>> gesv3dListList = geBotsv3dListListDic[ge.Id];

                    Segment3d minNetHeight;
                    if (Check4_2_5.CheckGraphicElementLimitHeightToRampEntrance(re, ge, retopsv3dListList, gesv3dListList, minClearance, out minNetHeight))
                    {
                        // An element that is not a beam is always reported once it is too low. A
                        // beam is reported only when CheckIllegalBeam returns true.
                        var be = ge as Beam;
                        if (be == null || Check4_2_5.CheckIllegalBeam(be, re, blockWallLst))
                        {
                            insertObjLst.Add(ge);

                            // The length of the vertical minNetHeight segment is the measured net
                            // height in millimetres, and the label shows it in metres.
                            var issueSeg3D = IssueModelUtils.GetIssueSegment(minNetHeight, "构件最小净高 = " + UnitUtils.Mm2MRoundString(minNetHeight.GetLength()));
                            ia.AddIssueSegment(issueSeg3D);
                        }
                    }
                }
                // A ramp adds an issue component only if at least one element was reported for it.
                if (insertObjLst.Any())
                {
                    string vehicleSizeString = vehicleSize.ToDescription();

                    Description desDangerObj = new Description(string.Format("含{0}的{1}的最小净高小于表4．2．5 规定的{2}", vehicleSizeString, re.Name, UnitUtils.Mm2MString(minClearance)));

                    var componentCrossWall = IssueModelUtils.GetComponent(re, desDangerObj, insertObjLst, ia);
                    var item = new IssueCaseInfo("0", desIssue, LegendId.机动车库立体停车库坡道及出入口, ViewType.Plan);
                    issueDic.AddComponent(item, componentCrossWall);
                }
            }
            // The model can be empty when no ramp had a low element.
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Returns true with minValue set to the shortest vertical segment under limitHeight,
        /// trying each stage in turn. The first stage projects element-bottom vertices down onto
        /// the ramp top. For a non-straight ramp under a slab, it also projects ramp vertices up.
        /// Next it looks for plan-view crossings between element-bottom and ramp outline segments.
        /// Last, it runs a projection that fails as soon as any ramp vertex misses the element. The
        /// last stage alone decides the result when the earlier ones find nothing.
        /// </summary>
        public static bool CheckGraphicElementLimitHeightToRampEntrance(RampEntrance re, GraphicElement ge, List<List<Segment3d>> reTopVertices3dListList, List<List<Segment3d>> geBotVertices3dListList, double limitHeight, out Segment3d minValue)
        {
            minValue = null;
            Check4_2_5.CheckGraphicElementsProjectionUnderLimitHeight(geBotVertices3dListList, reTopVertices3dListList, limitHeight, ref minValue, true, false);
            // The second projection resets minValue to null at its start, so the downward result
            // is saved first and merged back, keeping the shorter segment.
            if (re.EntranceType != RampEntranceType.直线坡道出入口 && ge is Slab)
            {
                Segment3d downMinValue = minValue;
                Check4_2_5.CheckGraphicElementsProjectionUnderLimitHeight(reTopVertices3dListList, geBotVertices3dListList, limitHeight, ref minValue, false, false);
                if (downMinValue != null)
                    CheckUtils.ControlMinValueInHeight(downMinValue.StartPoint, downMinValue.EndPoint, RelationOption.LessThan, ref minValue);
            }
            // Any projection hit settles the result without checking for intersections.
            if (minValue != null)
            {
                return true;
            }
            List<Segment3d> geoSegments3dList = new List<Segment3d>();
            geBotVertices3dListList.ForEach(delegate (List<Segment3d> o)
            {
                geoSegments3dList.AddRange(o);
            });
            // The element's bottom surface is flattened into one deduplicated segment list for the
            // crossing test.
            geoSegments3dList = IDBGeometryUtils.RemoveDuplicatedSegment3ds(geoSegments3dList);
            // A straight ramp uses its whole top outline. Other ramps test their straight and
            // curved parts separately.
            if (re.EntranceType == RampEntranceType.直线坡道出入口)
            {
                List<Segment3d> rampSegments3dList = new List<Segment3d>();
                reTopVertices3dListList.ForEach(delegate (List<Segment3d> o)
                {
                    rampSegments3dList.AddRange(o);
                });
                rampSegments3dList = IDBGeometryUtils.RemoveDuplicatedSegment3ds(rampSegments3dList);
                if (Check4_2_5.CheckIntersectCurvesWithLimitheight(rampSegments3dList, geoSegments3dList, limitHeight, ref minValue))
                {
                    return true;
                }
            }
            else
            {
                // Only the Segment3d parts are chained; other curves are left out, and the gaps
                // they leave are bridged below.
                List<Segment3d> rampStraightPart = ParkingUtils.GetRampStraightPart(re).OfType<Segment3d>().ToList();
                if (rampStraightPart.Any())
                {
                    List<Segment3d> rampStraightPartSeg3ds = new List<Segment3d>();
                    rampStraightPart.ForEach(delegate (Segment3d x)
                    {
                        rampStraightPartSeg3ds.Add(x);
                    });
                    // When a gap is found, a bridging segment is inserted at i+1 and Count grows.
                    // The next pass then compares that bridge, whose end matches the following
                    // start. Example: A(0→1), B(2→3) becomes A, (1→2), B.
                    for (int i = 0; i < rampStraightPartSeg3ds.Count - 1; i++)
                    {
                        if (!rampStraightPartSeg3ds[i].EndPoint.IsEqual(rampStraightPartSeg3ds[i + 1].StartPoint, 1E-06))
                        {
                            rampStraightPartSeg3ds.Insert(i + 1, new Segment3d(rampStraightPartSeg3ds[i].EndPoint, rampStraightPartSeg3ds[i + 1].StartPoint));
                        }
                    }
                    // The chain is closed by joining the last end back to the first start, so the
                    // straight part forms a closed outline.
                    if (!rampStraightPartSeg3ds[rampStraightPartSeg3ds.Count - 1].EndPoint.IsEqual(rampStraightPartSeg3ds[0].StartPoint, 1E-06))
                    {
                        rampStraightPartSeg3ds.Add(new Segment3d(rampStraightPartSeg3ds[rampStraightPartSeg3ds.Count - 1].EndPoint, rampStraightPartSeg3ds[0].StartPoint));
                    }
                    if (Check4_2_5.CheckIntersectCurvesWithLimitheight(rampStraightPartSeg3ds, geoSegments3dList, limitHeight, ref minValue))
                    {
                        return true;
                    }
                }
                // Each spline is stood in for by the polyline through its control points, not by
                // the curve itself. Consecutive polylines are joined where they do not meet, and
                // the chain is then closed.
                List<HermiteSpline> rampCurvedPart = ParkingUtils.GetRampCurvedPart(re);
                List<Segment3d> rampCurvedPartSeg3ds = new List<Segment3d>();
                if (rampCurvedPart.Any())
                {
                    foreach (HermiteSpline curve in rampCurvedPart)
                    {
                        List<Segment3d> polySegments3d = CurveUtils.ConvertPolyline(curve.ControlPoints);
                        if (rampCurvedPartSeg3ds.Any() && !rampCurvedPartSeg3ds[rampCurvedPartSeg3ds.Count - 1].EndPoint.IsEqual(polySegments3d[0].StartPoint, 1E-06))
                        {
                            rampCurvedPartSeg3ds.Add(new Segment3d(rampCurvedPartSeg3ds[rampCurvedPartSeg3ds.Count - 1].EndPoint, polySegments3d[0].StartPoint));
                        }
                        rampCurvedPartSeg3ds.AddRange(polySegments3d);
                    }
                    if (!rampCurvedPartSeg3ds[rampCurvedPartSeg3ds.Count - 1].EndPoint.IsEqual(rampCurvedPartSeg3ds[0].StartPoint, 1E-06))
                    {
                        rampCurvedPartSeg3ds.Add(new Segment3d(rampCurvedPartSeg3ds[rampCurvedPartSeg3ds.Count - 1].EndPoint, rampCurvedPartSeg3ds[0].StartPoint));
                    }
                    if (Check4_2_5.CheckIntersectCurvesWithLimitheight(rampCurvedPartSeg3ds, geoSegments3dList, limitHeight, ref minValue))
                    {
                        return true;
                    }
                }
            }
            // With checkContains true, this stage returns false as soon as any ramp vertex fails
            // to project onto any element-bottom list, even if hits were found. It also resets
            // minValue.
            return Check4_2_5.CheckGraphicElementsProjectionUnderLimitHeight(reTopVertices3dListList, geBotVertices3dListList, limitHeight, ref minValue, false, true);
        }

        /// <summary>
        /// For every control point of the projecting surfaces and every projected segment list, the
        /// method finds the vertical projection point. Any gap strictly below limitHeight is
        /// offered to ControlMinValueInHeight, which keeps the shorter segment. Example: points at
        /// Z 3000 and 800 give a gap of 2200. With a limit of 2200 it is not recorded, and with a
        /// limit of 2300 it is. The argument order swaps with downProject, so the control point is
        /// first when projecting down and the hit point is first when projecting up.
        /// </summary>
        public static bool CheckGraphicElementsProjectionUnderLimitHeight(List<List<Segment3d>> projectingVertices3dListList, List<List<Segment3d>> projectedVertices3dListList, double limitHeight, ref Segment3d minValue, bool downProject = true, bool checkContains = false)
        {
            // Earlier results held by the caller are discarded here, which is why callers save
            // minValue before calling again.
            minValue = null;
            List<Point3d> controlPts = IDBGeometryUtils.GetControlPts(projectingVertices3dListList);
            foreach (Point3d controlPt in controlPts)
            {
                foreach (List<Segment3d> projectedSegment3dList in projectedVertices3dListList)
                {
                    Point3d projectPt;
                    if (!CheckUtils.GetProjectZInVertices3d(controlPt, projectedSegment3dList, out projectPt, downProject, false))
                    {
                        // A miss is skipped normally. With checkContains set, a single miss ends
                        // the method with false.
                        if (!checkContains)
                            continue;
                        return false;
                    }
                    else if (Math.Abs(controlPt.Z - projectPt.Z) < limitHeight)
                    {
                        if (downProject)
                            CheckUtils.ControlMinValueInHeight(controlPt, projectPt, RelationOption.LessThan, ref minValue);
                        else
                            CheckUtils.ControlMinValueInHeight(projectPt, controlPt, RelationOption.LessThan, ref minValue);
                    }
                }
            }
            return minValue != null;
        }

        /// <summary>
        /// Returns false, which exempts the beam, in three cases. The first is when its location
        /// cannot be parsed. The second is when, on a straight ramp, a ramp edge parallel to the
        /// beam lies within 300 length units of a beam end. The third is when the beam's box centre
        /// is inside a wall's bounding-box top and the beam's top Z exactly equals the wall's
        /// top-surface Z. Otherwise it returns true.
        /// </summary>
        public static bool CheckIllegalBeam(Beam targetBeam, RampEntrance re, List<Wall> wallList)
        {
            var beamLoc = JsonConverter.ToSegment2d(targetBeam.StrLocation);
            if (beamLoc == null)
                return false;

            var beamSP = beamLoc.StartPoint;
            var beamEP = beamLoc.EndPoint;
            // The beam's direction is used only for the parallel test against each ramp edge in
            // plan.
            var projectDirection = new Vector2d(beamEP, beamSP);
            projectDirection.Normalize();
            if (re.EntranceType == RampEntranceType.直线坡道出入口)
            {
                List<ICurve3d> iCurve3dList = ParkingUtils.GetRampStraightPart(re);
                List<ICurve3d> dealIcurve3dList = new List<ICurve3d>();
                dealIcurve3dList.AddRange(iCurve3dList);
                foreach (ICurve3d icurve in dealIcurve3dList)
                {
                    var tmp = icurve as Segment3d;
                    if (tmp != null)
                    {
                        var ptOnRampWidthDir = new Vector2d(Point3dUtils.To2d(tmp.StartPoint), Point3dUtils.To2d(tmp.EndPoint));
                        ptOnRampWidthDir.Normalize();
                        if (ptOnRampWidthDir.IsParallel(projectDirection, 1E-06))
                        {
                            var seg2dCur = new Segment2d(Point3dUtils.To2d(tmp.StartPoint), Point3dUtils.To2d(tmp.EndPoint));
                            var extSP = new Extrema2dPoint2Curve(seg2dCur);
                            // The distance is measured from the beam start point. The end point is
                            // tried only when no extremum is found for the start.
                            extSP.Perform(beamSP);
                            if (extSP.NbExt() == 0)
                            {
                                extSP.Perform(beamEP);
                            }
                            if (extSP.NbExt() != 0 && extSP.Distance(0) < 300)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            var beamBoundingBox = IDBGeometryUtils.GetBoundingBox(targetBeam);
            foreach (var b in wallList)
            {
                IDBGeometry targetBlockGeo = new IDBGeometry(b);
                if (!targetBlockGeo.IsVaild) continue;

                List<Segment3d> top = targetBlockGeo.GetTopSurface(1E-06);
                List<Point3d> allBlockVert3d = BoundingBox3dUtils.GetTopSurfacePoints(targetBlockGeo.GetBoundingBox());
                // Containment is tested against the four top corners of the wall's bounding box,
                // not the wall's real outline.
                if (CurveUtils.IsPointInPolygon(beamBoundingBox.Center, allBlockVert3d.ToList()))
                {
                    // This is an exact floating-point comparison with the Z of the first
                    // top-surface segment, so only an exact match exempts the beam.
                    if (beamBoundingBox.Max.Z == top[0].StartPoint.Z)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each pair of segments is intersected in plan. Only the first intersection point is
        /// lifted back onto both 3D segments to read their heights. A gap counts only when 0 &lt;
        /// up − down &lt; limitHeight. Example: up at 2500 and down at 400 give 2100, which is
        /// recorded under a limit of 2200. A negative gap, where the element is below the ramp, is
        /// ignored. Because minValue is not reset, it keeps any shorter segment already passed in.
        /// </summary>
        public static bool CheckIntersectCurvesWithLimitheight(List<Segment3d> downSegments3dList, List<Segment3d> upSegments3dList, double limitHeight, ref Segment3d minValue)
        {
            List<Segment2d> downSegments2dList;
            IDBGeometryUtils.ConvertSegment3dTo2d(downSegments3dList, out downSegments2dList);
            List<Segment2d> upSegments2dList;
            IDBGeometryUtils.ConvertSegment3dTo2d(upSegments3dList, out upSegments2dList);
            for (int downIdx = 0; downIdx < downSegments2dList.Count(); downIdx++)
            {
                for (int upIdx = 0; upIdx < upSegments2dList.Count(); upIdx++)
                {
                    List<Point2d> intersectPtsLst;
                    if (CurveUtils.GetInsertPoints(downSegments2dList[downIdx], upSegments2dList[upIdx], out intersectPtsLst))
                    {
                        var firstInter = intersectPtsLst.First();
                        Point3d? interPt3dUp = CurveUtils.GetPointOnCurve(upSegments3dList[upIdx], firstInter);
                        Point3d? interPt3dDw = CurveUtils.GetPointOnCurve(downSegments3dList[downIdx], firstInter);
                        if (interPt3dUp != null && interPt3dDw != null)
                        {
                            if (interPt3dUp.Value.Z - interPt3dDw.Value.Z < limitHeight)
                            {
                                if (interPt3dUp.Value.Z - interPt3dDw.Value.Z > 0)
                                {
                                    CheckUtils.ControlMinValueInHeight(interPt3dUp.Value, interPt3dDw.Value, RelationOption.LessThan, ref minValue);
                                }
                            }
                        }
                    }
                }
            }
            return minValue != null;
        }
    }
}
