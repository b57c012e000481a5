/*
 * Checks partition walls and prestressed slabs against minimum fire-resistance limits in hours, in
 * buildings whose above-ground fire rating is secondary. Walls are matched to the rooms they bound
 * through CheckUtils' wall-to-space map, and only walls that WallUtils accepts as partitions are
 * considered. For those walls, the largest bounding room area and the wall's combustion
 * performance pick the threshold. Multi-storey residences in the L1House category then have their
 * prestressed slabs checked against a fixed limit. Every shortfall or missing rating adds a
 * component under the matching title, and an empty dictionary means nothing was flagged.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.1.6")]
    public class Check5_1_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // 仅检查二级耐火等级建筑
            if (info.OvergroundFireRating != FireResistantLevel.Secondary)
            {
                // Buildings at any other above-ground rating return null, so no issue model is
                // produced.
                return null;
            }
            IssueDic issueDic = new IssueDic();

            // 二级耐火等级建筑内采用难燃性墙体的房间隔墙，其耐火极限不应低于0.75 h；当房间的建筑面积不大于100 m2时，房间隔墙可采用耐火极限不低于0.50 h的难燃性墙体或耐火极限不低于0.30 h的不燃性墙体；
            // 房间隔墙的耐火极限符合以下要求：
            // 1. 当房间的建筑面积>100
            // a. 墙体的燃烧性能等级的字段里边有难燃性墙体，墙体耐火极限不应低于0.75 h
            // b. 墙体的燃烧性能等级的字段里边没有难燃性墙配置项，检查通过
            // 2. 房间的建筑面积不大于100
            // a. 墙体的燃烧性能等级的字段里边有难燃性墙，墙体耐火极限不应低于0.50 h
            // b. 墙体的燃烧性能等级的字段里边有不燃性墙，墙体耐火极限不应低于0.30 h
            // c. 墙体既不是难燃性墙，也不是不燃性墙，检查通过

            // 获取墙体列表
            List<Wall> walls = _data.Get<Wall>();
            // 根据墙体获得空间
            Dictionary<long, List<long>> wallToSpaceDic = CheckUtils.GetWallToSpaceDic();

            List<Space> spaceList = _data.GetRooms();

            Description desTitle = new Description("二级耐火等级建筑内采用难燃性墙体的房间隔墙，其耐火极限不应低于0.75h；当房间的建筑面积不大于100m2时，房间隔墙可采用耐火极限不低于0.50h的难燃性墙体或耐火极限不低于0.30h的不燃性墙体");

            foreach (Wall wall in walls)
            {
                // Every wall must have an entry in the map, because the indexer throws
                // KeyNotFoundException for an Id it does not hold.
                List<long> conSpaceIds = wallToSpaceDic[wall.Id];
                List<Space> conSpaces = spaceList.FindAll(o => conSpaceIds.Contains(o.Id));
                if (WallUtils.CheckPartitionWall(wall, conSpaces))
                {
                    // The largest bounding room decides the area case, so a wall between a 60 m²
                    // room and a 120 m² room falls under the over-100 rule.
                    var maxArea = conSpaces.Max(o => o.Area);
                    // The threshold stays null when no rule applies, for example a non-combustible
                    // wall beside a room over 100 m², or a wall of any other combustion class.
                    // Such walls pass without a component.
                    double? define = null;
                    // An area of exactly 100.0 still counts as the small-room case, so for example
                    // an 80 m² room with a tenacity wall gets the 0.5 limit.
                    if (maxArea <= 100.0)
                    {
                        if (wall.CombustionPerformance == CombustionPerformance.Tenacity)
                        {
                            define = 0.5;
                        }
                        else if (wall.CombustionPerformance == CombustionPerformance.NonCombustible)
                        {
                            define = 0.3;
                        }
                    }
                    else if (wall.CombustionPerformance == CombustionPerformance.Tenacity)
                    {
                        define = 0.75;
                    }

                    if (define != null)
                    {
                        var iSeconds = wall.FireResistanceRating;

                        if (iSeconds != null)
                        {
                            // Dividing by 3600 turns the stored rating into hours, which is the
                            // unit of the thresholds and of the message.
                            var fireRatingSeconds = (iSeconds / 3600);

                            var fireRatingSecondsDouble = fireRatingSeconds != null ? fireRatingSeconds : null;
                            // A rating of 0.6 h against a 0.75 h limit is flagged, while a rating
                            // at or above the limit adds nothing.
                            if (fireRatingSecondsDouble < define && fireRatingSecondsDouble != null)
                            {
                                Description desContent = new Description(string.Format("{0}的耐火极限为{1}h，低于{2}h", wall.Name, fireRatingSecondsDouble, define));
                                Component component = IssueModelUtils.GetComponent(wall, desContent);
                                issueDic.AddComponent(new IssueCaseInfo(ClauseId, desTitle), component);
                            }
                        }
                        else
                        {
                            // A wall that has a threshold but no rating is reported as an issue
                            // rather than passed.
                            Description desContent = new Description("无法获得墙的耐火极限");
                            Component component = IssueModelUtils.GetComponent(wall, desContent);
                            issueDic.AddComponent(new IssueCaseInfo(ClauseId, desTitle), component);
                        }
                    }

                }
            }

            // Slabs are checked only for residences rated L1House that have more than one floor
            // above ground.
            if (BuildingInfoUtils.IsResidence(info) && info.CivilRating == CivilBuildingCategory.L1House && info.OvergroundFloor > 1)
            {
                Description desTitle_S = new Description("二级耐火等级多层住宅建筑内采用预应力钢筋混凝土的楼板，其耐火极限不应低于0.75h");

                foreach (var slab in _data.Get<Slab>().FindAll(o => o.IsPrestressed))
                {
                    var iSeconds = slab.FireResistanceRating;

                    // As with walls, an unknown slab rating is reported as an issue instead of
                    // being treated as a pass.
                    if (iSeconds == null)
                    {
                        Description desContent = new Description("无法获得楼板的耐火极限");
                        Component component = IssueModelUtils.GetComponent(slab, desContent);
                        issueDic.AddComponent(new IssueCaseInfo(ClauseId, desTitle_S), component);
                    }
                    else
                    {
                        double? fireRatingSeconds = (iSeconds / 3600);

                        double define = 0.75;

                        // The slab limit is fixed at 0.75 h whatever the room size or combustion
                        // class.
                        if (fireRatingSeconds < define)
                        {
                            Description desContent = new Description(string.Format("{0}的耐火极限为{1}h，低于{2}h", slab.Name, fireRatingSeconds, define));
                            Component component = IssueModelUtils.GetComponent(slab, desContent);
                            issueDic.AddComponent(new IssueCaseInfo(ClauseId, desTitle_S), component);
                        }
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
