/*
 * Checks whether a building that needs fire elevators lacks them, and builds one issue description
 * and one related description from the default building info. When there is no elevator space, it
 * tests three cases in order and takes the first match: a residence taller than 33 m, a
 * first-class high-rise, and a second-class high-rise taller than 32 m. It then tests the
 * underground part separately. Both descriptions go into a single component under case key "0",
 * which is added on every call even when no case matched.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-7.3.1")]
    public class Check7_3_1 : ClauseInspector
    {
        /// <summary>
        /// GB 50016-2014-7.3.1 符合下列条件之一的公共建筑内，应设置消防电梯
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_rule"></param>
        /// <returns></returns>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            // An empty list of elevator spaces is what the height and rating tests treat as having
            // no fire elevator.
            var spaces = _data.GetSpaces(SpaceCategory.Elevator);
            spaces.Select(x => (GraphicElement)x).ToList();
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var issueDes = new Description();
            var realtedesDes = new Description();
            var buildingHeight = BuildingInfoUtils.GetBuildingHeight(building);
            if (!spaces.Any())
            {
                if (buildingHeight > 33 && BuildingInfoUtils.IsResidence(building))
                {
                    issueDes.Append("建筑高度大于33m的住宅建筑未设置消防电梯", "");
                    realtedesDes.Append("建筑高度为" + buildingHeight.ToMString() + "的住宅建筑未设置消防电梯", "");
                   
                }
                else if (building.CivilRating == CivilBuildingCategory.FirstClassHighRise)
                {
                    issueDes.Append("一类高层公共建筑未设置消防电梯", "");
                    realtedesDes.Append("一类高层公共建筑未设置消防电梯", "");
                }
                else if (building.CivilRating == CivilBuildingCategory.SecondClassHighRise && buildingHeight>32)
                {
                    issueDes.Append("建筑高度大于32m 的二类高层公共建筑未设置消防电梯", "");
                    realtedesDes.Append("建筑高度为" + buildingHeight.ToMString() + "的二类高层公共建筑未设置消防电梯", "");
                }

            }

            // The underground area and the elevators on underground storeys feed the basement
            // test, which runs whether or not the above-ground branch matched.
            var undergroudArea = CheckUtils.CalculateArchitectureArea(ArchiAreaOption.Underground);
            var undergroundStoreys = spaces.FindAll(x => StoreyUtils.IsUndergroundStorey(x));
            // The underground height is compared as a negative level, so a value below -10 means
            // the building is buried deeper than 10 m.
            if (BuildingInfoUtils.IsUndergroundBuilding(building)&&BuildingInfoUtils.GetUndergroundHeight(building) < -10 && undergroudArea > 3000 && !undergroundStoreys.Any())
            {
                issueDes.Append("埋深大于10m 且总建筑面积大于3000m2 的其他地下或半地下建筑（室）未设置消防电梯", "");
                // The height is negated for display, so a level of -12 prints as a 12 m depth, and
                // the area is rounded to two decimals.
                realtedesDes.Append(string.Format("埋深为{0}且总建筑面积为{1}m2的其他地下或半地下建筑（室）未设置消防电梯", (-BuildingInfoUtils.GetUndergroundHeight(building)).ToMString(),
                    undergroudArea.RoundAwayFromZero(2)), "");
            }
            else if (BuildingInfoUtils.IsUndergroundBuilding(building)&&spaces.Any() && !undergroundStoreys.Any())
            {
                issueDes.Append("设置消防电梯的建筑的地下或半地下室未设置消防电梯", "");
                realtedesDes.Append("设置消防电梯的建筑的地下或半地下室未设置消防电梯", "");
            }

            var component = IssueModelUtils.GetComponent(building, realtedesDes);
            issueDic.AddComponent(new IssueCaseInfo("0", issueDes),component);
            return new IssueModel(issueDic);
        }
    }
}
