/*
 * Measures lane widths across each top-layer road and reports each one against the 3.75 m minimum.
 * Inspect picks one lane line lying in the road and casts a line across it through the middle of
 * one of its top-surface edges. IntersectWithRoad cuts that line with the road boundary, and
 * IntersectWithLane cuts it with every lane line. The cuts are ordered from one road edge to the
 * other, and each gap between consecutive cuts is one lane: Row when narrower than 3.75, Normal
 * otherwise.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.CJJ_37_2012 {
    /// <summary>
    /// 5.3.2 设计速度大于60 (km/h) 时，混行车道的最小宽度为3.75m。
    /// </summary>
    [ClauseIndex(Number = "CJJ 37-2012-5.3.2")]
    public class Check5_3_2 : ClauseInspector {
        public override object Inspect(IDataFilter _data, InspectRule _rule) {
            IssueDic issueDic = new IssueDic();
            List<Road> allRoads = _data.Get<Road>().FindAll(x => x.IsTopLayer);
            Dictionary<long, List<Segment3d>> roadInfo = allRoads.ToDictionary(x => x.Id, x => MunicipalUtils.GetRoadBoundary(x));
            List<LaneLine> allLaneLines = _data.Get<LaneLine>();
            List<LaneLine> dashedLaneLines = allLaneLines.FindAll(x => x.LaneType == LaneType.Dashed);
            List<LaneLine> solidLaneLines = allLaneLines.FindAll(x => x.LaneType == LaneType.Solid);

            Dictionary<long, List<Segment3d>> dashedInfo = dashedLaneLines.ToDictionary(x => x.Id, x => new IDBGeometry(x).GetTopSurface(0.001));

            Dictionary<long, List<Segment3d>> solidInfo = solidLaneLines.ToDictionary(x => x.Id, x => new IDBGeometry(x).GetTopSurface(0.001));
            foreach (var road in allRoads) {
                var roadBoundary = roadInfo[road.Id];
                // The road outline used for every containment test is the polygon of each boundary
                // segment's start point, flattened to 2D.
                var surface2d = roadBoundary.Select(x => x.StartPoint.To2d()).ToList();
                // Dashed lane lines are preferred, and solid ones are searched only when no dashed
                // line has a top-surface vertex inside the road. Only the first match sets the
                // cross-section direction.
                var occupiedLaneLine = dashedLaneLines.FirstOrDefault(x => dashedInfo[x.Id].Any(s => CurveUtils.IsPointInPolygon2d(s.StartPoint.To2d(), surface2d)));
                if (occupiedLaneLine == null) {
                    occupiedLaneLine = solidLaneLines.FirstOrDefault(x => solidInfo[x.Id].Any(s => CurveUtils.IsPointInPolygon2d(s.StartPoint.To2d(), surface2d)));
                }

                if (occupiedLaneLine != null) {
                    var ombb = occupiedLaneLine.GetOMBB();
                    // Takes the first edge whose endpoints lie on opposite sides of the line
                    // through the box centre along VAxis. The road is skipped if no edge does.
                    var seg = (dashedInfo.ContainsKey(occupiedLaneLine.Id) ? dashedInfo[occupiedLaneLine.Id] : solidInfo[occupiedLaneLine.Id]).FirstOrDefault(s => {
                        Vector2d v1 = new Vector2d(ombb.Center, s.StartPoint.To2d());
                        Vector2d v2 = new Vector2d(ombb.Center, s.EndPoint.To2d());
                        return v1.Crossed(ombb.VAxis) * v2.Crossed(ombb.VAxis) < 0;
                    });
                    if (seg != null) {
                        // If the chosen edge runs closer to UAxis than to VAxis, it is turned a
                        // quarter turn, (x, y) to (y, -x), so the cast line does not lean more
                        // towards UAxis than towards VAxis.
                        Vector2d dir = seg.To2d().UnitVector();
                        if (Math.Abs(dir.Dot(ombb.UAxis)) > Math.Abs(dir.Dot(ombb.VAxis))) {
                            dir = new Vector2d(dir.Y, -dir.X);
                        }
                        Point2d pt = seg.StartPoint.Mid(seg.EndPoint).To2d();
                        // The cross line is infinite in both directions. Exactly two road-boundary
                        // hits are needed, and a road with any other count produces no result.
                        var pts = IntersectWithRoad(pt, dir, roadBoundary);
                        if (pts.Count == 2) {
                            var pt1 = pts[0];
                            var pt2 = pts[1];
                            List<Point2d> mids = new List<Point2d>();
                            // A lane line counts only if the cross line meets its top surface at
                            // two distinct points whose midpoint lies in the road. That midpoint
                            // stands for the line's position across the road.
                            foreach (var laneLine in dashedLaneLines) {
                                var laneBoundary = dashedInfo[laneLine.Id];
                                var inter = IntersectWithLane(pt, dir, laneBoundary);
                                if (inter.Count == 2 && CurveUtils.IsPointInPolygon2d(inter[0].Mid(inter[1]), surface2d)) {
                                    mids.Add(inter[0].Mid(inter[1]));
                                }
                            }
                            foreach (var laneLine in solidLaneLines) {
                                var laneBoundary = solidInfo[laneLine.Id];
                                var inter = IntersectWithLane(pt, dir, laneBoundary);
                                if (inter.Count == 2 && CurveUtils.IsPointInPolygon2d(inter[0].Mid(inter[1]), surface2d)) {
                                    mids.Add(inter[0].Mid(inter[1]));
                                }
                            }
                            // Orders the lane-line midpoints by distance from pt1. With pt1 first
                            // and pt2 last, the cuts then run from one road edge to the other.
                            mids.Sort((x, y) => {
                                var s = x.Distance(pt1.To2d());
                                var e = y.Distance(pt1.To2d());
                                if (s < e) {
                                    return -1;
                                }
                                return 1;
                            });
                            // All cut points are 2D, and the Z of the first road hit lifts the
                            // lane annotations back to 3D.
                            var z = pt1.Z;
                            var intersections = new List<Point2d>() { pt1.To2d() };
                            intersections.AddRange(mids);
                            intersections.Add(pt2.To2d());
                            for (int i = 0; i < intersections.Count - 1; i++) {
                                var lane = new Segment2d(intersections[i], intersections[i + 1]);
                                // Gaps under 0.3 after rounding, such as two lane lines cut at
                                // nearly the same place, are not reported. For example, rounded
                                // widths of 3.6 and 3.8 give one Row and one Normal component.
                                var laneLength = lane.GetLength().Mm2MRound(3);
                                if (laneLength >= 0.3) {
                                    Description clause = new Description(string.Format("设计速度大于60km/h时，混行车道的最小宽度为3.75m"));
                                    IssueAnnotation annotation = new IssueAnnotation();
                                    annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(lane.To3d(z), $"车道宽度 = {laneLength}m"));
                                    bool isRow = laneLength < 3.75;
                                    var judge = laneLength < 3.75 ? "不符合" : "符合";
                                    Description desc = new Description(string.Format("当前道路设计速度为80km/h，混行车道宽度为{0}m，{1}规范要求，当设计速度大于60km/h时，混行车道的最小宽度为3.75m", laneLength, judge));
                                    var component = IssueModelUtils.GetComponent(isRow ? ComponentResult.Row : ComponentResult.Normal, road, desc, null, annotation);
                                    issueDic.AddComponent(new IssueCaseInfo("0", clause, LegendId.VehicleMinLaneWidth, ViewType.Plan), component);
                                }
                            }
                        }
                    }
                }
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 求取目标向量与路面边界相交的情况
        /// </summary>
        /// <param name="pt">基点</param>
        /// <param name="vec">基点方向</param>
        /// <param name="roadBoundary">路面边界线段</param>
        /// <returns></returns>
        private List<Point3d> IntersectWithRoad(Point2d pt, Vector2d vec, List<Segment3d> roadBoundary) {
            List<Point3d> pts = new List<Point3d>();
            foreach (var surface in roadBoundary) {
                var z = surface.StartPoint.Z;
                Vector2d v1 = new Vector2d(pt, surface.StartPoint.To2d());
                Vector2d v2 = new Vector2d(pt, surface.EndPoint.To2d());
                // The product is positive only when both segment endpoints lie strictly on the
                // same side of the line through pt. Every other segment adds one hit, and hits are
                // not merged, so a line through a shared boundary vertex yields a hit from each
                // segment meeting there.
                var p = v1.Crossed(vec) * v2.Crossed(vec);
                if (!(p > 0)) {
                    Vector2d dir = surface.To2d().UnitVector();
                    var den = dir.Crossed(vec);
                    // Solving cross(start - pt + t·dir, vec) = 0 gives t = -a, so the hit is start
                    // moved -a along dir. Example: pt (0,0), vec (0,1) and segment (-1,2) to (3,2)
                    // give dir (1,0), a = -1 and hit (0,2). For a segment parallel to vec, a is
                    // the projection of start - pt on dir, which gives the foot of pt on the
                    // segment's line.
                    var a = den != 0 ? v1.Crossed(vec) / den : v1.Dot(dir);
                    pts.Add(surface.StartPoint.To2d().Translated(dir * -a).To3d(z));
                }
            }
            return pts;
        }

        /// <summary>
        /// 求取目标向量与车道线边界相交的情况
        /// </summary>
        /// <param name="pt">基点</param>
        /// <param name="vec">基点方向</param>
        /// <param name="laneBoundary">车道线边界线段</param>
        /// <returns></returns>
        private List<Point2d> IntersectWithLane(Point2d pt, Vector2d vec, List<Segment3d> laneBoundary) {
            List<Point2d> pts = new List<Point2d>();
            foreach (var surface in laneBoundary) {
                Vector2d v1 = new Vector2d(pt, surface.StartPoint.To2d());
                Vector2d v2 = new Vector2d(pt, surface.EndPoint.To2d());
                var p = v1.Crossed(vec) * v2.Crossed(vec);
                if (!(p > 0)) {
                    Vector2d dir = surface.To2d().UnitVector();
                    var den = dir.Crossed(vec);
                    var a = den != 0 ? v1.Crossed(vec) / den : v1.Dot(dir);
                    pts.Add(surface.StartPoint.To2d().Translated(dir * -a));
                }
            }
            // This is the same cut as in IntersectWithRoad, kept in 2D. Duplicates are removed
            // with Point2dComparer, so a corner shared by two surface edges counts once and
            // Inspect can require exactly two hits per lane line.
            return pts.Distinct(new Point2dComparer()).ToList();
        }
    }
}
