/*
 * Checks that a vehicle garage has enough entrances and entrance lanes for its total parking
 * equivalent. Entrances are counted, and lanes are summed from each entrance's width. Both totals
 * are compared against minimums looked up from the equivalent, and the lane minimum also uses the
 * default building info. Each shortfall adds its own issue tied to the building, so the result
 * holds zero, one or two issues. The method returns null when there is no parking.
 */
using Newtonsoft.Json.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.2.6")]
    public class Check4_2_6 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();

            var bi = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var parkingLst = _data.Get<Parking>();
            if (!parkingLst.Any())
                return null;

            double sumEquivalent = ParkingUtils.CalculateParkingEquivalent(parkingLst);
            var pelst = _data.Get<ParkingEntrance>();
            int curLaneCount = 0;
            int curEtranceCount = pelst.Count;
            for (int i = 0; i < pelst.Count; i++)
            {
                // Lanes are derived from entrance width, so one wide entrance can add more than
                // one lane.
                curLaneCount += ParkingUtils.GetNumLanesByEntranceWidth(pelst[i].Width);
            }
            var limitEntranceCount = ParkingUtils.GetMinNumParkingEntrances(sumEquivalent);
            var limitLaneCount = ParkingUtils.GetMinNumLanes(bi, sumEquivalent);

            // The comparison is strict: meeting the minimum exactly passes.
            if (curEtranceCount < limitEntranceCount)
            {
                Description desIssue = new Description("机动车库出入口数量不符合表4.2.6的要求");
                Description desDangerObj = new Description(string.Format("停车当量为{0}的机动车库，出入口数量为{1}，不符合表4.2.6要求的数量：{2}", sumEquivalent, curEtranceCount, limitEntranceCount));

                var componentCrossWall = IssueModelUtils.GetComponent(bi, desDangerObj, null, null);
                var item = new IssueCaseInfo("0", desIssue, LegendId.机动车库出入口, ViewType.Plan);
                issueDic.AddComponent(item, componentCrossWall);
            }
            if (curLaneCount < limitLaneCount)
            {
                Description desIssue = new Description("机动车库出入口车道数量不符合表4.2.6的要求");
                Description desDangerObj = new Description(string.Format("停车当量为{0}的机动车库，车道数量为{1}，不符合表4.2.6要求的数量：{2}", sumEquivalent, curLaneCount, limitLaneCount));

                var componentCrossWall = IssueModelUtils.GetComponent(bi, desDangerObj, null, null);
                var item = new IssueCaseInfo("0", desIssue, LegendId.机动车库出入口, ViewType.Plan);
                issueDic.AddComponent(item, componentCrossWall);
            }
            return new IssueModel(issueDic);
        }
    }
}
