/*
 * For a residential building higher than 54, judges each SUITE space and reports one component per
 * suite. A suite satisfies when at least one of its rooms meets three tests: it has an outer wall
 * hosting an openable outer window, every wall of the room rates at least 1 after dividing
 * FireResistanceRating by 3600, and every door of the room passes the fire-proof level check
 * against second. Rooms of category dwelling_entry are never considered.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.5.32")]
    public class Check5_5_32 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            double buildingHeight = BuildingInfoUtils.GetBuildingHeight(buildingInfo);
            // Buildings that are not residential, or are not higher than 54, return null, so no
            // report is made for them.
            if (!BuildingInfoUtils.IsResidence(buildingInfo) || buildingHeight.IsNotGreater(54))
            {
                return null;
            }
            var suiteTypes = _data.GetSpaces(SpaceCategory.SUITE);//套型
            var rooms = _data.GetRooms().FindAll(o=>!o.Is(SpaceCategory.dwelling_entry));
            var walls = _data.Get<Wall>();
            var doors = _data.Get<Door>();
            var spaceTowallDic = CheckUtils.GetSpaceToWallDic();
            //外墙
            var allOtWalls = WallUtils.GetOuterWalls(_data.Get<Storey>(), walls, rooms);
            // Windows whose name contains 不可开启 are dropped, so they never qualify a room.
            var outerWindows = CheckUtils.GetOutsideWindow().FindAll(w => !w.Name.Contains("不可开启"));
            Description desc = new Description("建筑高度大于54m的住宅建筑，每户应有一间房间应靠外墙设置，并应设置可开启外窗，内、外墙体的耐火极限不应低于1.00h，该房间的门宜采用乙级防火门", false);
            foreach (var suiteType in suiteTypes)
            {
                // Each suite starts as not satisfied, and the room loop stops at the first room
                // that meets every test.
                ComponentResult result = ComponentResult.NotSatisfy;

                foreach (var targetRoom in rooms.FindAll(o => SpaceUtils.IsInSpace(o, suiteType)))
                {
                    //房间相关的构件
                    var roomWallIds = spaceTowallDic[targetRoom.Id];
                    var tgRoomOtWalls = allOtWalls.FindAll(o => roomWallIds.Contains(o.Id));
                    if (tgRoomOtWalls.Any() && outerWindows.FindAll(o => WallUtils.HostWall(o, tgRoomOtWalls)!=null).Any())
                    {
                        double fireResistance = 1;
                        bool doorWallCheckStatus = true;
                        foreach (var wall in walls.FindAll(o => roomWallIds.Contains(o.Id)))
                        {
                            // A rating of 3600 gives 1 and passes, while 3000 falls below 1 and
                            // fails the room.
                            if (wall.FireResistanceRating / 3600 >= fireResistance)
                            {
                                continue;
                            }
                            else
                            {
                                doorWallCheckStatus = false;
                                break;
                            }
                        }

                        if (doorWallCheckStatus)
                        {
                            var tgRoomDoors = doors.FindAll(x => x.ConnectToSpace(targetRoom));
                            // A room with no connected door cannot satisfy the suite.
                            if (tgRoomDoors.Any())
                            {
                                var fireProtectionLevel = FireProofLevel.second;
                                bool doorDetectStatus = true;
                                foreach (var tgRoomDoor in tgRoomDoors)
                                {
                                    if (!FireProtectionUtils.CheckFireProofLevel(tgRoomDoor, fireProtectionLevel))
                                    {
                                        doorDetectStatus = false;
                                        break;
                                    }
                                }

                                if (doorDetectStatus)
                                {
                                    result = ComponentResult.Satisfy;
                                    break;
                                }
                            }
                        }
                    }
                }

                var resultDesc = result == ComponentResult.Satisfy ? "满足" : "不满足";
                var storey = StoreyUtils.GetStorey(suiteType);
                // Every suite component goes under the same case info, and its text names the
                // suite's storey and result.
                var desc2 = new Description($"建筑高度大于54m的住宅建筑，位于{storey.StoreyName}层的{suiteType.Name}{resultDesc}每户应有一间房间应靠外墙设置，并应设置可开启外窗，内、外墙体的耐火极限不应低于1.00h，该房间的门宜采用乙级防火门", false);
                var comp = IssueModelUtils.GetComponent(result, suiteType, desc2);
                issueDic.AddComponent(new IssueCaseInfo("0", desc), comp);

            }
            return new IssueModel(issueDic);
        }
    }
}
