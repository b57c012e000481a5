/*
 * Checks small garages whose total parking equivalent is below 25. It reports an issue when there
 * is no entrance, and another when the lanes derived from all entrance widths add up to fewer than
 * one. The method returns null when there is no parking or the equivalent is 25 or more.
 */
using Newtonsoft.Json.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.2.7")]
    public class Check4_2_7 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();

            var bi = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var parkingLst = _data.Get<Parking>();
            if (!parkingLst.Any())
                return null;

            double sumEquivalent = ParkingUtils.CalculateParkingEquivalent(parkingLst);
            // An equivalent of 24.5 is checked here, while 25 exits with null.
            if (sumEquivalent >= 25)
                return null;

            var pelst = _data.Get<ParkingEntrance>();

            if (pelst.Count == 0)
            {
                Description desIssue = new Description("停车当量小于25辆的小型车库没有设置出入口");
                Description desDangerObj = new Description(string.Format("停车当量为{0}的机动车库，没有设置出入口", sumEquivalent));

                var componentCrossWall = IssueModelUtils.GetComponent(bi, desDangerObj, null, null);
                var item = new IssueCaseInfo("0", desIssue, LegendId.机动车库出入口, ViewType.Plan);
                issueDic.AddComponent(item, componentCrossWall);
            }
            // With no entrances the sum is 0, so an empty entrance list raises both issues.
            if (pelst.Sum(x => ParkingUtils.GetNumLanesByEntranceWidth(x.Width)) < 1)
            {
                Description desIssue = new Description("停车当量小于25辆的小型车库，出入口车道净宽不满足单车道的宽度要求");
                Description desDangerObj = new Description(string.Format("停车当量为{0}的机动车库，出入口车道净宽不满足单车道的宽度要求", sumEquivalent));

                var componentCrossWall = IssueModelUtils.GetComponent(bi, desDangerObj, null, null);
                var item = new IssueCaseInfo("0", desIssue, LegendId.机动车库出入口, ViewType.Plan);
                issueDic.AddComponent(item, componentCrossWall);
            }

            return new IssueModel(issueDic);
        }
    }
}
