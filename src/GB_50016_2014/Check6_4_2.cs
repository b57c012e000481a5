/*
 * Checks enclosed staircases storey by storey: each must have no openings besides its own
 * entrances and exterior windows, and for high civil or public buildings its doors must also meet
 * the fire-door and opening-direction rule. The building-wide lists and lookups are loaded once,
 * and the per-storey door, window and air-terminal subsets are filtered before each staircase is
 * checked. Staircases also in the smoke-proof list are skipped entirely. Opening problems are
 * added through the shared issue dictionary by reference, and the door rule records one result per
 * staircase, whether it passes or fails.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-6.4.2")]
    public class Check6_4_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();

            var roomList = _data.GetRooms();
            var wallList = _data.Get<Wall>();
            var doorList = _data.Get<Door>();
            var windowList = _data.Get<Window>();
            var roomToDooRs = RoomUtils.GetStaircaseDoorToRooms();
            var airList = _data.Get<AirTerminal>();
            var openingList = _data.Get<Opening>();
            var bInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Computed once for the whole run, this decides whether the door rule below applies to
            // every staircase at all.
            bool reqBuilding = IsRequiredBuilding(bInfo);
            var outsideWinList = CheckUtils.GetOutsideWindow();
            var outsideDoorList = CheckUtils.GetOutsideDoor();
            var spaceToWallDic = CheckUtils.GetSpaceToWallDic();
            var encloseStCaseList = StaircaseUtils.GetEnclosedStaircase();
            var smokeStCaseList = StaircaseUtils.GetSmokeProofStaircase();
            var storeyList = StoreyUtils.GetBuildingStoreys();

            var desc1 = new Description("封闭楼梯间应符合除楼梯间的出入口和外窗外，楼梯间的墙上不应开设其他门、窗、洞口", false);
            var desc2 = new Description("高层建筑、人员密集的公共建筑、人员密集的多层丙类厂房、甲、乙类厂房，其封闭楼梯间的门应采用乙级防火门，并应向疏散方向开启；其他建筑，可采用双向弹簧门", false);

            foreach (var storey in storeyList)
            {
                var EnclosedStCaseFilList = encloseStCaseList.FindAll(o => StoreyUtils.IsOnStorey(o, storey));
                var airFilList = airList.FindAll(o => StoreyUtils.IsOnStorey(o, storey));
                var doorFilList = doorList.FindAll(o => StoreyUtils.IsOnStorey(o, storey));
                var windowFilList = windowList.FindAll(o => StoreyUtils.IsOnStorey(o, storey));

                foreach (var ecs in EnclosedStCaseFilList)
                {
                    // A staircase that is also smoke-proof gets neither the opening check nor the
                    // door check here.
                    if (smokeStCaseList.Contains(ecs)) continue;

                    // Only the doors, air terminals and windows are filtered to this storey; the
                    // opening list is passed unfiltered.
                    CheckUtils.CheckRoomNoInvalidOpenings(ecs, wallList, spaceToWallDic, doorFilList, airFilList,
                        windowFilList, openingList, outsideDoorList, outsideWinList, roomToDooRs, desc1, ref issueDic);

                    if (reqBuilding)
                    {
                        var validDoors = new List<Door>();
                        // Only doors on this storey that connect to the staircase space are
                        // judged.
                        var doors = doorFilList.FindAll(o => o.ConnectToSpace(ecs));
                        foreach (var door in doors)
                        {
                            // Despite its name, this list gathers the failing doors: a door goes
                            // in if it is a swing door, lacks level 乙, or does not open toward
                            // evacuation, and one failed condition is enough.
                            if (DoorUtils.IsSwingDoor(door) || !door.CheckFireProofLevel(FireProofLevel.乙) || !DoorUtils.IsOpeningToEvacuation(door, doorFilList, roomList)) validDoors.Add(door);
                        }

                        // The staircase qualifies only when no door failed; for example, two doors
                        // with one lacking level 乙 make it Unqualified, and that door is attached
                        // as related.
                        bool res = !validDoors.Any();
                        ComponentResult componentResult = res ? ComponentResult.Qualified : ComponentResult.Unqualified;
                        string strRes = res ? "满足" : "不满足";
                        var issueResult = new Description($"高层建筑、人员密集的公共建筑、人员密集的多层丙类厂房、甲、乙类厂房，其封闭楼梯间的门应采用乙级防火门，并应向疏散方向开启；其他建筑，可采用双向弹簧门，{strRes}要求", false);
                        var actualResult = IssueModelUtils.GetComponent(componentResult, ecs, issueResult, validDoors);
                        issueDic.AddComponent(new IssueCaseInfo("0", desc2), actualResult);
                    }
                }
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Returns true for high civil or public buildings; other building types skip the door
        /// rule.
        /// </summary>
        private bool IsRequiredBuilding(BuildingInformation bInfo)
        {
            return BuildingInfoUtils.IsHighCivil(bInfo) || BuildingInfoUtils.IsPublic(bInfo);
        }
    }
}
