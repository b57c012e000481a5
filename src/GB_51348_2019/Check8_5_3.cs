/*
 * Checks that each horizontal cable tray sits high enough above the floor. Each tray whose name
 * contains "电缆桥架" is located in the first room that contains it. CheckUtils then measures its
 * distance down to the nearest horizontal construction. Every measured tray produces a component,
 * ADOPT or DEFECT against the 2.2 limit, with an annotated segment from the tray to the ground.
 * Returns null when there are no cable trays.
 */
using FENBEVO.IDBModel;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using Newtonsoft.Json;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{
    /// <summary>
    /// 附录 B 8.5.3    爆炸火灾危险场所电缆敷设：  
    /// 《电气安装设计规范》GB 50054-2011 第8.2.2条：电缆桥架水平敷设时，距地面高度2.2m。
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-8.5.3")]
    public class Check8_5_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var cableTrayList = _data.Get<CableTray>();
            if (!cableTrayList.Any())
            {
                return null;
            }
            var rooms = _data.GetRooms();
            var horizontalObjs = CheckUtils.GetAllHorizontalObjs();

            // The limit is compared with the helper's returned distance, while the ground
            // segment's length is shown through Mm2MRoundString, that is, converted from
            // millimetres.
            double hLimit = 2.2;
            IssueDic lstIssues = new IssueDic();
            Description insertionParagraph = new Description("电缆桥架水平敷设时，底边距地高度不宜低于" + UnitUtils.ToMString(hLimit));
            foreach (var ct in cableTrayList)
            {
                Segment3d ctSeg = JsonConverter.ToSegment3d(ct.StrLocation);
                if (ctSeg == null || !ctSeg.IsHorizontal() || !ct.Name.ToString().Contains("电缆桥架"))
                {
                    continue;
                }
                // 要求判定     判定该电缆桥架所在的房间（与）此电缆桥架的中心线长度  距离地面的长度。
                var findRoom = rooms.Find(o =>
                {
                    return SpaceUtils.IsInSpace(ct, o);
                });
                if (findRoom == null)
                {
                    continue;
                }
                Segment3d nearestGround;
                GraphicElement curConstruction;
                // The tolerance of 0.0001 lets a distance of 2.19995 pass, while 2.1 fails.
                bool isOk = CheckUtils.GetDistanceofElementToGround(ct, findRoom, horizontalObjs, out nearestGround,out curConstruction).IsNotLess(hLimit, 0.0001);
                string ctGround = UnitUtils.Mm2MRoundString(nearestGround.GetLength());
                IssueSegment issueSegment = IssueModelUtils.GetIssueSegment(nearestGround, ct.Name + "的底边距地面高度 = " + ctGround);
                IssueAnnotation issueAnnotation = new IssueAnnotation();
                issueAnnotation.AddIssueSegment(issueSegment);
                Description currParagraph = new Description("当电缆桥架水平敷设时，其底边距地面高度为"
                    + ctGround + "，");
                currParagraph.Append(isOk ? "满足" : "小于", "");
                currParagraph.Append("规范规定的" + UnitUtils.ToMString(hLimit), "");

                // Compliant trays are recorded too, as ADOPT, so the result lists every tray that
                // was measured; the element taken as the ground is attached for context.
                var component = IssueModelUtils.GetComponent(isOk ? ComponentResult.ADOPT :  ComponentResult.DEFECT, ct, currParagraph
                    , new List<GraphicElement>() { curConstruction}, issueAnnotation);
                lstIssues.AddComponent(new IssueCaseInfo("2", insertionParagraph, LegendId.TwoDLegend), component);
            }
            return new IssueModel(lstIssues);
        }
    }
}
