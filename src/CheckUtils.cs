/*
 * Helpers for building-model checks that classify doors, windows and other side elements as
 * leading outside, collect safety exits and evacuation doors, compare sizes against limits with a
 * tolerance, test whether an element lies near a 2D boundary loop, and build wall-to-space lookup
 * maps. Every query reads model objects through the inherited `_data` store, so results depend on
 * whatever model it currently holds. The "outside" tests first branch on the software recorded in
 * the model's `IDBInformation`, then fall back on space categories. Safety-door collection
 * combines first-storey doors that lead outside with the entrance doors of staircases or front
 * rooms on the other storeys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Extensions;
namespace FENBEVO.IDBAlgorithm
{
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// Registers entity extensions from both the default-extension assembly and the executing
        /// assembly, and returns a new provider on every call.
        /// </summary>
        public static DataModelProvider GetDataModelProvider()
        {
            return DataModelProvider.CreateInstanceWithExtensionAssemblies(
                typeof(DefaultEntityExtensionProvider).Assembly,             // 默认格式扩展
                Assembly.GetExecutingAssembly());                            // 当前项目代码中进行的格式扩展
        }
        public static bool IsFromAutoCAD()
        {
            // Only the first `IDBInformation` record is consulted; a model without one is treated
            // as not coming from the software named in the test.
            IDBInformation iDBInformation = _data.Get<IDBInformation>().FirstOrDefault();
            return iDBInformation != null && iDBInformation.SoftwareName.Contains("AutoCAD");
        }
        /// <summary>
        /// How "outside" is detected depends on the data source: for the named software, an element
        /// counts as outside when its two room ids are not both valid; for any other source, the
        /// `IsShell` flag decides. Otherwise the element is still outside when it adjoins a stilt
        /// or semi-basement space, or a room whose name contains the fixed marker text.
        /// </summary>
        public static bool IsOutside(RoomSideGraphicElement element)
        {
            if (IsFromAutoCAD())
            {
                if (!element.RoomIdBothValid())
                {
                    return true;
                }
            }
            else
            {
                if (element.IsShell)
                {
                    return true;
                }
            }
            // This list is rebuilt on every call, and `GetOutsideDoor` and `GetOutsideWindow` call
            // this once per element.
            List<Space> openOutside = new List<Space>();
            openOutside.AddRange(_data.GetSpaces(SpaceCategory.Stilt, SpaceCategory.SemiBasement));
            openOutside.AddRange(_data.GetRooms().FindAll(r => r.Name.Contains("架空")));
            return element.ConnectToSpaces(openOutside);
        }
        public static List<Door> GetOutsideDoor()
        {
            return _data.Get<Door>().FindAll(d => IsOutside(d));
        }

        public static List<Window> GetOutsideWindow()
        {
            return _data.Get<Window>().FindAll(w => IsOutside(w));
        }

        /// <summary>
        /// Files the element under both its from-room and to-room ids, so a door between two rooms
        /// appears in both lists. Missing ids are skipped; for example, from 5 and to null files it
        /// under key 5 only.
        /// </summary>
        public static void AddOutsideElement(Dictionary<long, List<RoomSideGraphicElement>> geDic, RoomSideGraphicElement ge)
        {
            long? fromId = ge.FromRoomId;
            long? toId = ge.ToRoomId;
            if (fromId.HasValue)
            {
                DictUtils.AddToDict(geDic, fromId.Value, ge);
            }
            if (toId.HasValue)
            {
                DictUtils.AddToDict(geDic, toId.Value, ge);
            }
        }
        /// <summary>
        /// The test point is the bounding-box centre projected to 2D, or else the point parsed from
        /// `StrLocation`; when neither yields a point, the element is never reported as beside a
        /// loop.
        /// </summary>
        public static bool BesideBoundaryLoop2d(List<ICurve2d> boundaries, GraphicElement obj, double tolerance = 1)
        {
            BoundingBox3d bb = obj.GetBoundingBox();
            Point2d? point = null;
            if (bb != null)
            {
                point = Point3dUtils.To2d(bb.Center);
            }
            else
            {
                point = JsonConverter.ToPoint2d(obj.StrLocation);
            }

            if (point == null)
            {
                return false;
            }
            return BesideBoundaryLoop2d(boundaries, point.Value, tolerance);
        }

        /// <summary>
        /// True as soon as any single loop passes the per-loop test; an empty loop list gives
        /// false.
        /// </summary>
        public static bool BesideBoundaryLoop2d(List<List<ICurve2d>> loops, GraphicElement obj, double tolerance = 1)
        {
            return loops.Any(c => BesideBoundaryLoop2d(c, obj, tolerance));
        }

        /// <summary>
        /// Each curve gets its own point-to-curve extremum search, disposed after use. Curves with
        /// no extremum are skipped, and only the first extremum's distance is compared, strictly
        /// below the tolerance.
        /// </summary>
        public static bool BesideBoundaryLoop2d(List<ICurve2d> boundaries, Point2d pt, double tolerance = 1)
        {
            foreach (ICurve2d cur in boundaries)
            {
                using (Extrema2dPoint2Curve distance = new Extrema2dPoint2Curve(cur))
                {
                    distance.Perform(pt);
                    if (distance.NbExt() == 0)
                    {
                        continue;
                    }
                    if (distance.Distance(0) < tolerance)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The tolerance makes strict relations stricter and non-strict ones looser. For example,
        /// with dim 9.9999999 and limit 10, `LessThan` compares against 9.999999 and fails, while
        /// `LessThanOrEqualTo` compares against 10.000001 and passes. Any other option returns
        /// false.
        /// </summary>
        public static bool CheckDimension(double dim, double limit, RelationOption opt, double tolerance = 1E-6)
        {
            if (opt == RelationOption.LessThan)
            {
                return dim < limit - tolerance;
            }
            if (opt == RelationOption.GreaterThan)
            {
                return dim > limit + tolerance;
            }
            if (opt == RelationOption.EqualTo)
            {
                return Math.Abs(dim - limit) < tolerance;
            }
            if (opt == RelationOption.LessThanOrEqualTo)
            {
                return dim <= limit + tolerance;
            }
            if (opt == RelationOption.GreaterThanOrEqualTo)
            {
                return dim >= limit - tolerance;
            }
            return false;
        }

        public static List<GraphicElement> GetNearbyCurtainWall(Space s, IEnumerable<GraphicElement> curtainWalls)
        {
            List<GraphicElement> result = new List<GraphicElement>();
            List<List<ICurve2d>> roomBoundaryLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(s.BoundaryLoops);
            foreach (GraphicElement wall in curtainWalls)
            {
                // Uses a tolerance of 100, much wider than the default of 1 used elsewhere.
                if (BesideBoundaryLoop2d(roomBoundaryLoops, wall, 100))
                {
                    result.Add(wall);
                }
            }
            return result;
        }

        /// <summary>
        /// Works in two stages: the shell doors of the group win outright; only when there are none
        /// does it keep the group doors that share a space with a safety door. `findDoors` is
        /// always assigned, and is empty when the method returns false.
        /// </summary>
        public static bool FindEvacuationDoors(List<Door> groupDoors, List<Door> doors,
            IEnumerable<Space> rooms, out List<Door> findDoors)
        {
            // 找外壳构件
            findDoors = groupDoors.FindAll(x => x.IsShell);
            if (findDoors.Any())
            {
                return true;
            }
            List<Door> safetyDoors = GetSafetyDoors(doors, rooms);
            // 找与安全出口直接相通的构件
            findDoors = groupDoors.FindAll(x => DirectToSafetyDoor(x, safetyDoors));
            return findDoors.Any();
        }

        private static bool DirectToSafetyDoor(Door door, List<Door> safetyDoors)
        {
            return safetyDoors.Any(x => x.ConnectToSameSpace(door));
        }
        /// <summary>
        /// A door counts as a safety door when it connects to a staircase or front room in `rooms`,
        /// is a first-storey door that passes `IsOutside`, or connects to any entrance-hall space
        /// in the whole model.
        /// </summary>
        public static List<Door> GetSafetyDoors(List<Door> doors, IEnumerable<Space> rooms)
        {
            // 使用空间逻辑对象、凝聚得到的空间划分和元素的邻接关系，找相关空间，根据空间类别判断
            var stairRooms = rooms.Where(s => s.Is(SpaceCategory.Staircase) || s.Is(SpaceCategory.FrontRoom)).ToList();
            List<Space> entrances = _data.GetSpaces(SpaceCategory.EntranceHall);//大门厅
            Storey firstStorey = StoreyUtils.GetFirstStorey();
            return doors.FindAll(d => d.ConnectToSpaces(stairRooms) ||
                (d.IsOnStorey(firstStorey) && IsOutside(d)) ||
                d.ConnectToSpaces(entrances));
        }

        /// <summary>
        /// Open staircases above or below the first storey are added as exits themselves, alongside
        /// the doors.
        /// </summary>
        public static List<GraphicElement> GetSafetyExits(bool isForCount = false)
        {
            List<GraphicElement> result = new List<GraphicElement>();
            List<Door> saftyDoors = GetSafetyDoors(isForCount);
            result.AddRange(saftyDoors);
            Storey firstStorey = StoreyUtils.GetFirstStorey();//首层
            foreach (var staircase in _data.GetSpaces(SpaceCategory.Staircase))
            {
                if (!staircase.IsOnStorey(firstStorey) && StaircaseUtils.IsOpenStaircase(staircase))
                {
                    result.Add(staircase);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from first-storey doors that lead outside, dropping those touching no-evacuation
        /// rooms. For each staircase off the first storey, the outer doors of its front rooms are
        /// used (doors touching the front room but not the staircase), unless `isForCount` is set
        /// or there are no front rooms, in which case the staircase's own doors are used. A door
        /// touching two front rooms of one staircase is added twice.
        /// </summary>
        public static List<Door> GetSafetyDoors(bool isForCount = false)
        {
            List<Door> result = new List<Door>();
            List<Door> allDoors = _data.Get<Door>();

            List<Space> noEvacuationRooms = RoomUtils.GetNoEvacuationRooms();
            List<Door> firstStairDirectDoors = allDoors.FindAll(x =>
                IsFirstFloorEvacuationDoor(x) && !noEvacuationRooms.Any(er => x.ConnectToSpace(er)));
            result.AddRange(firstStairDirectDoors);

            // 遍历非首层楼梯，找到其出入口门
            Storey firstStorey = StoreyUtils.GetFirstStorey();
            foreach (Space staircase in _data.GetSpaces(SpaceCategory.Staircase))
            {
                if (!staircase.IsOnStorey(firstStorey))
                {
                    // 有前室时用前室的门判断
                    List<Space> frontRooms = FrontRoomUtils.GetFrontRooms(staircase);
                    if (!isForCount && frontRooms.Any())
                    {
                        foreach (Space frontRoom in frontRooms)
                        {
                            List<Door> frontDoors = allDoors.FindAll(x =>
                            x.ConnectToSpace(frontRoom) && !x.ConnectToSpace(staircase));
                            result.AddRange(frontDoors);
                        }
                    }
                    else
                    {
                        // 获取楼梯出入口门
                        List<Door> doorList = allDoors.FindAll(x => x.ConnectToSpace(staircase));
                        result.AddRange(doorList);
                    }
                }
            }

            // 过滤配电、机电
            List<Space> elevatorRooms = GetAllElevatorRoom();
            // Applied last, so it also removes first-storey doors that touch those room
            // categories.
            result = result.FindAll(x => !x.ConnectToSpaces(elevatorRooms));
            return result;
        }

        /// <summary>
        /// Same as `GetSafetyExits`, but with doors from the distance-oriented selection.
        /// </summary>
        public static List<GraphicElement> GetSafetyExitsForDistance()
        {
            List<GraphicElement> result = new List<GraphicElement>();
            List<Door> saftyDoors = GetSafetyDoorsForDistance();
            result.AddRange(saftyDoors);
            Storey firstStorey = StoreyUtils.GetFirstStorey();//首层
            foreach (var staircase in _data.GetSpaces(SpaceCategory.Staircase))
            {
                if (!staircase.IsOnStorey(firstStorey) && StaircaseUtils.IsOpenStaircase(staircase))
                {
                    result.Add(staircase);
                }
            }
            return result;
        }

        /// <summary>
        /// Differs from `GetSafetyDoors`: first-storey doors are not filtered by no-evacuation
        /// rooms, and the staircase's own doors are also used when it has exactly one front room
        /// and is a scissor staircase. Front-room doors exclude those touching no-evacuation rooms,
        /// and there is no final room-category filter.
        /// </summary>
        private static List<Door> GetSafetyDoorsForDistance()
        {
            List<Door> result = new List<Door>();
            List<Door> allDoors = _data.Get<Door>();
            result.AddRange(allDoors.FindAll(x => IsFirstFloorEvacuationDoor(x)));
            List<Space> noEvacuationRooms = RoomUtils.GetNoEvacuationRooms();
            // 遍历非首层楼梯，找到其出入口门
            Storey firstStorey = StoreyUtils.GetFirstStorey();
            foreach (Space staircase in _data.GetSpaces(SpaceCategory.Staircase))
            {
                if (!staircase.IsOnStorey(firstStorey))
                {
                    // 有前室时用前室的门判断
                    List<Space> frontRooms = FrontRoomUtils.GetFrontRooms(staircase);
                    // With two or more front rooms, a scissor staircase still goes through the
                    // front-room branch below.
                    if (!frontRooms.Any() || (frontRooms.Count == 1 && StaircaseUtils.IsScissorStaircases(staircase)))
                    {
                        // 获取楼梯出入口门
                        List<Door> doorList = allDoors.FindAll(x => x.ConnectToSpace(staircase));
                        result.AddRange(doorList);
                        continue;
                    }
                    foreach (Space frontRoom in frontRooms)
                    {
                        List<Door> frontDoors = allDoors.FindAll(x =>
                        x.ConnectToSpace(frontRoom) && !x.ConnectToSpace(staircase)
                        && noEvacuationRooms.All(ir => !x.ConnectToSpace(ir)));
                        result.AddRange(frontDoors);
                    }
                }
            }
            return result;
        }

        public static List<Door> GetEvacuationOutSideDoors(List<Door> doors, List<Space> spaces)
        {
            // Keeps only the doors from `GetEvacuationDoors` for which `IsDoorConnectOutside`
            // holds.
            return GetEvacuationDoors(doors, spaces).FindAll(x => IsDoorConnectOutside(x));
        }
        /// <summary>
        /// Looks up the first storey anew on every call, so filtering many doors repeats that
        /// lookup.
        /// </summary>
        public static bool IsFirstFloorEvacuationDoor(Door door)
        {
            Storey firstStorey = StoreyUtils.GetFirstStorey();
            if (!door.IsOnStorey(firstStorey))
            {
                return false;
            }

            return IsDoorConnectOutside(door);
        }

        /// <summary>
        /// Uses the same source-dependent test as `IsOutside`, but its fallback accepts only
        /// entrance-hall spaces, not stilt or semi-basement spaces or rooms with the marker name.
        /// </summary>
        public static bool IsDoorConnectOutside(Door door)
        {
            if (IsFromAutoCAD())
            {
                if (!door.RoomIdBothValid())
                {
                    return true;
                }
            }
            else
            {
                if (door.IsShell)
                {
                    return true;
                }
            }
            List<Space> entrances = _data.GetSpaces(SpaceCategory.EntranceHall);
            return door.ConnectToSpaces(entrances);
        }
        /// <summary>
        /// 获取有关联空间的安全出口，此处逻辑仅针对疏散门
        /// </summary>
        /// <param name="doors"></param>
        /// <param name="spaceGraph"></param>
        /// <returns></returns>
        public static List<Door> GetSafetyDoorsOfSpaceGraph(List<Door> doors, SpaceGraph spaceGraph, List<Space> spaces)
        {
            // First narrows to doors touching the graph; the staircases and front rooms are then
            // taken from the whole model, not from the graph.
            List<Door> ds = doors.FindAll(d => spaceGraph.ConnectToSpaceGraph(d));
            List<Space> stairs = _data.GetSpaces(SpaceCategory.Staircase);
            List<Space> frontRooms = _data.GetSpaces(SpaceCategory.FrontRoom);
            return ds.FindAll(d => d.ConnectToSpaces(stairs) || d.ConnectToSpaces(frontRooms));
        }
        /// <summary>
        /// 获取与目标空间关联的入口
        /// </summary>
        /// <param name="doors"></param>
        /// <param name="spaceGraph"></param>
        /// <param name="rooms"></param>
        /// <returns></returns>
        public static List<Door> GetEntranceDoorsOfSpaceGraph(List<Door> doors, SpaceGraph spaceGraph, List<Space> rooms)
        {
            List<Door> ds = doors.FindAll(d => spaceGraph.ConnectToSpaceGraph(d));
            // Target rooms come from the `rooms` argument, unlike the stair lookup above, which
            // reads the whole model.
            List<Space> targetRooms = rooms.FindAll(s => s.Is(SpaceCategory.CareRoom) || s.Is(SpaceCategory.BedroomAndLivingRoom));

            return ds.FindAll(d => d.ConnectToSpaces(targetRooms));
        }

        /// <summary>
        /// Builds from the wall-space relation records, mapping each wall id to the ids of its
        /// spaces. Records with no wall id are left out.
        /// </summary>
        public static Dictionary<long, List<long>> GetWallToSpaceDic()
        {
            Dictionary<long, List<long>> result = new Dictionary<long, List<long>>();
            foreach (var item in _data.Get<WallOfSpaceRelation>())
            {
                long? wallId = item.WallId;
                long spaceId = item.SpaceId;
                if (wallId.HasValue)
                {
                    DictUtils.AddToDict(result, wallId.Value, spaceId);
                }
            }
            return result;
        }

        /// <summary>
        /// The reverse map of `GetWallToSpaceDic`, built from the same records with the same rule
        /// for records without a wall id.
        /// </summary>
        public static Dictionary<long, List<long>> GetSpaceToWallDic()
        {
            Dictionary<long, List<long>> result = new Dictionary<long, List<long>>();
            foreach (var item in _data.Get<WallOfSpaceRelation>())
            {
                long? wallId = item.WallId;
                long spaceId = item.SpaceId;
                if (wallId.HasValue)
                {
                    DictUtils.AddToDict(result, spaceId, wallId.Value);
                }
            }
            return result;
        }

        public static List<Space> GetAllElevatorRoom()
        {
            return _data.GetRooms().FindAll(x => x.Is(SpaceCategory.MechanicalAndElectrical) ||
                                                 x.Is(SpaceCategory.PowerDistribution));
        }

        /// <summary>
        /// Rejects a space that is not a room by throwing `ArgumentException`. It then scans every
        /// opening in the model, keeping those whose related rooms, as returned by
        /// `RoomUtils.GetOpeningRoomIds`, contain this room object.
        /// </summary>
        public static List<Opening> GetOpening(Space room)
        {
            if (!room.IsRoom())
            {
                throw new ArgumentException("param of GetOpening(room) not room");
            }

            List<Opening> result = new List<Opening>();
            foreach (Opening opening in _data.Get<Opening>())
            {
                if (RoomUtils.GetOpeningRoomIds(opening, _data).Contains(room))
                {
                    result.Add(opening);
                }
            }
            return result;
        }
    }
}
