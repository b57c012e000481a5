/*
 * Checks that every pair of vehicle entrances, storage entrances excluded, is at least 15 m apart.
 * Each entrance location is parsed into a segment, and the distance between two entrances is the
 * shortest of the four endpoint-to-endpoint distances. Each close pair adds a component with a
 * dimension segment to one IssueDic, tied to the default building information rather than to
 * either entrance.
 */
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// 4.2.2.
    /// </summary>
    [ClauseIndexAttribute(Number = "JGJ 100-2015-4.2.2")]
    public class Check4_2_2 : ClauseInspector
    {
        /// <inheritdoc />
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueData = new IssueDic();

            // 查15m
            BuildingInformation bs = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Entrances of type CarStorage are left out of the spacing check.
            List<VehicleEntrance> vehicleEntrances = _data.Get<VehicleEntrance>().FindAll(x => x.EntranceType != VehicleEntrancType.CarStorage);

            int count = vehicleEntrances.Count;
            // With zero or one entrance there is no pair to compare, so null is returned.
            if (count <= 1)
            {
                return null;
            }

            Description title = new Description("车辆出入口的间距小于15m", false);
            // Each unordered pair is visited once: three entrances give the pairs (0,1), (0,2) and
            // (1,2).
            for (int i = 0; i < count - 1; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    VehicleEntrance entrance1 = vehicleEntrances[i];
                    VehicleEntrance entrance2 = vehicleEntrances[j];

                    double distance = GetDistanceBetweenEntrance(entrance1, entrance2, out Segment3d seg);

                    // Distances are in millimetres, so 15000 is 15 m; a pair with an unparsable
                    // location gets double.MaxValue and never fails.
                    if (distance < 15000)
                    {
                        double distanceInM = UnitUtils.Mm2MRound(distance);
                        Description distanceDesc = new Description(string.Format("车辆出入口的间距为{0}m，小于15m", distanceInM));
                        IssueSegment issueSegment = IssueModelUtils.GetIssueSegment(seg, string.Format("车辆出入口间距 = {0}m", distanceInM));
                        IssueAnnotation issueAnnotation = new IssueAnnotation();
                        issueAnnotation.AddIssueSegment(issueSegment);
                        Component compo = IssueModelUtils.GetComponent(bs, distanceDesc, null, issueAnnotation);
                        issueData.AddComponent(new IssueCaseInfo("0", title), compo);
                    }
                }
            }

            return new IssueModel(issueData);
        }

        /// <summary>
        /// Returns the shortest of the four endpoint distances between the two location segments
        /// and outputs the segment joining that closest pair; seg stays null and double.MaxValue is
        /// returned when either location cannot be parsed. Only endpoints are compared, never
        /// points along the segments.
        /// </summary>
        private double GetDistanceBetweenEntrance(VehicleEntrance ent1, VehicleEntrance end2, out Segment3d seg)
        {
            seg = null;
            Segment3d ep1 = JsonConverter.ToSegment3d(ent1.StrLocation);
            Segment3d ep2 = JsonConverter.ToSegment3d(end2.StrLocation);
            if (ep1 == null || ep2 == null)
            {
                return double.MaxValue;
            }

            double minDistance = double.MaxValue;

            double dis11 = ep1.StartPoint.Distance(ep2.StartPoint);
            double dis12 = ep1.StartPoint.Distance(ep2.EndPoint);
            double dis21 = ep1.EndPoint.Distance(ep2.StartPoint);
            double dis22 = ep1.EndPoint.Distance(ep2.EndPoint);

            // Strict comparisons keep the earlier pair on ties, in the order start-start,
            // start-end, end-start, end-end.
            if (dis11 < minDistance)
            {
                minDistance = dis11;
                seg = new Segment3d(ep1.StartPoint, ep2.StartPoint);
            }

            if (dis12 < minDistance)
            {
                minDistance = dis12;
                seg = new Segment3d(ep1.StartPoint, ep2.EndPoint);
            }

            if (dis21 < minDistance)
            {
                minDistance = dis21;
                seg = new Segment3d(ep1.EndPoint, ep2.StartPoint);
            }

            if (dis22 < minDistance)
            {
                minDistance = dis22;
                seg = new Segment3d(ep1.EndPoint, ep2.EndPoint);
            }

            return minDistance;
        }
    }
}
