/*
 * Checks the spacing between street lamps on the same road against 3.5 times the lamp's
 * installation height. ComputeLampInstallHeight first gives each lamp a road and a height measured
 * from one extreme vertex of the lamp down to the road surface. Inspect then takes each lamp with
 * such an entry and finds its nearest neighbour on each side along VAxis among lamps of the same
 * road. Each centre-to-centre distance is reported as Row when it exceeds 3.5H and as Normal
 * otherwise.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.CJJ_45_2015 {
    /// <summary>
    /// 5.1.3 照明灯具采用双侧对称布置时，路灯间距 S ≤ 3.5H（H 为灯具安装高度）。
    /// </summary>
    [ClauseIndex(Number = "CJJ 45-2015-5.1.3")]
    public class Check5_1_3 : ClauseInspector {
        public override object Inspect(IDataFilter _data, InspectRule _rule) {
            IssueDic issueDic = new IssueDic();

            List<StreetLamp> allStreetLamps = _data.Get<StreetLamp>();
            // With no street lamps, the method returns null instead of an empty IssueModel.
            if (!allStreetLamps.Any()) { return null; }
            Dictionary<long, MinBoundingBox2d> lampInfo = allStreetLamps.ToDictionary(x => x.Id, x => x.GetOMBB());

            List<Road> allRoads = _data.Get<Road>().FindAll(x => x.IsTopLayer);
            Dictionary<long, List<Segment3d>> roadInfo = allRoads.ToDictionary(x => x.Id, x => MunicipalUtils.GetRoadBoundary(x));
            Dictionary<long, Tuple<long, double>> lampInstallHeight = ComputeLampInstallHeight(allStreetLamps, lampInfo, allRoads, roadInfo);

            Description clause = new Description(string.Format("照明灯具采用双侧对称布置时，路灯间距S≤3.5H（H为灯具安装高度）"));
            foreach (var streetLamp in allStreetLamps) {
                // Lamps with no road or no surface triangle beneath them have no entry, so they
                // are neither checked nor used as neighbours.
                if (lampInstallHeight.ContainsKey(streetLamp.Id)) {
                    double z = streetLamp.StrLocation.ToPoint3d().Value.Z;
                    long roadId = lampInstallHeight[streetLamp.Id].Item1;
                    double height = (lampInstallHeight[streetLamp.Id].Item2).Mm2MRound(2);
                    MinBoundingBox2d lampOMBB = lampInfo[streetLamp.Id];
                    double maxV = double.MaxValue;
                    double minV = double.MinValue;
                    StreetLamp left = null;
                    StreetLamp right = null;

                    foreach (var otherStreetLamp in allStreetLamps) {
                        if (otherStreetLamp.Id != streetLamp.Id && lampInstallHeight.ContainsKey(otherStreetLamp.Id) && lampInstallHeight[otherStreetLamp.Id].Item1 == roadId) {
                            var otherOMBB = lampInfo[otherStreetLamp.Id];
                            Vector2d vec = new Vector2d(lampOMBB.Center, otherOMBB.Center);
                            // Lamps whose centre is offset along this lamp's UAxis by more than
                            // the two ULength values together are ignored. Only lamps roughly in
                            // line along VAxis are compared.
                            if (Math.Abs(vec.Dot(lampOMBB.UAxis)) > lampOMBB.ULength + otherOMBB.ULength) {
                                continue;
                            }

                            // The nearest lamp with a positive VAxis offset becomes left, and the
                            // nearest with a zero or negative offset becomes right. maxV and minV
                            // start at the double extremes, so the first candidate on each side is
                            // always taken.
                            var v = vec.Dot(lampOMBB.VAxis);
                            if (v > 0) {
                                if (v < maxV) {
                                    maxV = v;
                                    left = otherStreetLamp;
                                }
                            } else {
                                if (v > minV) {
                                    minV = v;
                                    right = otherStreetLamp;
                                }
                            }
                        }
                    }
                    List<StreetLamp> neighbourLamps = new List<StreetLamp>() { left, right };
                    foreach (var neighbour in neighbourLamps) {
                        if (neighbour != null) {
                            // Each lamp reports its own neighbours, so a pair can be reported
                            // twice, once from each lamp. Example: a height of 8 gives a limit of
                            // 28, so a distance of 30 is Row and a distance of 28 is Normal.
                            var d = (lampInfo[neighbour.Id].Center.Distance(lampOMBB.Center)).Mm2MRound(2);
                            var conclusion = d > 3.5 * height ? "不符合" : "符合";
                            Description description = new Description(string.Format("路灯的安装高度为{0}m，与相邻路灯间距为{1}m，{2}规范要求，当照明灯具采用双侧对称布置时，路灯间距S≤3.5H，即间距S应小于{3}m", height, d, conclusion, 3.5 * height));
                            IssueAnnotation annotation = new IssueAnnotation();
                            // The annotation joins the two lamp centres at the Z of this lamp's
                            // location.
                            annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(new Segment2d(lampInfo[neighbour.Id].Center, lampOMBB.Center).To3d(z), string.Format("相邻路灯间距 = {0}m", d)));
                            var component = IssueModelUtils.GetComponent(d > 3.5 * height ? ComponentResult.Row : ComponentResult.Normal, streetLamp, description, new List<GraphicElement>() { neighbour }, annotation);
                            issueDic.AddComponent(new IssueCaseInfo("0", clause, LegendId.InstallSpacingMaxlimit, ViewType.Plan), component);
                        }
                    }
                }
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Maps a lamp Id to the Id of the road it stands on and to the vertical distance from a
        /// lamp vertex to that road's surface. The vertices with the largest and smallest UAxis
        /// projection are tried in that order. The first one lying inside, or else on, a road's
        /// outline picks the road. The upward triangle of that road containing the point then gives
        /// the foot of a vertical projection.
        /// </summary>
        private Dictionary<long, Tuple<long, double>> ComputeLampInstallHeight(List<StreetLamp> allStreetLamps, Dictionary<long, MinBoundingBox2d> lampInfo, List<Road> allRoads, Dictionary<long, List<Segment3d>> roadInfo) {
            Dictionary<long, Tuple<long, double>> lampInstallHeight = new Dictionary<long, Tuple<long, double>>();
            foreach (var lamp in allStreetLamps) {
                MinBoundingBox2d lampOMBB = lampInfo[lamp.Id];
                List<Point3d> vertices = lamp.GetVertices();
                double maxV = double.MaxValue;
                double minV = double.MinValue;
                Point3d? p_minU = null;
                Point3d? p_maxU = null;
                foreach (var vert in vertices) {
                    Vector2d vec = new Vector2d(lampOMBB.Center, vert.To2d());
                    var d = vec.Dot(lampOMBB.UAxis);
                    // maxV holds the smallest projection so far and minV the largest, giving the
                    // two extreme vertices p_minU and p_maxU.
                    if (d < maxV) {
                        maxV = d;
                        p_minU = vert;
                    }
                    if (d > minV) {
                        minV = d;
                        p_maxU = vert;
                    }
                }
                List<Point3d?> points = new List<Point3d?>() { p_maxU, p_minU };
                Road road = null;
                Point3d? targetPoint = null;
                foreach (var point in points) {
                    if (point != null) {
                        // Containment tests the 3D point against the polygon of boundary start
                        // points. A point on an outline is accepted only when no road contains it.
                        road = allRoads.FirstOrDefault(x => CurveUtils.IsPointInPolygon(point.Value, roadInfo[x.Id].Select(p => p.StartPoint).ToList()));
                        if (road == null) {
                            road = allRoads.FirstOrDefault(x => CurveUtils.IsPointOnPolygon(point.Value, roadInfo[x.Id].Select(p => p.StartPoint).ToList()));
                        }
                        if (road != null) {
                            targetPoint = point;
                            break;
                        }
                    }
                }

                if (road != null) {
                    // A lamp whose point lies in no upward triangle of the matched road gets no
                    // entry.
                    var geom = new IDBGeometry(road).GetUpwardTriangles().FirstOrDefault(x => x.IsInside(targetPoint.Value));
                    if (geom != null) {
                        var projection = geom.VerticalProjection(targetPoint.Value);
                        double installHeight = projection.Value.Distance(targetPoint.Value);
                        lampInstallHeight[lamp.Id] = new Tuple<long, double>(road.Id, installHeight);
                    }
                }
            }
            return lampInstallHeight;
        }
    }
}
