/*
 * Flags residential stairs whose stairwell gap is wider than 110 and whose railings are not all
 * named as anti-climb. Railings and steps are first grouped by their host id. Each host that has
 * at least two steps and is a known stair then goes through the clearance check, and on failure
 * its railings go through the anti-climb check. A stair that fails both checks becomes one
 * component under a shared issue case. The gap width found by the clearance check is carried into
 * the component's description.
 */
using Newtonsoft.Json;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndexAttribute(Number = "GB 50096-2011-6.3.5")]
    public class Check6_3_5 : ClauseInspector
    {
        // 开敞楼梯栏杆  -- 净宽小于0.11m的楼梯井可以不采取防止儿童攀滑的措施
        // 此危险空间净空如果大于0.11米且数量>=2个时，这两个踏步板须设置防止儿童攀登的栏杆设施
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Only residential buildings are checked; any other building yields null rather than
            // an empty issue model.
            BuildingInfo info = _data.GetDefaultBuildingInfo();
            if (!info.IsResidence())
                return null;

            IssueDic idic = new IssueDic();
            // Railings without a host cannot be tied to a stair, so they are dropped before
            // grouping; AddToDict collects the railings under their host id.
            IEnumerable<Railing> allRailings = _data.Get<Railing>().Where(r => r.HostId != null);
            var chidrenDict = new Dictionary<long, List<Railing>>();
            foreach (var r in allRailings)
            {
                long hostId = r.HostId.Value;
                chidrenDict.AddToDict(hostId, r);
            }

            IEnumerable<Step> steps = _data.Get<Step>().Where(s => s.HostId != null);
            var stepDict = new Dictionary<long, List<Step>>();
            foreach (var s in steps)
            {
                long hostId = s.HostId.Value;
                stepDict.AddToDict(hostId, s);
            }

            var stairDict = _data.GetDict<Stair>();
            // Hosts with a single step are dropped because the clearance check measures between
            // neighbouring steps and needs at least one pair.
            var hostStepDict = stepDict.Where(x => x.Value.Count > 1).ToDictionary(x => x.Key, x => x.Value);

            Description desc = new Description("净宽大于0.11m的楼梯井未采取防止儿童攀滑的措施");
            foreach (long hostId in hostStepDict.Keys)
            {
                // A step host that is not a stair, such as another kind of element, is skipped.
                if (!stairDict.ContainsKey(hostId))
                    continue;
                Stair hostStair = stairDict[hostId];
                List<Step> stepList = hostStepDict[hostId];
                if (!CheckStairSpaceClearance(stepList, hostStair, 110, out double width))
                {
                    // A stair with no hosted railings is skipped, so it is never reported even
                    // when its gap is too wide.
                    if (!chidrenDict.ContainsKey(hostId))
                        continue;
                    List<Railing> railings = chidrenDict[hostId];
                    if (!CheckAntiClimb(railings))
                    {
                        Description partDesc = new Description("楼梯井净宽为" + UnitUtils.Mm2MRoundString(width) + "，大于0.11m，" +
                            "且未设置儿童攀滑设施");
                        Component comp = IssueModelUtils.GetComponent(hostStair, partDesc,
                            railings.Select<Railing, GraphicElement>(x => x).ToList(),
                            null);
                        // Every failing stair goes under the same case "0" with the general
                        // description; the per-stair description holds the measured width.
                        idic.AddComponent(new IssueCaseInfo("0", desc), comp);
                    }

                }
            }

            return new IssueModel(idic);
        }

        /// <summary>
        /// Returns false at the first pair of consecutive steps whose gap exceeds widthLimit, with
        /// width set to that gap; otherwise returns true with width left at 0.
        /// </summary>
        private bool CheckStairSpaceClearance(List<Step> stepList, Stair hostStair, double widthLimit, out double width)
        {
            width = 0;
            if (stepList.Count <= 1)
                return true;

            // 台阶
            for (int i = 0; i < stepList.Count - 1; i++)
            {
                var currStep = stepList[i];
                var nextStep = stepList[i + 1];

                var innerRect1 = IDBGeometryUtils.GetInclinedRectangle3d(currStep.GetVertices());
                var innerRect2 = IDBGeometryUtils.GetInclinedRectangle3d(nextStep.GetVertices());

                Segment3d left1 = innerRect1.Left;
                Segment3d left2 = innerRect2.Left;
                Segment3d right1 = innerRect1.Right;
                Segment3d right2 = innerRect2.Right;
                // The left and right carriage widths are subtracted from the measured distance, so
                // only the open gap is compared.
                double carriageLength = hostStair.LeftCarriage + hostStair.RightCarriage;
                var distanceList = new List<double>
                {
                    LineUtils.ParallelDistance2d(left1, left2),
                    LineUtils.ParallelDistance2d(left1, right2),
                    LineUtils.ParallelDistance2d(right1, left2),
                    LineUtils.ParallelDistance2d(right1, right2),
                };
                // The smallest of the four edge-to-edge distances is used; for example, a minimum
                // of 400 with carriages of 100 and 100 gives 400 - 200 = 200, which is above 110,
                // so width is 200 and the check fails.
                if (distanceList.Min() - carriageLength > widthLimit)
                {
                    width = distanceList.Min() - carriageLength;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查该开敞楼梯是否设置防攀登设施
        /// </summary>
        /// <returns></returns>
        private bool CheckAntiClimb(List<Railing> railings)
        {
            // Every railing must have "防攀登" in its name for the stair to pass; one railing without
            // it fails the stair, and an empty list passes.
            foreach (var railing in railings)
                if (!railing.Name.Contains("防攀登"))
                    return false;
            return true;
        }
    }
}
