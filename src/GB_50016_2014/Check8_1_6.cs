/*
 * Checks fire pump rooms. For a separately built pump building, one issue on the building info is
 * raised when its fire-resistance rating fails the level-2 check. Otherwise each water-pump-room
 * space on a storey is flagged when that storey is numbered -3 or lower, or when its height
 * difference to outside ground exceeds 10. In either case the evacuation-door helper then checks
 * the doors of all pump-room spaces. Every issue uses clause "1".
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.1.6")]
    public class Check8_1_6 : ClauseInspector
    {

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var spaces = _data.GetSpaces(SpaceCategory.WaterPumpRoom);

            if (BuildingInfoUtils.IsSeperateFirePumpBuilding(info))
            {
                // Only a failing rating adds a component; a passing separate building adds nothing
                // here.
                if (!BuildingInfoUtils.CheckFireResistantLevel(info, FireResistantLevel.Level2))
                {
                    var rankStr = info.OvergroundFireRating.ToDescription();
                    var clauseDes = new Description("单独建造的消防水泵房，其耐火等级低于二级", false);
                    var des = new Description("单独建造的消防水泵房耐火等级为" + rankStr + "，低于二级规范要求", false);
                    var issueCase = new IssueCaseInfo("1", clauseDes);
                    var component = IssueModelUtils.GetComponent(info, des);
                    issueDic.AddComponent(issueCase, component);
                }
            }
            else
            {
                // The ground elevation is multiplied by 1000 so it can be subtracted from
                // storey.Elevation. Mm2MRound then converts the difference, rounded to two
                // decimals, before it is compared with 10.
                var groundElevation = info.GroundElevation * 1000;
                foreach (var space in spaces)
                {
                    var clauseDescription = new Description("附设在建筑内的消防水泵房设置在地下三层及以下或室内地面与室外出入口地坪高差大于10m的地下楼层", false);

                    // The two conditions below append independently, so a room can carry both
                    // phrases. A component is added only if IsValid reports true afterwards.
                    var description = new Description("附设在建筑内的消防水泵房", true);
                    var storey = StoreyUtils.GetStorey(space);
                    // Spaces with no resolvable storey are skipped without any component.
                    if (storey != null)
                    {
                        var storeyNo = StoreyUtils.GetStoreyNo(storey);
                        // Example: storey -3 is flagged, storey -2 is flagged only through the
                        // height test.
                        if (storeyNo <= -3)
                        {
                            description.Append($"设置在{storeyNo}层", "");
                        }

                        var floor = UnitUtils.Mm2MRound(groundElevation - storey.Elevation, 2);
                        if (floor > 10)
                        {
                            description.Append($"室内地面与室外地坪高差为{floor}m", "");
                        }
                        if (description.IsValid())
                        {
                            var issueCase = new IssueCaseInfo("1", clauseDescription);
                            var component = IssueModelUtils.GetComponent(space, description);
                            issueDic.AddComponent(issueCase, component);
                        }
                    }
                }
            }
            var desStr = "消防水泵房的疏散门应直通室外或安全出口";
            // This runs after both branches, for every pump-room space, and adds to issueDic by
            // ref.
            CheckUtils.IsEvacuationDoorToOutsideOrSafetyDoor(spaces, desStr, ref issueDic);
            return new IssueModel(issueDic, null);
        }
    }
}
