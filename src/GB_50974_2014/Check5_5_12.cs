/*
 * Checks fire pump rooms against clause GB 50974-2014-5.5.12 and collects every breach into an
 * issue dictionary that is returned as an IssueModel. The first part depends on the building: a
 * separately built pump building only has its overground fire rating compared with level two,
 * while otherwise each built-in pump room is checked for storey depth and height below outdoor
 * ground. After that, every built-in pump room has its walls, the slabs under it, its doors, its
 * evacuation route and the fire class of doors facing public spaces checked. Fire resistance
 * values are divided by 3600 to turn seconds into hours.
 */
using FENBEVO.IDBAlgorithm;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.5.12")]
    public class Check5_5_12 : ClauseInspector
    {
        /// <summary>
        /// Each finding is added under an IssueCaseInfo with case id "0" and a title describing the
        /// breach.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Fetched before the branch because the same list drives both the depth checks and the
            // per-room checks that follow.
            List<Space> privateFirePumpRooms = _data.GetSpaces(SpaceCategory.BuiltInFirePump);
            if (BuildingInfoUtils.IsSeperateFirePumpBuilding(buildingInfo))
            {
                if (!BuildingInfoUtils.CheckFireResistantLevel(buildingInfo,FireResistantLevel.LevelTwo))
                {
                    string levelStr = buildingInfo.OvergroundFireRating.ToDescription();
                    var title = new Description("单独建造的消防水泵房，其耐火等级低于二级");
                    var fireProofRatingDesc = new Description($"单独建造的消防水泵房耐火等级为{levelStr}，低于二级规范要求");
                    var component = IssueModelUtils.GetComponent(buildingInfo, fireProofRatingDesc);
                    issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                }
            }
            else
            {
                // Ground elevation is scaled by 1000 to match storey elevations in millimetres.
                // The difference is then converted back to metres with two decimals. For example,
                // ground at 0 and a storey at -12000 give 12 m, which is more than 10, so that
                // storey is reported.
                double groundElevation = buildingInfo.GroundElevation * 1000;
                foreach (var room in privateFirePumpRooms)
                {
                    var title = new Description("附设在建筑内的消防水泵房设置在地下三层及以下或室内地面与室外出入口地坪高差大于10m的地下楼层");
                    // Both conditions below append to this one description, so a room that
                    // breaches both gets a single issue listing both.
                    var issueDesc = new Description("附设在建筑内的消防水泵房", true);
                    var upperFloor = room.GetStorey();
                    if (upperFloor != null)
                    {
                        int floorNo = upperFloor.GetStoreyNo();
                        // Only the third basement or lower counts: -2 passes and -3 is reported.
                        if (floorNo <= -3 )
                        {
                            issueDesc.Append(string.Format("设置在{0}层", floorNo), "");
                        }
                        double elevation = UnitUtils.Mm2MRound(groundElevation - upperFloor.Elevation, 2);
                        if (elevation > 10)
                        {
                            issueDesc.Append(string.Format("室内地面与室外地坪高差为{0}m", elevation), "");
                        }
                        // IsValid decides whether anything is reported, and the room is left out
                        // when neither condition appended text.
                        if (issueDesc.IsValid())
                        {
                            var component = IssueModelUtils.GetComponent(room, issueDesc);
                            issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                        }
                    }
                }
            }
            var allRooms = _data.GetRooms();
            var doors = _data.Get<Door>();
            // ToDictionary throws if two walls share an id, and every id in the room-to-wall map
            // must be present or the lookup below throws.
            var allWallsDic = _data.Get<Wall>().ToDictionary(x => x.Id, x => x);
            var roomToWallDic = CheckUtils.GetSpaceToWallDic();
            var slabs = _data.Get<Slab>();
            // Upward triangles and bounding boxes are built once per slab and reused for every
            // pump room, instead of rebuilding the geometry inside the room loop.
            var slabUpFacesDic = slabs.ToDictionary(x => x.Id, x =>
            {
                var slabGeom = new IDBGeometry(x);
                var upFaces = slabGeom.GetUpwardTriangles();
                var bbox = slabGeom.GetBoundingBox();
                return new Tuple<List<Triangle>, BoundingBox3d>(upFaces, bbox);
            });
            var publicSpace = _data.GetSpaces(SpaceCategory.PublicSpace);

            foreach (var room in privateFirePumpRooms)
            {
                var storey = room.GetStorey();
                var storeyRooms = allRooms.FindAll(x => x.IsSameStorey(room));
                var storeyDoors = doors.FindAll(x => x.IsSameStorey(room));
                SpaceGraph spaceGraph = new SpaceGraph(room);
                // Only doors on the room's storey that the room's space graph reaches count as the
                // room's doors for the checks below.
                var connectToDoors = storeyDoors.FindAll(x => spaceGraph.ConnectToSpaceGraph(x));
                // 隔墙检查
                if (roomToWallDic.ContainsKey(room.Id))
                {
                    var walls = roomToWallDic[room.Id];
                    // A wall id listed more than once is reported only once. Only failing walls
                    // are recorded here, so a passing duplicate is simply evaluated again.
                    var checkedWalls = new List<long>();
                    foreach (var id in walls)
                    {
                        if (checkedWalls.Contains(id))
                        {
                            continue;
                        }
                        var wall = allWallsDic[id];
                        if (wall.FireResistanceRating == null)
                        {
                            continue;
                        }
                        // Null ratings were skipped above, so HasValue is always true here. For
                        // example, 5400 s gives 1.5 h, which is below 2.0 and is reported.
                        double? actualRating = wall.FireResistanceRating / 3600.0;
                        if (actualRating < 2.0d && actualRating.HasValue)
                        {
                            checkedWalls.Add(id);
                            var title = new Description($"消防水泵房隔墙耐火极限低于2.0h");
                            var issueDesc = new Description($"{room.Name}墙耐火极限为{actualRating}h，低于2.0h");
                            var component = IssueModelUtils.GetComponent(wall, issueDesc, new List<GraphicElement>() { room });
                            issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                        }
                    }
                }
                // 楼板检查
                foreach (var slab in slabs)
                {
                    if (slab.FireResistanceRating == null)
                    {
                        continue;
                    }
                    var tuple = slabUpFacesDic[slab.Id];
                    var bbox = tuple.Item2;
                    // A slab is skipped when the room has no storey, or when its bounding box lies
                    // wholly below the storey base or wholly above the storey top. The 1e-6
                    // tolerance keeps slabs that just touch either bound.
                    if (storey == null || bbox.Max.Z - storey.Elevation < -1e-6 || bbox.Min.Z - (storey.Elevation + storey.Height) > 1e-6)
                    {
                        continue;
                    }
                    // 楼板在当前房间下方
                    if (!tuple.Item1.Any(x => x.IsInside(room.StrLocation.ToPoint3d().Value)))
                    {
                        continue;
                    }
                    // For example, 3600 s gives 1.0 h, which is below the 1.5 h floor limit.
                    var actualRating = slab.FireResistanceRating / 3600.0;
                    if (actualRating < 1.5d)
                    {
                        var title = new Description($"消防水泵房楼板耐火极限低于1.5h");
                        var issueDesc = new Description($"{room.Name}楼板耐火极限为{actualRating}h，低于1.5h");
                        var component = IssueModelUtils.GetComponent(slab, issueDesc, new List<GraphicElement>() { room });
                        issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                    }
                }

                // A room with no connected door is reported, and the rest of its checks are
                // skipped because they all need at least one door.
                if (!connectToDoors.Any())
                {
                    var title = new Description("消防水泵房未设置疏散门");
                    var issueDesc = new Description($"{room.Name}未设置疏散门");
                    var component = IssueModelUtils.GetComponent(room, issueDesc);
                    issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                    continue;
                }

                List<Door> doors2Outside;
                // When no connected door leads outside or to a safe exit, one issue is raised and
                // attached to the first connected door.
                bool nearbyOutside = CheckUtils.FindEvacuationDoors(connectToDoors, storeyDoors, storeyRooms, out doors2Outside);
                if (!nearbyOutside)
                {
                    var title = new Description("疏散门未直通室外或安全出口");
                    var issueDesc = new Description("疏散门未直通室外或安全出口");
                    var component = IssueModelUtils.GetComponent(connectToDoors.First(), issueDesc, new List<GraphicElement>() {room});
                    issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                }

                // 疏散门直接开向走道
                foreach (var door in connectToDoors)
                {
                    // A door that connects to any public space is treated as opening onto the
                    // corridor.
                    if (publicSpace.Any(x => door.ConnectToSpace(x)))
                    {
                        // 开向走道的疏散门需要检查防火等级
                        if (!door.CheckFireProofLevel(FireProofLevel.FirstLevel))
                        {
                            var title = new Description("消防水泵房开向走道的疏散门未采用甲级防火门");
                            var issueDesc = new Description($"{room.Name}开向走道的疏散门未采用甲级防火门");
                            var component = IssueModelUtils.GetComponent(door, issueDesc, new List<GraphicElement>() { room });
                            issueDic.AddComponent(new IssueCaseInfo("0", title), component);
                        }
                    }
                }

            }
            // If nothing failed, the dictionary is empty and the model still returns.
            return new IssueModel(issueDic);
        }
    }
}
