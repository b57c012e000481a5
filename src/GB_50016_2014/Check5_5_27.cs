/*
 * Judges each staircase of a residential building against the stair-enclosure and suite-door rules
 * for its height band, adding either an issue or a support entry per item. The height from
 * BuildingInfoUtils.GetBuildingHeight picks one of three branches: up to 21, above 21 up to 33, or
 * above 33. The first two branches judge each staircase by its enclosure type and by the
 * fire-proof level of suite entrance doors reached through a SpaceGraph. The third requires
 * smoke-proof staircases and judges the suite doors of each front room. All entries go into one
 * IssueDic, which is returned inside an IssueModel.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.5.27")]
    public class Check5_5_27 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(buildingInfo))//不是住宅
            {
                // Non-residential buildings return null before any staircase data is read. A
                // residence always yields an IssueModel, which is empty when there are no
                // staircases.
                return null;
            }
            var issueDic = new IssueDic();
            var staircases = StaircaseUtils.GetStaircase();
            double buildingHeight = BuildingInfoUtils.GetBuildingHeight(buildingInfo);
            var suiteEntranceDoors = SuiteTypeUtils.GetEntranceDoors();
            // The upper bounds are inclusive: 21.0 takes this branch, 33.0 the next one, and 33.01
            // the last. There is no lower bound.
            if (buildingHeight <= 21)
            {
                var walls = _data.Get<Wall>();
                var doors = _data.Get<Door>();

                // The wall-to-space map, the space-to-wall map and the elevator rooms are built
                // once and reused for every staircase's adjacency test.
                var mapWSs = CheckUtils.GetWallToSpaceDic();
                var mapSWs = CheckUtils.GetSpaceToWallDic();
                var elevatorRooms = CheckUtils.GetAllElevatorRoom();

                Description desc_5_5_27_1_1 = new Description("建筑高度不大于21m的住宅建筑可采用敞开楼梯间；与电梯井相邻布置的疏散楼梯应采用封闭楼梯间，当户门采用乙级防火门时，仍可采用敞开楼梯间", false);
                foreach (var staircase in staircases)
                {
                    // A new description per staircase keeps the phrases appended for one staircase
                    // out of the next one's text.
                    Description desc = new Description($"建筑高度为{buildingHeight.ToMString()}的住宅建筑", false);
                    if (StaircaseUtils.IsOpenStaircase(staircase))
                    {
                        desc.Append("楼梯间采用了敞开楼梯间");
                        if (CheckUtils.GetNearbySpacesCntWalls(staircase, elevatorRooms.ConvertAll(x => (Space)x), walls, mapWSs, mapSWs, out var nearbySpaceWalls))
                        {
                            desc.Append("且与电梯井相邻布置");

                            // The graph is rooted at the staircase. A suite door counts as
                            // connected when ConnectToSpaceGraph accepts it, and only connected
                            // doors are judged.
                            SpaceGraph spaceGraph = new SpaceGraph(staircase);
                            var connectedDoors = suiteEntranceDoors.FindAll(d => spaceGraph.ConnectToSpaceGraph(d));
                            // A door fails when its level is ordered after 乙级 in FireProofLevel or
                            // is 无要求. 乙级 and the levels ordered before it pass, matching the
                            // description's 乙级及以上.
                            var uncompliantDoors = connectedDoors.FindAll(d => d.FireProofLevel > FireProofLevel.乙级 || d.FireProofLevel == FireProofLevel.无要求);
                            // Any failing door makes the staircase an issue that lists only the
                            // failing doors; otherwise a support entry lists all connected doors,
                            // which may be none.
                            if (uncompliantDoors.Any())
                            {
                                desc.Append("且存在户门未采用乙级防火门");
                                var compNG = IssueModelUtils.GetComponent(staircase, desc, uncompliantDoors);
                                issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_1), compNG);
                            }
                            else
                            {
                                desc.Append("户门采用乙级及以上的防火门");
                                var compGood = IssueModelUtils.GetComponent(ComponentResult.Support, staircase, desc, connectedDoors);
                                issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_1), compGood);
                            }
                        }
                        else
                        {
                            // Open stairs that are not next to an elevator room, like the enclosed
                            // stairs in the else branch, are recorded as support without looking
                            // at any door.
                            desc.Append("且未与电梯井相邻布置");
                            var compGood = IssueModelUtils.GetComponent(ComponentResult.Support, staircase, desc);
                            issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_1), compGood);
                        }
                    }
                    else
                    {
                        desc.Append("楼梯间采用了封闭楼梯间");
                        var compGood = IssueModelUtils.GetComponent(ComponentResult.Support, staircase, desc);
                        issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_1), compGood);
                    }
                }
            }
            else if (buildingHeight <= 33)
            {
                Description desc_5_5_27_1_2 = new Description("建筑高度大于21m、不大于33m的住宅建筑应采用封闭楼梯间；当户门采用乙级防火门时，可采用敞开楼梯间", false);
                foreach (var staircase in staircases)
                {
                    Description desc = new Description($"建筑高度为{buildingHeight.ToMString()}的住宅建筑", false);
                    // In this band an enclosed staircase passes outright. Other staircases go on
                    // to the suite-door test, which uses the same connection graph and
                    // failing-level rule as the first branch.
                    if (StaircaseUtils.IsEnclosedStaircase(staircase))
                    {
                        desc.Append("楼梯间采用了封闭楼梯间", "");
                        var comp = IssueModelUtils.GetComponent(ComponentResult.Support, staircase, desc);
                        issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_2), comp);
                    }
                    else
                    {
                        desc.Append("楼梯间采用了敞开楼梯间", "");
                        SpaceGraph spaceGraph = new SpaceGraph(staircase);
                        var connectedDoors = suiteEntranceDoors.FindAll(d => spaceGraph.ConnectToSpaceGraph(d));
                        var uncompliantDoors = connectedDoors.FindAll(d => d.FireProofLevel > FireProofLevel.乙级 || d.FireProofLevel == FireProofLevel.无要求);
                        if (uncompliantDoors.Any())
                        {
                            desc.Append("且存在户门未采用乙级防火门");
                            var comp = IssueModelUtils.GetComponent(staircase, desc, uncompliantDoors);
                            issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_2), comp);
                        }
                        else
                        {
                            desc.Append("户门均采用乙级及以上的防火门");
                            var comp = IssueModelUtils.GetComponent(ComponentResult.Support, staircase, desc, connectedDoors);
                            issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_2), comp);
                        }
                    }
                }
            }
            else
            {//33
                Description desc_5_5_27_1_3 = new Description("建筑高度大于33m的住宅建筑应采用防烟楼梯间。户门不宜直接开向前室，确有困难时，每层开向同一前室的户门不应大于3樘且应采用乙级防火门", false);
                var firstStorey = StoreyUtils.GetFirstStorey();
                var roofStorey = StoreyUtils.GetRoofStorey();

                foreach (var staircase in staircases)
                {
                    if (!StaircaseUtils.IsSmokeProofStairCase(staircase))
                    {
                        // A non-smoke-proof staircase on the first or roof storey is exempt and
                        // adds no entry at all; elsewhere it is always an issue.
                        if (!StoreyUtils.IsOnStorey(staircase, firstStorey) && !StoreyUtils.IsOnStorey(staircase, roofStorey))
                        {
                            Description desc = new Description($"建筑高度为{buildingHeight.ToMString()}的住宅建筑，楼梯间未采用防烟楼梯间", false);
                            var comp = IssueModelUtils.GetComponent(staircase, desc);
                            issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_3), comp);
                        }
                    }
                    else
                    {
                        // Doors are first narrowed to the staircase's storey and then, per front
                        // room, to those connected to it, so the count below is per front room on
                        // that storey.
                        var sameStoreyDoors = suiteEntranceDoors.FindAll(d => StoreyUtils.IsSameStorey(d, staircase));
                        var frontRooms = FrontRoomUtils.GetFrontRooms(staircase);
                        foreach (var frontRoom in frontRooms)
                        {
                            // A new description per front room keeps each entry's text about that
                            // room only.
                            Description desc = new Description($"建筑高度为{buildingHeight.ToMString()}的住宅建筑，楼梯间采用防烟楼梯间", false);
                            var connectedSuiteDoors = sameStoreyDoors.FindAll(x => x.ConnectToSpace(frontRoom));
                            if (connectedSuiteDoors.Any())
                            {
                                var doorCnt = connectedSuiteDoors.Count;
                                desc.Append($"开向同一前室的户门为{doorCnt}樘");
                                // More than three doors is an issue whatever their fire-proof
                                // levels, and it lists all of them: four 乙级 doors still fail.
                                // Three doors, one rated 无要求, go to the check below and fail on
                                // that door only.
                                if (doorCnt > 3)
                                {
                                    desc.Append("大于3樘的规定");
                                    var comp = IssueModelUtils.GetComponent(frontRoom, desc, connectedSuiteDoors);
                                    issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_3), comp);
                                }
                                else
                                {
                                    // This rebuilds the same set as connectedSuiteDoors, then
                                    // applies the failing-level rule used in the other branches.
                                    var uncompliantSuiteDoors = sameStoreyDoors.FindAll(d => d.ConnectToSpace(frontRoom)).FindAll(d => d.FireProofLevel > FireProofLevel.乙级 || d.FireProofLevel == FireProofLevel.无要求);
                                    if (uncompliantSuiteDoors.Any())
                                    {
                                        desc.Append("且存在户门未采用乙级防火门", "");
                                        var compNG = IssueModelUtils.GetComponent(frontRoom, desc, uncompliantSuiteDoors);
                                        issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_3), compNG);
                                    }
                                    else
                                    {
                                        desc.Append("户门均采用乙级及以上的防火门", "");
                                        var compGood = IssueModelUtils.GetComponent(ComponentResult.Support, frontRoom, desc, connectedSuiteDoors);
                                        issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_3), compGood);
                                    }
                                }
                            }
                            else
                            {
                                // A front room with no suite door opening to it is recorded as
                                // support.
                                desc.Append("且没有户门开向此前室");
                                var compGood = IssueModelUtils.GetComponent(ComponentResult.Support, frontRoom, desc);
                                issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_27_1_3), compGood);
                            }    
                                                   
                        }

                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
