/*
 * Provides door helpers for rule checks: whether an evacuation door opens toward a safe exit,
 * whether an element sits above a door, and flags for swing doors, fire doors and thresholds. The
 * list-based IsOpeningToEvacuation finds the door's from-space and to-space among the given rooms
 * and fetches every staircase. It then delegates to the overload that applies the direction rules
 * in a fixed order.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 门的相关工具类
    /// </summary>
    public static class DoorUtils
    {

        /// <summary>
        /// 判断门是否是开向安全出口的（只作用于疏散门）
        /// </summary>
        /// <param name="door"></param>
        /// <param name="doors"></param>
        /// <param name="rooms"></param>
        /// <returns>true：门指向安全出口，false：门不指向安全出口</returns>
        public static bool IsOpeningToEvacuation(Door door, List<Door> doors,List<Space> rooms)
        {
            var staircases = StaircaseUtils.GetStaircase();
            var doorRooms = rooms.FindAll(o => door.ConnectToSpace(o));
            // If no room matches a side, that side is null and is passed on unchanged.
            var fromRoom = doorRooms.FirstOrDefault(o => door.IsFromSpace(o));
            var toRoom = doorRooms.FirstOrDefault(o => door.IsToSpace(o));
            return IsOpeningToEvacuation(door, fromRoom, toRoom, doors,staircases);
        }
        public static bool IsOpeningToEvacuation(Door door,Space fromRoom,Space toRoom, List<Door> doors, List<Space> staircases)
        {
            // Suite entrance doors are decided by this check alone. A fire door passes. Any other
            // entrance door passes unless it opens from a staircase entrance.
            if (SuiteTypeUtils.GetEntranceDoors().Contains(door))
            {
                // 如果是防火门或者门不是从楼梯间前室开启的
                return IsFireDoor(door) || !fromRoom.IsGivenSpace(SpaceCategory.StaircaseEntrance);
            }

            var roofStorey = StoreyUtils.GetRoofStorey();
            var firstStorey = StoreyUtils.GetFirstStorey();
            var checkFromRoom = fromRoom;
            var checkToRoom = toRoom;
            // 屋顶层楼梯间的门有可能是开向室外的，如果是开向室外的这里将toRoom还原回去
            if (door.IsOnStorey(roofStorey) || door.IsOnStorey(firstStorey))
            {
                // On the roof or first storey, the sides are swapped when either one is missing or
                // either one is a staircase. This lets a staircase door that opens outward there
                // be judged as if opening into the stair.
                if (checkFromRoom == null || checkToRoom == null
                    || checkFromRoom.IsGivenSpace(SpaceCategory.Staircase)
                    || checkToRoom.IsGivenSpace(SpaceCategory.Staircase))
                {
                    checkFromRoom = toRoom;
                    checkToRoom = fromRoom;
                }
            }

            // 门是从楼梯间开出的，不是有效的疏散
            if (checkFromRoom.IsGivenSpace(SpaceCategory.Staircase))
            {
                // Leaving a staircase is never a valid evacuation direction.
                return false;
            }

            // 门是开向前室的，要继续判断前室开向哪个房间，直到满足“从开向楼梯间的前室出发”
            if (checkToRoom.IsGivenSpace(SpaceCategory.StaircaseEntrance))
            {
                // 获取该前室的所有门
                var doorsInToRoom = doors.FindAll(d => d.IsToSpace(checkToRoom) || d.IsFromSpace(checkToRoom));
                // 前室门的另一侧是楼梯间，因此是有效的疏散
                return staircases.Any(st => doorsInToRoom.Any(d => d.ConnectToSpace(st)));
            }

            // 门是从前室开出的，且另一侧不是楼梯间，因此不是有效的疏散
            if (checkFromRoom.IsGivenSpace(SpaceCategory.StaircaseEntrance)
                && !checkToRoom.IsGivenSpace(SpaceCategory.Staircase))
            {
                // Leaving a staircase entrance toward anything other than a staircase is rejected.
                return false;
            }

            // Every remaining case passes, for example a door from a room into a corridor.
            return true;
        }


        /// <summary>
        /// 判断门是否在给定容器的上方
        /// 依据第一点在第二点的上方，则视为其在第二点上方算法
        /// </summary>
        /// <param name="door"></param>
        /// <param name="graEle"></param>
        /// <returns></returns>
        public static bool IsDoorHasUpperGraphicElement(Door door,GraphicElement graEle)
        {
            var boundingBox = door.GetBoundingBox();
            var graElePoint = graEle.StrLocation.ToPoint3d().Value;

            // 先确定在同一楼层
            if (StoreyUtils.IsSameStorey(graEle, door))
            {
                // The element's point must be at or above the door's top. For example, with a door
                // top at 2.1, a point at z 2.1 passes. The point is then tested against the
                // top-face outline, and points on the boundary count as above.
                if (boundingBox.Max.Z <= graElePoint.Z)
                {
                    var points = boundingBox.GetTopSurfacePoints();
                    // 需要判断是否在门图元在顶平面内或者在顶平面的边界上
                    if (graElePoint.IsPointInPolygon(points) || graElePoint.IsPointOnPolygon(points))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// 是否为平开门
        /// </summary>
        /// <param name="door"></param>
        /// <returns></returns>
        public static bool IsSwingDoor(this Door door)
        {
            return door.DoorCategory == DoorCategory.Swing;
        }

        /// <summary>
        /// 是否为具有防火性能的门
        /// </summary>
        /// <param name="door"></param>
        /// <returns></returns>
        public static bool IsFireDoor(Door door)
        {
            // Any fire-proof level other than NonFirepro counts as a fire door.
            return door.FireProofLevel != EnumFireProofLevel.NonFirepro;
        }
        /// <summary>
        /// 是否带门槛
        /// </summary>
        /// <param name="door"></param>
        /// <param name="minHeight"></param>
        /// <returns></returns>
        public static bool HasThreshold(this Door door,double minHeight = 0)
        {
            // Either the explicit flag is set or the bottom height is strictly above minHeight.
            // With the default of 0, any positive bottom height counts as a threshold.
            return door.HasThreshold || door.BottomHeight.IsGreater(minHeight);
        }
    }
}
