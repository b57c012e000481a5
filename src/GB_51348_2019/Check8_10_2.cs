/*
 * Checks that horizontally laid flexible busbar trunkings sit at least 2.2 m above the floor of
 * the room that contains them. Cable trays are filtered by type. A tray is then skipped unless its
 * location parses to a horizontal segment and its name contains the busbar keyword. Each remaining
 * tray is matched to the first room it lies in. A shared helper measures its height against the
 * horizontal objects, which are gathered once before the loop. Each measured tray yields a pass or
 * fail component annotated with the measured distance line.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{
    /// <summary>
    /// GB 51348-2019-8.10.2 母线槽水平敷设时，安装高度不宜低于设备的标准高度。
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-8.10.2")]
    public class Check8_10_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var flexibleBusbarTrunkings = _data.Get<CableTray>().FindAll(o => o.CableTrayType == FENBEVO.IDBModel.DataDefinition.CableTrayType.FlexibleBarTrunking);
            if (!flexibleBusbarTrunkings.Any())
            {
                return null;
            }
            var rooms = _data.GetRooms();
            var horizontalObjs = CheckUtils.GetAllHorizontalObjs();
            // This is in metres, as the distance to the ground is.
            double limitMinHeight = 2.2;
            IssueDic issueDic = new IssueDic();
            Description rule = new Description($"母线槽水平敷设时，底边距地高度不宜低于{UnitUtils.ToMString(limitMinHeight)}");
            foreach (var ct in flexibleBusbarTrunkings)
            {
                Segment3d segment = JsonConverter.ToSegment3d(ct.StrLocation);
                if (segment == null || !LineUtils.IsHorizontal(segment) || !ct.Name.ToString().Contains("母线"))
                {
                    continue;
                }
                // 检查1 找出电缆桥架所在的房间
                Space room = rooms.Find(o => ct.IsInSpace(o, true));
                // A trunking that lies in no room produces no component at all, neither pass nor
                // fail.
                if (room == null)
                {
                    continue;
                }
                // The helper's out segment becomes the drawn annotation and its out element is
                // attached to the component, for passing and failing trays alike.
                double dist = CheckUtils.GetDistanceofElementToGround(ct, room, horizontalObjs, out Segment3d distLine, out GraphicElement targetElement);
                // 检查：母线槽底边距地高度 >= 限定高度
                bool res = (dist.IsNotLess(limitMinHeight));
                // The displayed value comes from the segment's length converted from millimetres
                // to metres, not from dist.
                string distS = UnitUtils.Mm2MRoundString(distLine.GetLength());
                IssueSegment issueSeg = IssueModelUtils.GetIssueSegment(distLine, $"{ct.Name}的底边距地面高度 = {distS}");
                IssueAnnotation issueAnnotation = new IssueAnnotation();
                issueAnnotation.AddIssueSegment(issueSeg);
                Description descriptor = new Description($"当母线槽水平敷设时，其底边距地面高度为{distS}，");
                descriptor.Append(res ? "满足" : "小于", "");
                descriptor.Append($"规范规定的{UnitUtils.ToMString(limitMinHeight)}", "");
                var component = IssueModelUtils.GetComponent(res ? ComponentResult.Satisfy : ComponentResult.NotSatisfy,
                                                             ct, descriptor, new List<GraphicElement> { targetElement }, issueAnnotation);
                issueDic.AddComponent(new IssueCaseInfo("2", rule, LegendId.CableFloatingHeight, ViewType.Comprehensive), component);
            }
            return new IssueModel(issueDic);
        }
    }
}
