/*
 * Reports diesel fire pump units in a water-supply room whose foundations stand closer than 1.2 m.
 * Each pump is matched to the foundation whose upward-facing triangles contain its location point.
 * Clearances are then measured between those foundations' oriented bounding boxes. Both the
 * triangles and the boxes are computed once per foundation before the room loop and looked up by
 * id.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;
using SpaceCategory = FENBEVO.IDBModel.DataDefinition.SpaceCategory;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.5.3")]
    public class Check5_5_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issues = new IssueDic();
            //消防柴油机泵
            var dieselPumps = _data.Get<Pump>().FindAll(x => x.PumpType == PumpType.Diesel);
            if (!dieselPumps.Any()) return null;
            //给排水间
            var spaces = _data.GetSpaces(SpaceCategory.WaterSupply);
            if (!spaces.Any()) return null;
            //基础
            var foundations = _data.Get<PumpFoundation>();
            if (!foundations.Any()) return null;
            var foundationInfo = foundations.ToDictionary(x => x.Id, x => new IDBGeometry(x).GetUpwardTriangles());
            var detailFoundation = foundations.ToDictionary(x => x.Id, x => x.GetOMBB());
            var desc = new Description("柴油机消防水泵机组间的净距小于1.2m");
            foreach (var room in spaces)
            {
                var subDieselPumps = dieselPumps.FindAll(x => x.IsInSpace(room, true));
                //如果存在柴油泵
                if (!subDieselPumps.Any()) continue;
                var subFoundations = foundations.FindAll(x => x.IsInSpace(room, true));
                //如果存在基础
                if (!subFoundations.Any()) continue;
                //房间z坐标
                var roomZ = room.StrLocation.ToPoint3d().Value.Z;
                //层信息
                var storey = room.GetStorey();
                var tmpAllGraphicElements = new List<GraphicElement>();
                tmpAllGraphicElements.AddRange(subDieselPumps);
                tmpAllGraphicElements.AddRange(subFoundations);
                // Each pair is visited once with i < j. The closest later pump's distance is
                // therefore reported on pump i, and the last pump appears only as a partner.
                for (var i = 0; i < subDieselPumps.Count - 1; i++)
                {
                    //泵一
                    var temp1Foundation = subFoundations.FirstOrDefault(x=>foundationInfo[x.Id].Any(t=>t.IsInside(subDieselPumps[i].StrLocation.ToPoint3d().Value)));
                    if (temp1Foundation == null) continue;
                    var box1 = detailFoundation[temp1Foundation.Id];
                    var distance = double.MaxValue;
                    Segment3d currentSeg = null;
                    for (var j = i + 1; j < subDieselPumps.Count; j++)
                    {
                        //泵2
                        var temp2Foundation = subFoundations.FirstOrDefault(x =>foundationInfo[x.Id].Any(t => t.IsInside(subDieselPumps[j].StrLocation.ToPoint3d().Value)));
                        if (temp2Foundation == null) continue;
                        var box2 = detailFoundation[temp2Foundation.Id];
                        //最小线段
                        var resSeg = box1.GetMinSeg(box2);
                        if (resSeg != null&& resSeg.GetLength() < distance)
                        {
                            distance = resSeg.GetLength();
                            currentSeg = resSeg.To3d(roomZ);
                        }
                    }
                    // Converts the nearest distance to metres with 2 decimals. For example, 1190
                    // becomes 1.19, which is flagged. When no partner had a foundation, distance
                    // remains double.MaxValue.
                    var curDistance = UnitUtils.Mm2MRound(distance, 2);
                    if (curDistance < 1.2)
                    {
                        var issue = new IssueAnnotation();
                        issue.AddIssueSegment(IssueModelUtils.GetIssueSegment(currentSeg, $"柴油机消防水泵机组间净距 = {curDistance}m"));
                        var hintContext = new Description($"位于{storey.StoreyName}层的{room.Name}的柴油机消防水泵机组间的净距为{curDistance}m，小于1.2m");
                        var component = IssueModelUtils.GetComponent(subDieselPumps[i], hintContext, tmpAllGraphicElements, issue);
                        issues.AddComponent(new IssueCaseInfo("2", desc), component);
                    }
                }
            }
            return new IssueModel(issues);
        }
    }
}
