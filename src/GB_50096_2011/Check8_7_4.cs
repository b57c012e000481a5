/*
 * Checks every socket inside a suite-type space of a residential building whose measured height
 * above ground is at most 1.8. Each such socket is recorded with a pass or fail depending on
 * IsSafetySocket. Inspect finds the socket's room by RoomId and measures the height with
 * CheckUtils against the model's horizontal objects. It then records the socket with an annotation
 * showing the measured segment and the surface object it was measured to.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndexAttribute(Number = "GB 50096-2011-8.7.4")]
    public class Check8_7_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var bdInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(bdInfo))
            {
                return null;
            }

            var issueDic = new IssueDic();
            var sockets = _data.Get<Socket>();
            var rooms = _data.GetRooms();
            var suiteTypes = _data.GetSpaces(SpaceCategory.SuiteType);

            var horizontalObjs = CheckUtils.GetAllHorizontalObjs();
            var revTol = 1.8;
            var issueDes = new Description("套内安装在1.80m及以下的插座均应采用安全型插座");

            foreach (var socket in sockets)
            {
                // Sockets outside every suite-type space are ignored.
                if (!CheckGraphicElementInSuiteType(socket, suiteTypes))
                {
                    continue;
                }

                var room = rooms.Find(o => o.Id == socket.RoomId);
                if (room == null)
                {
                    continue;
                }

                var dis = CheckUtils.GetDistanceofElementToGround(socket, room, horizontalObjs, out Segment3d seg,
                    out GraphicElement surObj, false);
                // Sockets above 1.8 are skipped, with 0.0001 passed as the comparison tolerance.
                // Sockets at or below the limit are recorded whether they pass or fail.
                if (dis.IsGreater(revTol, 0.0001))
                {
                    continue;
                }

                // Both outcomes are added to the same case "2": unsafe sockets as Error and safe
                // ones as Right.
                var isIssue = !socket.IsSafetySocket;
                // The segment length is converted with Mm2MRoundString for the annotation label.
                var len = UnitUtils.Mm2MRoundString(seg.GetLength());
                var issueSeg = IssueModelUtils.GetIssueSegment(seg, "插座的底边距地面高度 = " + len);
                var annotation = new IssueAnnotation();
                annotation.AddIssueSegment(issueSeg);
                var des = new Description("套内安装在1.80m及以下的插座");
                des.Append(isIssue ? "未采用" : "采用了");
                des.Append("安全型插座");
                var component = IssueModelUtils.GetComponent(isIssue ? ComponentResult.Error : ComponentResult.Right,
                    socket, des, new List<IDBObject>() { surObj }, annotation);
                issueDic.AddComponent(new IssueCaseInfo("2", issueDes, LegendId.GraDominantRoomId), component);
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Returns true at the first suite-type space that contains the element. An empty list
        /// gives false.
        /// </summary>
        public static bool CheckGraphicElementInSuiteType(GraphicElement graEle, List<Space> suiteTypeList)
        {
            foreach (var suiteType in suiteTypeList)
            {
                if (SpaceUtils.IsInSpace(graEle, suiteType, true))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
