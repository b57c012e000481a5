/*
 * Applies to zone monitors the same bottom-edge height check that clause 6.3.2 applies to manual
 * alarm buttons. Each monitor must stand 1.3 to 1.5 above the floor of its room. Monitors without
 * a matching room, and those that CheckObjHanging rejects against the vertical objects, are
 * skipped. Each remaining monitor is measured with GetDistanceofElementToGround against the
 * horizontal objects, and its segment is annotated. It is then recorded as qualified or
 * unqualified in one IssueDic.
 */
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.4.2")]
    public class Check6_4_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var monitorZones = _data.Get<Monitor>().FindAll(o => o.MonitorType == MonitorType.ZoneMonitor);
            if (!monitorZones.Any()) return null;

            var horizontalObjects = CheckUtils.GetAllHorizontalObjs();
            CheckUtils.GetObjsSurfaceVertices3ds(horizontalObjects, Vector3d.BasisZ,  out var horizontalObjDic);
            var verticalObjects = CheckUtils.GetAllVerticalObjs();

            var rooms = _data.GetRooms();

            // The bounds are in metres, and the clause text in des states the same 1.3 to 1.5
            // range as literal text.
            const double maxValue = 1.5;
            const double minValue = 1.3;

            var issueDic = new IssueDic();
            var des = new Description("区域显示器当采用壁挂方式安装时，其底边距地面高度宜为1.3m～1.5m");
            var mAns = MonitorType.ZoneMonitor.ToDescription();

            foreach (var zoneMonitor in monitorZones)
            {
                // A monitor is matched to its room by RoomId, and one whose room is missing from
                // the room list is not reported.
                var sp = rooms.Find(o => o.Id == zoneMonitor.RoomId);
                if (sp == null)
                    continue;

                if (!CheckUtils.CheckObjHanging(zoneMonitor, verticalObjects))
                    continue;
                var distL = CheckUtils.GetDistanceofElementToGround(zoneMonitor, sp, horizontalObjects, out var segment, out var neighborObj);

                // With a tolerance of 0.0001, a distL of exactly 1.3 or 1.5 counts as qualified,
                // and 1.25 does not.
                var isNumQualified = DoubleExtend.IsBetween(distL, minValue, maxValue, 0.0001);
                // The displayed figure comes from the segment length in millimetres converted to
                // metres with three decimals, not from distL itself.
                var measuredValue = UnitUtils.Mm2MRoundString(segment.GetLength(), 3);
                var issS = IssueModelUtils.GetIssueSegment(segment, "区域显示器的底边距地面高度 = " + measuredValue);

                var issA = new IssueAnnotation();
                issA.AddIssueSegment(issS);

                var objectDes = new Description("区域显示器底边距地面高度为" + measuredValue + "，");
                objectDes.Append(isNumQualified ? "满足" : "不满足", "");
                objectDes.Append("规范的" + UnitUtils.ToMString(minValue) + "~" + UnitUtils.ToMString(maxValue) + "的规定", "");

                // The neighbouring object returned by the distance call is attached so the finding
                // points at the surface the height was measured to.
                var comp = IssueModelUtils.GetComponent(
                    isNumQualified ? ComponentResult.Qualified : ComponentResult.Unqualified,
                    zoneMonitor, objectDes, new[] {neighborObj}, issA);

                issueDic.AddComponent(new IssueCaseInfo("2", des), comp);
            }

            return new IssueModel(issueDic);
        }
    }
}
