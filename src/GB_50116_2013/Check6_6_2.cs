/*
 * Checks the height of the bottom edge above the floor for wall-hung fire broadcast speakers,
 * against a 2.2 m limit. A speaker must both carry DeviceErectionType.WallHanging and pass
 * CheckUtils.CheckObjHanging against the vertical objects before it is measured, and it is skipped
 * silently if it has no room. GetDistanceofElementToGround supplies the pass/fail value, the
 * measured segment for the annotation and the element reached, which becomes the component's
 * related element.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 壁挂扬声器的底边距地面高度应大于2.2m。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.6.2")]
    public class Check6_6_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            List<Broadcast> fireLspeakList = _data.Get<Broadcast>().FindAll(o => o.BroadcastType == BroadcastType.FireLspeak && o.DeviceErectionType == DeviceErectionType.WallHanging);
            // Null is returned when no speaker matches the type and erection filters; otherwise an
            // IssueModel is returned even if every speaker is later skipped.
            if (!fireLspeakList.Any())
            {
                return null;
            }
            List<Space> roomList = _data.GetRooms();
            List<GraphicElement> horizontalFurnitures = CheckUtils.GetAllHorizontalObjs();
            List<GraphicElement> verticalFurnitures = CheckUtils.GetAllVerticalObjs();

            double freeSpace = 2.2; // 按壁挂方式，底边距地面应大于2.2m；
            IssueDic issueDic = new IssueDic();
            Description content = new Description("壁挂扬声器的底边距地面高度应大于" + freeSpace.ToMString());
            foreach (var fireLspeak in fireLspeakList)
            {
                // RoomId links the speaker to its room, which the ground-distance measurement
                // needs.
                Space room = roomList.Find(o => o.Id == fireLspeak.RoomId);
                if (room == null)
                {
                    continue;
                }

                /// 只检查“壁挂”方式安装的情况
                if (!CheckUtils.CheckObjHanging(fireLspeak, verticalFurnitures))
                {
                    continue;
                }

                // Strictly greater than 2.2 m is required, so exactly 2.2 m is unqualified. The
                // distance is in metres; the measured segment is formatted in metres for the message.
                bool checkResult = CheckUtils.GetDistanceofElementToGround(
                    fireLspeak, room, horizontalFurnitures,
                    out Segment3d disGeom, out GraphicElement base12Door, false).IsGreater(freeSpace);

                string hValStr = UnitUtils.Mm2MRoundString(disGeom.GetLength());
                IssueSegment segment = IssueModelUtils.GetIssueSegment(disGeom, "壁挂扬声器的底边距地面高度 = " + hValStr);
                IssueAnnotation ano = new IssueAnnotation();
                ano.AddIssueSegment(segment);
                Description message = new Description("壁挂扬声器的底边距地面高度为" + hValStr + "，");
                // A failed check prints "小于" even when the height equals 2.2 m exactly.
                message.Append(checkResult ? "满足" : "小于");
                message.Append("规范的大于" + freeSpace.ToMString() + "的规定");
                Component itemResult = IssueModelUtils.GetComponent(
                    checkResult ? ComponentResult.Qualified : ComponentResult.UnQualified,
                    fireLspeak,
                    message,
                    new List<GraphicElement>() { base12Door }, ano
                );

                // Every measured speaker is reported, qualified or not, under one shared case key
                // and legend.
                issueDic.AddComponent(new IssueCaseInfo("2", content, LegendId.SeparateAreaOfHigher), itemResult);
            }

            return new IssueModel(issueDic);
        }
    }
}
