/*
 * Checks whether spaces in a tall public or residential building have a mechanical pressurised air
 * outlet on a wall they share with a pressurised unit, and reports each space that lacks one.
 * Inspect first gates on building category and height. It then collects ErgoRoute, Pantry,
 * smoke-proof staircase and PressurizedUnit spaces, plus the air terminals that belong to the
 * pressurisation systems. The spaces to check are grouped by storey, so walls, neighbour spaces
 * and outlets are filtered once per storey. HasAirOutletOnWall does the geometric test by box
 * overlap, and each failing space becomes an issue component under one shared description.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    /// <summary>
    /// 3.1.2	建筑高度大于50m 的公共建筑、建筑高度大于100m 的住宅建筑，其防烟楼梯间、独立前室、
    /// 共用前室、合用前室及消防电梯前室应采用机械加压送风系统。
    /// </summary>
    /// <remarks>
    /// 检测逻辑
    /// 前提：建筑高度大于50m的公共建筑或建筑高度大于100m的住宅建筑 触发检测，这里建筑高度单位为米
    /// 对防烟楼梯间、前室及与前室相邻的空间，判断其与加压送风空间相邻的墙上有无机械加压送风口
    /// </remarks>
    [ClauseIndex(Number = "GB 51251-2017-3.1.2")]
    public class Check3_1_2 : ClauseInspector
    {
        /// <summary>
        /// The limits are stored in the unit M2Mm produces and turned back with Mm2M when compared
        /// with BuildingHeight and when written into the message text.
        /// </summary>
        private readonly double PublicBuildLimitHeight = UnitUtils.M2Mm(50d);
        private readonly double ResidenceBuildLimitHeight = UnitUtils.M2Mm(100d);

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            BuildingInformation defaultBuildingInfo = _data.GetDefaultBuildingInfo();
            double? limitHeight = null;
            // Public is tested before residence, and any other category returns null, so the
            // clause yields no result at all.
            if (defaultBuildingInfo.IsPublic())
            {
                limitHeight = PublicBuildLimitHeight;
            }
            else if (defaultBuildingInfo.IsResidence())
            {
                limitHeight = ResidenceBuildLimitHeight;
            }
            else
            {
                return null; //工业建筑                                          
            }
            // A height at or below the limit ends the check, so a public building of exactly 50
            // skips it and only strictly greater heights go on.
            if (defaultBuildingInfo.BuildingHeight.IsNotGreater(limitHeight.Value.Mm2M()))
            {
                return null;
            }

            var issueDic = new IssueDic();

            // This single description is the case header for every space reported below.
            var descriptionItem = new Description("建筑高度大于" + limitHeight.Value.Mm2MString() + "的" + defaultBuildingInfo.BuildingCategory.ToDescription() + "，其防烟楼梯间、独立前室、" +
                                            "共用前室、合用前室及消防电梯前室应采用机械加压送风系统");
            List<Space> rooms1 = _data.GetSpaces(SpaceCategory.ErgoRoute);
            List<Space> rooms2 = _data.GetSpaces(SpaceCategory.Pantry);
            List<Space> rooms3 = StaircaseUtils.GetSmokeProofStaircase();
            List<Space> rooms4 = _data.GetSpaces(SpaceCategory.PressurizedUnit);
            // Systems are recognised only by their UserLabel containing the pressurisation text,
            // and outlets are the terminals whose MepSystemId equals one of those systems' Id.
            List<MepSystem> pressurizedAirSystem = _data.Get<MepSystem>().FindAll(s => s.UserLabel.Contains("机械加压送风"));
            List<AirTerminal> pressurizedAirOutlets = _data.Get<AirTerminal>().FindAll(a => pressurizedAirSystem.Exists
                (s => s.Id == a.MepSystemId));

            Dictionary<long, List<long>> dicWallToRm = CheckUtils.GetWallToSpaceDic();
            Dictionary<long, List<long>> dicRmToWall = CheckUtils.GetSpaceToWallDic();
            List<Wall> allWalls = _data.Get<Wall>();
            // rooms holds the candidate neighbours (Pantry and PressurizedUnit) for the adjacency
            // lookup, and neddCheckRooms holds the spaces that are tested.
            var rooms = new List<Space>(rooms2);
            rooms.AddRange(rooms4);
            var neddCheckRooms = new List<Space>(rooms1);
            neddCheckRooms.AddRange(rooms3);
            neddCheckRooms.AddRange(rooms2);
            List<Space> noPressOutLetRms = new List<Space>();
            // Grouping by StoreyId keeps walls, neighbour spaces and outlets on the same storey,
            // so adjacency and outlet tests never cross floors.
            foreach (var grp in neddCheckRooms.GroupBy(t => t.StoreyId))
            {
                var storeyId = grp.Key;
                // 当前层的墙
                var structWalls = allWalls.FindAll(t => t.StoreyId == storeyId);
                // 当前层的前室和加压送风空间
                var corCaseRms = rooms.FindAll(t => t.StoreyId == storeyId);
                // 当前层的机械加压送风口
                var curAirOutlets = pressurizedAirOutlets.FindAll(t => t.StoreyId == storeyId);

                // A space for which GetNearbySpacesCntWalls returns false is skipped and never
                // reported.
                foreach (var corCase in grp.ToList())
                {
                    // 获取邻近的前室、加压送风空间及其相邻的墙
                    if (CheckUtils.GetNearbySpacesCntWalls(corCase, corCaseRms, structWalls,
                                                            dicWallToRm, dicRmToWall, out List<Tuple<Wall, Space>> nearbyPairs))
                    {
                        // Each pair is a shared wall plus the neighbouring space. Pantry
                        // neighbours decide whether the rule applies, and PressurizedUnit
                        // neighbours supply the walls that must carry an outlet.
                        var nearbyPantries = nearbyPairs.FindAll(t => t.Item2.Is(SpaceCategory.Pantry)).Select(t => t.Item2).ToList();
                        var pressWalls = nearbyPairs.FindAll(t => t.Item2.Is(SpaceCategory.PressurizedUnit)).Select(t => t.Item1).ToList();

                        // 防烟楼梯间、前室或与前室相邻的空间，与加压送风空间相邻的墙上应设有送风口
                        if (StaircaseUtils.IsSmokeProofStairCase(corCase) || corCase.Is(SpaceCategory.Pantry) || nearbyPantries.Any())
                        {
                            // A qualifying space fails when it shares no wall with a
                            // PressurizedUnit, or when none of those walls holds an outlet of this
                            // storey. For example, a Pantry next to only another Pantry is
                            // reported.
                            if (!pressWalls.Any() || !HasAirOutletOnWall(curAirOutlets, pressWalls))
                            {
                                noPressOutLetRms.Add(corCase);
                            }
                        }
                    }
                }
            }

            // Each failing space adds one component, labelled by Name followed by Number, under
            // the same case info.
            foreach (var room in noPressOutLetRms)
            {
                var des = new Description(room.Name + room.Number + "未采用机械加压送风系统，不符合规范要求");
                var component = IssueModelUtils.GetComponent(room, des, null);
                issueDic.AddComponent(new IssueCaseInfo("2", descriptionItem,
                    LegendId.lid_extinguishing_fire_escape_symbol), component);
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Returns true at the first wall box and outlet box that satisfy IsBoxInserted, and false
        /// when either list is empty. The test uses minimal bounding boxes and tries every
        /// wall–outlet pair, so its cost grows with walls times outlets.
        /// </summary>
        private bool HasAirOutletOnWall(List<AirTerminal> airOutlets, List<Wall> walls)
        {
            var outletBoxItems = airOutlets.GetMinBoundaryBoxItems();
            var wallBoxItems = walls.GetMinBoundaryBoxItems();
            foreach (var outWallBoxItem in wallBoxItems)
            {
                foreach (var item in outletBoxItems)
                {
                    if (outWallBoxItem.IsBoxInserted(item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
