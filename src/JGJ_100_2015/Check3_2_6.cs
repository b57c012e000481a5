/*
 * Finds wall, column and parking-space vertices that lie inside the arc of a curved traffic lane,
 * and reports their distances from the arc's centre. Parking-space corners and wall and column
 * bottom-surface vertices are first gathered into one dictionary keyed by storey id. Each lane
 * then reads its own storey's points. Only lanes whose centre line parses to an Arc2d with a
 * radius of at least 3500 are tested, and only on storeys where ParkingUtils.GetMaxVehicleSize is
 * not above VehicleSize.SMALL. Every lane that yields at least one flagged vertex produces one
 * issue component in a cross-section view.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// JGJ 100-2015
    /// 3.2.6 微型和小型车通行车道上障碍物顶点与车道形心线圆心的距离，不得小于等于车辆最小转弯半径3.5m
    /// </summary>
    [ClauseIndex(Number = "JGJ 100-2015-3.2.6")]
    public class Check3_2_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Lengths are in the model's unit, in which 3500 stands for the 3.5m in the issue
            // texts. roundAngleStep and segmentBreakLength only control how the arc is split for
            // display.
            const double roundAngleStep = Math.PI / 6;
            const double minRoundRadius = 3500.0;
            const double minRoundRadiusTorance = 10.0;
            const double segmentBreakLength = 300.0;

            IssueDic issueDic = new IssueDic();
            List<TrafficLane> trafficLaneList = _data.Get<TrafficLane>();
            if (!trafficLaneList.Any())
            {
                return null;
            }
            List<Parking> parkingList = _data.Get<Parking>();
            List<Wall> wallList = _data.Get<Wall>();
            List<Column> columnList = _data.Get<Column>();
            List<GraphicElement> obstacleList = new List<GraphicElement>();
            obstacleList.AddRange(wallList);
            obstacleList.AddRange(columnList);

            // All obstacle vertices of one storey end up in one flat list, so later steps cannot
            // tell which element a vertex came from.
            Dictionary<long, List<Point2d>> storeyId2ObstaclePointListDictionary = new Dictionary<long, List<Point2d>>();
            foreach (Parking parking in parkingList)
            {
                if (!parking.StoreyId.HasValue)
                {
                    continue;
                }
                Point2d sourcePt = JsonConverter.ToPoint2d(parking.Center).Value;
                Vector2d Dir = JsonConverter.ToVector2d(parking.Direction).Value;
                Vector2d nDir = Dir.Rotated(Math.PI / 2);
                double width = parking.Width;
                double length = parking.Length;
                List<Point2d> PtList = new List<Point2d>();
                // The four corners are the centre moved by plus or minus half the width along the
                // normal and plus or minus half the length along the direction. For example,
                // centre (0,0), direction (1,0), width 2500 and length 5300 give (2650,1250),
                // (-2650,1250), (2650,-1250) and (-2650,-1250).
                PtList.Add(sourcePt.Translated(nDir * width / 2 + Dir * length / 2));
                PtList.Add(sourcePt.Translated(nDir * width / 2 - Dir * length / 2));
                PtList.Add(sourcePt.Translated(nDir * -width / 2 + Dir * length / 2));
                PtList.Add(sourcePt.Translated(nDir * -width / 2 - Dir * length / 2));
                storeyId2ObstaclePointListDictionary.AddToDict(parking.StoreyId.Value, PtList);
            }

            foreach (GraphicElement elem in obstacleList)
            {
                if (!elem.StoreyId.HasValue)
                {
                    continue;
                }
                IDBGeometry geo = new IDBGeometry(elem);
                if (!geo.IsVaild)
                {
                    continue;
                }
                // The start point of each bottom-surface edge is taken as a vertex, so a closed
                // outline gives each corner once.
                List<Point2d> bottomPtList = geo.GetBottomSurface().Select(x => x.StartPoint.To2d()).ToList();
                storeyId2ObstaclePointListDictionary.AddToDict(elem.StoreyId.Value, bottomPtList);
            }

            foreach (TrafficLane trafficLane in trafficLaneList)
            {
                Storey storey = StoreyUtils.GetStorey(trafficLane.StoreyId);
                if (storey == null)
                {
                    continue;
                }
                List<Point2d> obstaclePtList;
                // Lanes on storeys with no collected obstacle points are skipped before the centre
                // line is parsed.
                if (!storeyId2ObstaclePointListDictionary.TryGetValue(trafficLane.StoreyId.Value, out obstaclePtList) || !obstaclePtList.Any())
                {
                    continue;
                }
                ICurve2d trafficLaneCentreLine = JsonConverter.ConvertJTokenToCurve2d((JToken)JsonConvert.DeserializeObject(trafficLane.Centerline));
                // Straight or unparsable centre lines are skipped. So is any storey whose largest
                // vehicle size from the parking list is above SMALL.
                if (trafficLaneCentreLine == null || !(trafficLaneCentreLine is Arc2d arc) || ParkingUtils.GetMaxVehicleSize(parkingList, trafficLane.StoreyId) > VehicleSize.SMALL)
                {
                    continue;
                }
                Point2d arcCenterPt = arc.GetCenterPoint();
                double arcRadius = arc.GetRadius();
                // Arcs with a radius under 3500 are left out, so only wider curves are checked
                // here.
                if (arcRadius < minRoundRadius)
                {
                    continue;
                }
                List<Segment3d> problemSegmentList = new List<Segment3d>();
                double storeyElevation = storey.Elevation;
                Extrema2dPoint2Curve ext = new Extrema2dPoint2Curve(trafficLaneCentreLine);
                // Tracks the largest flagged distance, which is the only value shown in the issue
                // description.
                double maxDistance = double.MinValue;
                foreach (Point2d pt in obstaclePtList)
                {
                    ext.Perform(pt);
                    // Points with no extremum against the centre line are skipped, because the
                    // radial check below needs ext.Distance(0).
                    if (ext.NbExt() == 0)
                    {
                        continue;
                    }
                    double distance = pt.Distance(arcCenterPt);
                    // Points outside the arc's circle, which lie on its outer side, are ignored.
                    if (distance > arcRadius)
                    {
                        continue;
                    }
                    // For a point inside the circle, its distance to the centre plus its distance
                    // to the circle equals the radius only at the radial projection. This keeps
                    // points whose first extremum satisfies that within 1e-6, meaning points level
                    // with the arc's span. For example, radius 5000 with the point 4000 from the
                    // centre needs an extremum distance of 1000.
                    if (Math.Abs(distance + ext.Distance(0) - arcRadius) > 1e-6)
                    {
                        continue;
                    }
                    // Together with the next check, only points farther than 3510 (3500 plus the
                    // 10 tolerance) from the centre pass. A point at 3505 is dropped, and one at
                    // 4000 is kept.
                    if (distance < minRoundRadius)
                    {
                        continue;
                    }
                    if (distance <= minRoundRadius + minRoundRadiusTorance)
                    {
                        continue;
                    }
                    maxDistance = Math.Max(maxDistance, distance);
                    // The segment runs from the arc centre to the vertex at the storey elevation,
                    // so its length equals the measured distance.
                    problemSegmentList.Add(new Segment3d(arcCenterPt.To3d(storeyElevation), pt.To3d(storeyElevation)));
                }
                if (!problemSegmentList.Any())
                {
                    continue;
                }
                Description failDescription = new Description("微型、小型车道路转弯半径小于3.5m", false);
                Description craftDescription = new Description(string.Format("微型、小型车道路转弯处存在障碍物，障碍物顶点至圆心的距离为{0}，导致转弯半径小于3.5m", UnitUtils.Mm2MRound(maxDistance)), false);
                IssueAnnotation crossSection = new IssueAnnotation();
                // Each segment is labelled with its own length, while the description above shows
                // only the maximum.
                problemSegmentList.ForEach(x => crossSection.AddIssueSegment(x.GetIssueSegment("构件顶点与圆心距离 = " + UnitUtils.Mm2MRoundString(x.GetLength()) + " > 3.5m")));
                if (trafficLaneCentreLine is Segment2d segment)
                {
                    crossSection.AddIssueSegment(segment.To3d(storeyElevation).GetIssueSegment("道路中心线", SegmentType.Normal, AnnotationColor.Blue));
                }
                else if (trafficLaneCentreLine is Arc2d arc2d)
                {
                    // The arc is drawn in blue as short straight pieces, split by the angle step
                    // and break length, because the annotation accepts segments.
                    arc2d.BreakIntoSegments(roundAngleStep, segmentBreakLength).ForEach(x => crossSection.AddIssueSegment(x.To3d(storeyElevation).GetIssueSegment("道路中心线", SegmentType.Normal, AnnotationColor.Blue)));
                }
                Component component = BuildingInfoUtils.GetDefaultBuildingInfo(_data).GetComponent(craftDescription, null, crossSection);
                // Each failing lane adds its own component under the same case key and legend.
                issueDic.AddComponent(new IssueCaseInfo("0", failDescription, LegendId.trafficLoopRadiusCheck, ViewType.CrossSectionView), component);
            }
            return new IssueModel(issueDic);
        }
    }
}
