/*
 * For residential buildings, checks the railings around each balcony. A railing qualifies when it
 * has no HostId, is on the balcony's storey, and has a location or path point within 200 of the
 * balcony boundary. A qualifying railing is flagged when its name lacks the text 防攀登 or its
 * recorded vertical bar spacing exceeds 0.11 m. The findings for a railing are joined into one
 * message and recorded under a shared case, with the balcony attached.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 阳台、外廊及楼梯的栏杆应采取防止儿童攀登的构造，当采用垂直杆件做栏杆时，其杆件净距不应大于0.11m  
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-5.6.2")]
    public class Check5_6_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool isResidence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data));
            if (!isResidence)
            {
                return null;
            }
            IssueDic issueDic = new IssueDic();
            // The limit is 0.2 m in millimetres and sets how close a railing point must be to
            // count as beside the boundary.
            double limit = UnitUtils.M2Mm(0.2);
            List<Railing> allRailings = _data.Get<Railing>();
            List<Space> balconyRoomList = _data.GetSpaces(SpaceCategory.Balcony);
            Description caseDraw = new Description("位于阳台的栏杆，未采取防止儿童攀登的构造或垂直杆件间净距大于0.11m");
            foreach (Space room in balconyRoomList)
            {
                List<List<ICurve2d>> roomBoundaries = JsonConverter.ConvertJsonToBoundaryLoops2d(room.BoundaryLoops);
                // Railings with a HostId are excluded, and a railing that is near two balconies is
                // reported once for each.
                List<Railing> nearbyElementList = allRailings.FindAll(r => r.IsSameStorey(room) && !r.HostId.HasValue);
                List<Railing> nearbyRailingList = GetNearbyRailing(roomBoundaries, nearbyElementList, limit);
                foreach (var rail in nearbyRailingList)
                {
                    Description s = new Description();
                    if(!rail.Name.Contains("防攀登"))
                    {
                        s.Append(@"设计必须采用防止儿童攀登的构造", "");
                    }
                    // When no spacing is recorded, only the name test applies.
                    if(rail.DistofVerticalBars!=null)
                    {
                        if (rail.DistofVerticalBars> UnitUtils.M2Mm(0.11))
                        {
                            s.Append("垂直杆件间净距为" + UnitUtils.Mm2MRoundString(rail.DistofVerticalBars.Value) + "，大于0.11m", Separator.Comma);
                        }
                    }

                    if(s.IsValid())
                    {
                        // The storey name is placed in front of the joined findings to form the
                        // message.
                        string str = $"{room.GetStorey().StoreyName}层的阳台栏杆{s}";
                        Component component = IssueModelUtils.GetComponent(rail, str, new List<GraphicElement> { room });
                        issueDic.AddComponent(new IssueCaseInfo("0", caseDraw), component);
                    }                   
                }
            }
            return new IssueModel(issueDic);
        }
        private List<Railing> GetNearbyRailing(List<List<ICurve2d>> roomBoundaries, List<Railing> railingList, double limit)
        {
            List<Railing> nearbyRailings = new List<Railing>();
            foreach (Railing rail in railingList)
            {
                if (IsRailingBesideBoundary(roomBoundaries, rail, limit))
                {
                    nearbyRailings.Add(rail);
                }
            }
            return nearbyRailings;
        }
        private bool IsRailingBesideBoundary(List<List<ICurve2d>> roomBoundaries, Railing rail, double limit)
        {
            Point2d? location = null;
            // A location point takes precedence: when StrLocation yields a point, only that point
            // is tested and the path is ignored.
            if (!string.IsNullOrEmpty(rail.StrLocation)) //优先判断位置参数，如果存在
            {
                location = JsonConverter.ToPoint2ds(rail.StrLocation).FirstOrDefault();
            }
            if (location != null)
            {
                return IDBGeometryUtils.BesideRoomBoundary((Point2d)location, roomBoundaries, limit);
            }
            List<List<ICurve2d>> pathBoundaries = JsonConverter.ConvertJsonToBoundaryLoops2d(rail.PathLoops);
            // A railing with neither a location nor path loops is never counted as nearby.
            if (!pathBoundaries.Any())
            {
                return false;
            }
            // Otherwise the railing is beside the room if the start or end point of any path curve
            // lies within the limit, and the first such hit returns true.
            foreach (List<ICurve2d> boundary in pathBoundaries)//判断路径是否在房间边界
            {
                foreach (ICurve2d curve in boundary)
                {
                    if (IDBGeometryUtils.BesideRoomBoundary(curve.GetStartPoint(), roomBoundaries, limit))
                    {
                        return true;
                    }
                    if (IDBGeometryUtils.BesideRoomBoundary(curve.GetEndPoint(), roomBoundaries, limit))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
