/*
 * Checks each traffic lane against the width its lane type allows. It measures how close
 * parking-space corners, and the outline vertices of walls and columns on the same storey, come to
 * the lane's centreline. Points are first gathered per storey. Each lane then projects its
 * storey's points onto its parsed centreline and keeps those nearer than half the allowed width
 * minus a tolerance. Each kept point yields a dimension segment spanning both sides of the
 * centreline, and a lane with at least one such segment becomes an issue annotated with the
 * segments and its centreline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-3.2.5")]
    public class Check3_2_5 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Slack subtracted from the half-width limit so that points only marginally inside it
            // are not reported; it is in the same units as the width limit and the geometry.
            double tolerant = 10;

            IssueDic dic = new IssueDic();

            List<TrafficLane> trafficLanes = _data.Get<TrafficLane>();
            // With no lanes the check returns null rather than an empty IssueModel.
            if (!trafficLanes.Any()) return null;

            List<Parking> parkings = _data.Get<Parking>();
            List<Wall> walls = _data.Get<Wall>();
            List<Column> columns = _data.Get<Column>();
            List<GraphicElement> obstacles = new List<GraphicElement>();
            obstacles.AddRange(walls);
            obstacles.AddRange(columns);

            // Maps a storey id to its candidate points; parking corners and obstacle vertices
            // share one list, so both are measured the same way.
            Dictionary<long, List<Point2d>> storeyToLanePoints = new Dictionary<long, List<Point2d>>();

            foreach (Parking parking in parkings)
            {
                if (parking.StoreyId.HasValue)
                {
                    Point2d center = (Point2d)JsonConverter.ToPoint2d(parking.Center);
                    Vector2d direction = (Vector2d)JsonConverter.ToVector2d(parking.Direction);
                    // Normalizing keeps the offsets below at exactly width/2 and length/2,
                    // whatever the length of the stored direction vector.
                    direction.Normalize();
                    Vector2d normal = direction.Rotated(Math.PI / 2);
                    double width = parking.Width;
                    double length = parking.Length;
                    List<Point2d> points = new List<Point2d>();
                    // The four rectangle corners lie at ±width/2 along the normal and ±length/2
                    // along the direction. Example: center (0,0), direction (1,0), width 2500 and
                    // length 5300 give (2650,1250), (-2650,1250), (2650,-1250) and (-2650,-1250).
                    points.Add(center.Translated(normal * width / 2 + direction * length / 2));
                    points.Add(center.Translated(normal * width / 2 - direction * length / 2));
                    points.Add(center.Translated(normal * -width / 2 + direction * length / 2));
                    points.Add(center.Translated(normal * -width / 2 - direction * length / 2));
                    storeyToLanePoints.AddToDict(parking.StoreyId.Value, points);
                }
            }
            foreach (GraphicElement ge in obstacles)
            {
                if (ge.StoreyId.HasValue)
                {
                    IDBGeometry geometry = new IDBGeometry(ge);
                    if (geometry.IsVaild)
                    {
                        // Only the start point of each bottom-surface edge is kept, so each
                        // outline vertex is taken once; points along an edge between vertices are
                        // not tested.
                        List<Point2d> points = geometry.GetBottomSurface(1e-6)
                            .Select(x => x.StartPoint.To2d())
                            .ToList();
                        storeyToLanePoints.AddToDict(ge.StoreyId.Value, points);
                    }
                }
            }

            foreach (TrafficLane lane in trafficLanes)
            {
                Storey storey = StoreyUtils.GetStorey(lane.StoreyId);
                if (storey != null)
                {
                    // A storey with no parkings or obstacles has no entry and is treated as an
                    // empty list, which the Any check below skips.
                    List<Point2d> points;
                    if (!storeyToLanePoints.TryGetValue((long)lane.StoreyId, out points)) points = new List<Point2d>();
                    if (points.Any())
                    {
                        ICurve2d centerLine = JsonConverter.ConvertJTokenToCurve2d((JToken)JsonConvert.DeserializeObject(lane.Centerline));
                        if (centerLine != null)
                        {
                            // The allowed width depends on the lane and on the largest vehicle
                            // type among the parkings of this lane's storey.
                            ParkingSpaceType vehicleType = ParkingUtils.GetMaxVehicleSize(parkings, lane.StoreyId);
                            double maxLaneWidth = ParkingUtils.GetWidthLimitOfLane(lane, vehicleType);
                            string typeString = ParkingUtils.GetLaneTypeString(lane);
                            List<Segment3d> segs = new List<Segment3d>();
                            double z = storey.Elevation;
                            Extrema2dPoint2Curve extremer = new Extrema2dPoint2Curve(centerLine);
                            // Holds the smallest qualifying distance; it is read only when segs is
                            // non-empty, so by then it has been lowered from MaxValue.
                            double minS = double.MaxValue;
                            foreach (Point2d p in points)
                            {
                                extremer.Perform(p);
                                // A point with no extremum on the curve is skipped; otherwise only
                                // the first extremum's distance and foot point are used.
                                if (extremer.NbExt() == 0) continue;
                                double s = extremer.Distance(0);
                                // Example: a limit of 5500 gives a threshold of 2750 - 10 = 2740,
                                // so a corner 2000 from the centreline is kept and one at 2745 is
                                // not.
                                if (s < maxLaneWidth / 2 - tolerant)
                                {
                                    minS = Math.Min(minS, s);
                                    Point2d op = extremer.Point(0);
                                    Vector2d v = new Vector2d(p, op);
                                    // The segment runs from p through its foot point op to op +
                                    // (op - p), the mirror of p across the centreline, so its
                                    // length is 2s. The 2000 example gives a 4000 segment,
                                    // matching the minS * 2 width in the quality text. It is
                                    // placed at the storey elevation.
                                    Segment3d seg = new Segment3d(p.To3d(z), op.Translated(v).To3d(z));
                                    segs.Add(seg);
                                }
                            }
                            if (segs.Any())
                            {
                                var description = new Description(typeString + "宽度小于" + UnitUtils.Mm2MString(maxLaneWidth));
                                // Reports the narrowest width found, twice minS, rounded to two
                                // decimals, alongside the limit.
                                var qualityDesc = new Description(typeString + "宽度为" + (minS * 2).Mm2MRoundString(2) + "，小于" + UnitUtils.Mm2MString(maxLaneWidth));

                                var annotation = new IssueAnnotation();
                                segs.ForEach(x => annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(x, typeString + "宽度 = " + x.GetLength().Mm2MRoundString(2))));
                                // Only straight and arc centrelines are drawn; any other curve
                                // type leaves the annotation with the width segments alone.
                                var centerSeg = centerLine as Segment2d;
                                if (centerSeg != null)
                                {
                                    annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(centerSeg.To3d(z), "道路中心线", SegmentType.Mandatory_vertical, AnnotationColor.Highlight));
                                }
                                else
                                {
                                    var centerArc = centerLine as Arc2d;
                                    if (centerArc != null)
                                    {
                                        // The arc is drawn as a chain of straight pieces produced
                                        // by BreakIntoSegments, each lifted to the storey
                                        // elevation.
                                        centerArc.BreakIntoSegments(30 / 180.0 * Math.PI, 300).ForEach(x => annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(x.To3d(z), "道路中心线", SegmentType.Mandatory_vertical, AnnotationColor.Highlight)));
                                    }
                                }

                                var component = IssueModelUtils.GetComponent(BuildingInfoUtils.GetDefaultBuildingInfo(_data), qualityDesc, null, annotation);
                                // Every failing lane is added under the same case id "0" and the
                                // same description, each as its own component.
                                dic.AddComponent(new IssueCaseInfo("0", description, LegendId.直线段三, ViewType.Plan), component);
                            }
                        }
                    }
                }
            }

            return new IssueModel(dic);
        }
    }
}
