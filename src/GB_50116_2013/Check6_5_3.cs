/*
 * Checks the height of the bottom edge above the floor for fire alarms judged to be wall-hung,
 * against a 2.2 m limit. Each alarm is tied to its room by RoomId and kept only if
 * CheckUtils.CheckObjHanging accepts it against the vertical objects. It is then measured by
 * GetDistanceofElementToGround, which also returns the measured segment and the element it
 * reached. The segment feeds the annotation and the element becomes the component's related
 * element. Alarms that have no room or are not hanging are skipped rather than reported.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 火灾警报器宜采用壁挂方式安装，当采用吸顶式安装时，警报器底边距顶棚的距离宜大于0.2m；当采用壁挂方式安装时，警报器的底边距地面的高度应大于2.2m。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.5.3")]
    public class Check6_5_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            List<FireAlarm> faList = _data.Get<FireAlarm>();
            // No alarms at all returns null; past this point an IssueModel is returned even if
            // every alarm is later skipped.
            if (!faList.Any())
            {
                return null;
            }
            List<Space> roomList = _data.GetRooms();
            // Both object lists are fetched once before the loop and reused for every alarm.
            List<GraphicElement> horizontalFurnitures = CheckUtils.GetAllHorizontalObjs();
            List<GraphicElement> verticalFurnitures = CheckUtils.GetAllVerticalObjs();

            double freeSpace = 2.2; // 按壁挂方式，底边距地面应大于2.2m；
            IssueDic issueDic = new IssueDic();
            Description content = new Description("当采用壁挂方式安装时，火灾警报器的底边距地面高度应大于" + freeSpace.ToMString());
            foreach (var fireAlarm in faList)
            {
                Space room = roomList.Find(o => o.Id == fireAlarm.RoomId);
                if (room == null)
                {
                    continue;
                }

                /// 只检查“壁挂”方式安装的情况
                if (!CheckUtils.CheckObjHanging(fireAlarm, verticalFurnitures))
                {
                    continue;
                }

                // The comparison is strictly greater, so a bottom edge at exactly 2.2 m fails. The
                // returned height is in metres, as is the limit; the measured segment, in
                // millimetres, is formatted with Mm2M for the message.
                bool checkResult = CheckUtils.GetDistanceofElementToGround(
                    fireAlarm, room, horizontalFurnitures,
                    out Segment3d disGeom, out GraphicElement base12Door, false).IsGreater(freeSpace);

                string hValStr = UnitUtils.Mm2MRoundString(disGeom.GetLength());
                IssueSegment segment = IssueModelUtils.GetIssueSegment(disGeom, "火灾警报器的底边距地面高度 = " + hValStr);
                IssueAnnotation ano = new IssueAnnotation();
                ano.AddIssueSegment(segment);
                Description message = new Description("当采用壁挂方式安装时，火灾警报器的底边距地面高度为" + hValStr + "，");
                // A failing result reads as "小于" even when the height equals the limit exactly.
                message.Append(checkResult ? "满足" : "小于");
                message.Append("规范的大于" + freeSpace.ToMString() + "的规定");
                Component itemResult = IssueModelUtils.GetComponent(
                    checkResult ? ComponentResult.Qualified : ComponentResult.UnQualified,
                    fireAlarm,
                    message,
                    new List<GraphicElement>() { base12Door }, ano
                );

                // Qualified and unqualified components share the same case key and legend, so all
                // results land under one clause entry.
                issueDic.AddComponent(new IssueCaseInfo("2", content, LegendId.SeparateAreaOfHigher), itemResult);
            }

            return new IssueModel(issueDic);
        }
    }
}
