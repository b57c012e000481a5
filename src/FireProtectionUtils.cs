/*
 * Provides fire-protection helpers for building checks: building-wide limits such as the largest
 * fire compartment area, door-to-door distances and hydrant counts; checks of combustion
 * performance and fire resistance that append messages to issue and component descriptions;
 * placement of elements into room graphs; and inspection of sprinkler pipe topology. The area
 * lookup reads building info from _data, and the hydrant lookup reads both its argument and _data.
 * The description checks form a chain: the Step and Platform overloads divide the stored rating by
 * 3600 to get hours, and the combined check then runs the performance test and the rating test and
 * records every failure.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm
{
    public class FireProtectionUtils : GlobalDataFilter
    {
        /// <summary>
        /// Returns true with the area limit and a message naming the matched case, otherwise false
        /// with maxArea left at -1. The high-rise and low-rise branches exclude each other, and
        /// fire ratings one and two already return inside each, so the underground 500 case is
        /// reached only for buildings classed as neither. A low-rise building with rating three and
        /// 6 storeys matches nothing and returns false.
        /// </summary>
        public static bool GetMaxFireProtectionArea(out double maxArea, out string description)
        {
            maxArea = -1;
            description = string.Empty;
            //民用建筑
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var overgroundStoreys = BuildingInfoUtils.GetOvergroundStoreys(building);
            var fireRating = building.OvergroundFireRating;
            if (BuildingInfoUtils.IsHighCivil(building)) //高层
            {
                if (fireRating == FireResistantLevel.one)
                {
                    maxArea = 1500;
                    description = "耐火等级为一级的高层民用建筑";
                    return true;
                }
                if (fireRating == FireResistantLevel.two)
                {
                    maxArea = 1500;
                    description = "耐火等级为二级的高层民用建筑";
                    return true;
                }
            }
            else if (BuildingInfoUtils.IsLowRiseCivil(building)) //单多层
            {
                if (fireRating == FireResistantLevel.one)
                {
                    maxArea = 2500;
                    description = "耐火等级为一级的单、多层民用建筑";
                    return true;
                }
                if (fireRating == FireResistantLevel.two)
                {
                    maxArea = 2500;
                    description = "耐火等级为二级的单、多层民用建筑";
                    return true;
                }
                if (fireRating == FireResistantLevel.three && overgroundStoreys <= 5)
                {
                    maxArea = 1200;
                    description = $"耐火等级为三级的且层数为{overgroundStoreys}的单、多层民用建筑";
                    return true;
                }
                if (fireRating == FireResistantLevel.four && overgroundStoreys <= 2)
                {
                    maxArea = 600;
                    description = $"耐火等级为四级的且层数为{overgroundStoreys}的单、多层民用建筑";
                    return true;
                }
            }
            //地下地上
            if (building.UndergroundFloor > 0)
            {
                if (fireRating == FireResistantLevel.one)
                {
                    maxArea = 500;
                    description = "耐火等级为一级的地下或半地下建筑";
                    return true;
                }
            }
            return false;
        }


        #region 安全疏散
        /// <summary>
        /// 最近安全出口的门到出口的最小距离
        /// </summary>
        /// <param name="storeyCat"></param>
        /// <param name="resistLevel"></param>
        /// <param name="isPocketDoor">是否是货梯厅门</param>
        /// <returns></returns>
        public static double GetMinDoorToDoorDistance(BuildingStoreyCategory storeyCat, FireResistantLevel resistLevel, bool isPocketDoor = false)
        {
            // The distance depends on storey category and fire rating, with the smaller value when
            // isPocketDoor is set. For example, a single or multi-storey building with rating
            // three gives 35, or 20 for a pocket door. Any category or rating not listed falls
            // back to 15, including high-rise ratings three and four.
            if (storeyCat == BuildingStoreyCategory.SingleMultipleStorey)
            {
                switch (resistLevel)
                {
                    case FireResistantLevel.one:
                        return isPocketDoor ? 22 : 40;
                    case FireResistantLevel.two:
                        return isPocketDoor ? 22 : 40;
                    case FireResistantLevel.three:
                        return isPocketDoor ? 20 : 35;
                    case FireResistantLevel.four:
                        return isPocketDoor ? 15 : 25;
                    default:
                        return 15;
                }
            }
            else if (storeyCat == BuildingStoreyCategory.HighRise)
            {
                switch (resistLevel)
                {
                    case FireResistantLevel.one:
                        return isPocketDoor ? 20 : 40;
                    case FireResistantLevel.two:
                        return isPocketDoor ? 20 : 40;
                    default:
                        return 15;
                }
            }
            return 15;
        }
        #endregion


        /// <summary>
        /// sd高2/C.0.9/条文解释3.1.6
        /// </summary>
        /// <param name="issueDescription">问题描述</param>
        /// <param name="componentdescription">构件描述</param>
        public static void CheckFireResistanceInfo(Step obj, double limitRating, CombustionPerformance limitPerformance, ref Description issueDescription, ref Description componentdescription)
        {
            // Dividing by 3600 turns the stored rating into hours, which matches the hour units in
            // the rating message. A null rating stays null and is reported as undeterminable.
            CheckFireResistanceCombustionPerformanceValue(obj.CombustionPerformance, obj.FireResistanceRating / 3600,
                limitRating, limitPerformance, Separator.One, ref issueDescription, ref componentdescription);
        }

        /// <summary>
        /// sd高2/C.0.9/条文解释3.1.6
        /// </summary>
        /// <param name="issueDescription">问题描述</param>
        /// <param name="componentdescription">构件描述</param>
        public static void CheckFireResistanceInfo(Platform obj, double limitRating, CombustionPerformance limitPerformance, ref Description issueDescription, ref Description componentdescription)
        {
            CheckFireResistanceCombustionPerformanceValue(obj.CombustionPerformance, obj.FireResistanceRating / 3600,
                limitRating, limitPerformance, Separator.One, ref issueDescription, ref componentdescription);
        }

        public static void CheckFireResistanceCombustionPerformanceValue(CombustionPerformance performance, double? rating,
            double limitRating, CombustionPerformance limitPerformance, Separator separator, ref Description issueDescription, 
            ref Description componentdescription)
        {
            // The two checks are independent, so a component that fails both gets both messages,
            // performance first, each joined with the given separator.
            if (!CheckCombustionPerformance(performance, limitPerformance, out var cpdes))
            {
                issueDescription.Append("燃烧性能不符合要求", separator);
                componentdescription.Append(cpdes, separator);
            }
            if (!CheckFireResistanceRating(rating, limitRating, out var dedes))
            {
                issueDescription.Append("耐火极限不符合要求", separator);
                componentdescription.Append(dedes, separator);
            }
        }


        public static bool CheckCombustionPerformance(CombustionPerformance performanceInfo,
            CombustionPerformance limitPerformance, out string invalidString)
        {
            invalidString = string.Empty;
            // none is rejected before the ordering test, so an unknown performance never passes.
            // Otherwise the enum order acts as a ranking, and a value greater than the limit
            // fails.
            if (performanceInfo == CombustionPerformance.none)
            {
                invalidString = "无法判断其燃烧性能";
                return false;
            }
            if (performanceInfo > limitPerformance)
            {
                invalidString = $"未采用{limitPerformance.ToDescription()}材料制作";
                return false;
            }
            return true;
        }

        public static bool CheckFireResistanceRating(double? rating, double limitRating, out string invalidString)
        {
            invalidString = string.Empty;
            // A missing rating fails, and a rating equal to the limit passes: 1.0 h against a 1.0
            // h limit is accepted, while 0.5 h fails.
            if (!rating.HasValue)
            {
                invalidString = "无法判断其耐火极限";
                return false;
            }
            if (rating < limitRating)
            {
                invalidString = $"耐火极限为{rating}h，小于{limitRating}h规范要求";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查防火等级是否符合要求
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="requiredLevel"></param>
        /// <returns></returns>
        public static bool CheckFireProofLevel(Door obj, FireProofLevel requiredLevel)
        {
            // Passes only when a level is set and its enum value is at or below the required one.
            return obj.FireProofLevel != FireProofLevel.none && obj.FireProofLevel <= requiredLevel;
        }

        /// <summary>
        /// 检查消火栓数量
        /// </summary>
        /// <returns></returns>
        public static int GetMinHydrantCount(IDataFilter data)
        {
            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(data);
            // Non-residential buildings and residences taller than 54 need 2.
            if (!BuildingInfoUtils.IsResidence(buildingInfo))
            {
                return 2;
            }

            if (buildingInfo.BuildingHeight > 54)
            {
                return 2;
            }
            else
            {
                // For lower residences, 1 is enough once any storey has at least one hydrant and
                // no fewer hydrants than the building's total count of water-equipment spaces.
                // With 3 such spaces, a storey holding 3 hydrants gives 1, while storeys holding 2
                // each give 2.
                var storeys = data.Get<Storey>();
                var waterEqs = _data.GetSpaces(SpaceCategory.waterEquipment);
                foreach (var storey in storeys)
                {
                    var hydrants = _data.GetSpaces(SpaceCategory.hydrant).FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                    if (hydrants.Any() && hydrants.Count >= waterEqs.Count)
                    {
                        return 1;
                    }
                }
            }
           
            return 2;
        }

        /// <summary>
        /// 定位构件在哪一个房间，返回构件所在的房间，及构件在房间中或者边界上的位置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element">构件</param>
        /// <param name="storyGraph"></param>
        /// <param name="sg">返回构件所属的房间</param>
        /// <param name="location">返回位置</param>
        /// <returns></returns>
        public static bool LocateGraphicElementInSpaceGraph<T>(T element, StoreyGraph storyGraph, out SpaceGraph sg, out Point2d location) where T : GraphicElement
        {
            sg = null;
            location = default(Point2d);
            var result = false;
            // The element is reduced to the center of its bounding box, and with no box there is
            // no location.
            var bbox = IDBGeometryUtils.GetBoundingBox(element);
            if (bbox == null) return false;
            Point2d center = bbox.Center.To2d();
            var minDistance = double.MaxValue;
            // A space whose boundary contains the center wins at once and stops the loop,
            // replacing any nearest-boundary candidate found earlier. Otherwise the space with the
            // closest boundary point is kept, and location becomes that boundary point rather than
            // the center.
            foreach (var spaceGraph in storyGraph.SpaceGraphs)
            {
                var verticesBoundary = spaceGraph.VerticesBoundary;
                if (BoundarySurface2dUtils.IsPointInsideSurface(center, verticesBoundary))
                {
                    location = center;
                    result = true;
                    sg = spaceGraph;
                    break;
                }

                var closestPt = BoundarySurface2dUtils.GetClosestPoint(center, verticesBoundary, out var d);
                if (closestPt != null && d < minDistance)
                {
                    minDistance = d;
                    location = closestPt.Value;
                    result = true;
                    sg = spaceGraph;
                }
            }
            // False only when there are no spaces or no closest point was found for any of them.
            return result;
        }

        #region _自动灭火系统
        /// <summary>
        /// 是否为端部喷淋管,即从valve出发，是边线，否则是某根管线上有多个喷头的主管线
        /// </summary>
        /// <param name="pipe"></param>
        /// <returns></returns>
        public static bool IsEndWaterPipe(WaterPipe pipe)
        {
            // A pipe counts as an end pipe when exactly one of FromId and ToId is set; both set or
            // both null return false.
            if (pipe.FromId == null && pipe.ToId != null)
            {
                return true;
            }

            if (pipe.FromId != null && pipe.ToId == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 连接的所有阀门
        /// </summary>
        /// <param name="disFlowElement"></param>
        /// <param name="valves"></param>
        /// <returns></returns>
        public static List<Valve> ConnectValves(DistributionFlowElement disFlowElement, List<Valve> valves)
        {
            // Keeps the valves that the element reports a connection to, in their original order.
            return valves.FindAll(x => disFlowElement.ConnectTo(x));
        }

        /// <summary>
        /// 是否是水平管
        /// </summary>
        public static bool IsHorizontalPipe(WaterPipe pipe)
        {
            // Only the first two points are compared, and equal heights mean horizontal. Fewer
            // than two points means not horizontal.
            var points3d = pipe.StrLocation.ToPoint3ds();
            if (points3d == null || points3d.Count() < 2)
            {
                return false;
            }
            return points3d[0].Z.IsEqual(points3d[1].Z);
        }

        /// <summary>
        /// 是否是竖直管
        /// </summary>
        public static bool IsVerticalPipe(WaterPipe pipe)
        {
            // The pipe is vertical when its first two points coincide in plan, so it has no
            // horizontal extent between them.
            var points2d = pipe.StrLocation.ToPoint2ds();
            if (points2d == null || points2d.Count() < 2)
            {
                return false;
            }
            return points2d[0].IsAlmostEqualTo(points2d[1]);
        }

        /// <summary>
        /// 查找靠近中心的管线
        /// </summary>
        /// <param name="pipeDic"></param>
        /// <param name="center"></param>
        /// <param name="pipeIds"></param>
        /// <param name="inPipe"></param>
        /// <param name="outPipe"></param>
        public static void FindPipe(Dictionary<long, WaterPipe> pipeDic, Point2d center, List<long> pipeIds, double d0,
            ref WaterPipe inPipe, ref WaterPipe outPipe)
        {
            // Pipes whose location lies within d0 of center compete for inPipe by smallest
            // distance, and the rest compete for outPipe by largest. With d0 = 100 and distances
            // 30, 80, 150 and 400, inPipe is the pipe at 30 and outPipe the pipe at 400. Each ref
            // argument keeps its incoming value when no pipe falls on its side.
            var minDis = double.MaxValue;
            var maxDis = double.MinValue;
            foreach (var cntId in pipeIds)
            {
                // Every id must be a key of pipeDic, and its location must parse to one or two
                // points; otherwise the lookup or .Value throws.
                var strLocation = GetLocation(pipeDic[cntId].StrLocation).Value;
                var dis = strLocation.Distance(center);
                if (dis < d0)
                {
                    if (dis < minDis)
                    {
                        minDis = dis;
                        inPipe = pipeDic[cntId];
                    }
                }
                else
                {
                    if (dis > maxDis)
                    {
                        maxDis = dis;
                        outPipe = pipeDic[cntId];
                    }
                }
            }
        }

        /// <summary>
        /// One point is used as it is, and two points give their midpoint; any other count yields
        /// null.
        /// </summary>
        private static Point2d? GetLocation(string s)
        {
            var points = s.ToPoint2ds();
            if (points.Length == 1)
            {
                return points[0];
            }
            else if (points.Length == 2)
            {
                return points[0].Mid(points[1]);
            }

            return null;
        }

        /// <summary>
        /// 获取阀门，从源头开始便利，检查阀门数量，
        /// </summary>
        /// <param name="map"></param>
        /// <param name="branch">同一根管线上相邻的管段</param>
        /// <returns>影响到的管段</returns>
        public static List<long> GetValveRange(WaterPipeMap map, List<long> branch)
        {
            var range = new List<long>();

            // Walks the branch in order and stops before the first id whose connection list has
            // more than two entries. For [a, b, c, d] with c having three connections, the result
            // is [a, b]. Ids absent from CntInfo never stop the walk.
            foreach (var id in branch)
            {
                if (map.CntInfo.ContainsKey(id) && map.CntInfo[id].Count > 2)
                {
                    return range;
                }

                range.Add(id);
            }

            return range;
        }

        /// <summary>
        /// 获取阀门，从源头开始便利，检查阀门数量，
        /// </summary>
        /// <param name="map"></param>
        /// <param name="branch">同一根管线上相邻的管段</param>
        /// <returns>影响到的管段</returns>
        public static List<long> GetValveRange(WaterPipeMap map, List<long> branch, List<long> excludeCnt)
        {
            var range = new List<long>();

            foreach (var id in branch)
            {
                // Same walk as the other overload, but ids in excludeCnt never stop it and are
                // kept in the range.
                if (map.CntInfo.ContainsKey(id) && map.CntInfo[id].Count > 2 && !excludeCnt.Contains(id))
                {
                    return range;
                }

                range.Add(id);
            }

            return range;
        }
        #endregion
    }
}
