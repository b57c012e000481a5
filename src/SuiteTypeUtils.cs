using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 户型算法类
    /// </summary>
    public class SuiteTypeUtils : GlobalDataFilter
    {
        /// <summary>
        /// 户型的入户门集合
        /// </summary>
        private static List<Door> entranceDoors;

        /// <summary>
        /// 通过引用计数控制内存释放
        /// </summary>
        public static void Destory()
        {
            if (entranceDoors != null)
            {
                entranceDoors.Clear();
                entranceDoors = null;
            }
        }

        /// <summary>
        /// 得到方案里的所有入户门
        /// </summary>
        /// <returns></returns>
        public static List<Door> GetEntranceDoors()
        {
            if (entranceDoors != null)
            {
                return entranceDoors;
            }
            entranceDoors = new List<Door>();
            var suiteTypes = _data.GetSpaces(SpaceCategory.SuiteType);
            foreach (var s in suiteTypes)
            {
                var doors = GetEntranceDoor(s);
                foreach (var d in doors)
                {
                    // A door on the boundary of two suites is listed only once.
                    if (!entranceDoors.Contains(d))
                    {
                        entranceDoors.Add(d);
                    }
                }
            }
            //如果一个户型都没有
            if (!suiteTypes.Any())
            {
                // With no suite types at all, evacuation doors that have valid rooms on both sides
                // stand in for entrance doors.
                entranceDoors = CheckUtils.GetEvacuationDoors().FindAll(x => x.RoomIdBothValid());
            }
            return entranceDoors;
        }

        /// <summary>
        /// 得到某户型的入户门
        /// </summary>
        /// <param name="suiteType"></param>
        /// <returns></returns>
        public static List<Door> GetEntranceDoor(Space suiteType)
        {
            var allDoors = _data.Get<Door>();
            var doors = allDoors.FindAll(x => StoreyUtils.IsSameStorey(x, suiteType));
            var roomBoundaries = JsonConverter.ConvertJsonToBoundaryLoops2d(suiteType.BoundaryLoops);
            // Doors within 300 of the suite boundary on the same storey count, in model units.
            return doors.FindAll(x => CheckUtils.BesideBoundaryLoop2d(roomBoundaries, x, 300));
        }

        /// <summary>
        /// 得到方案里的所有复式户型
        /// </summary>
        /// <returns></returns>
        public static List<DuplexSuite> GetDuplexSuite(List<Space> allRooms, List<Space> suiteTypes)
        {
            var sameSuiteTypeName = new Dictionary<string, List<Space>>();
            foreach (var room in suiteTypes)
            {
                var tmp = room.Name.Split('-');
                // Names without '-' are never grouped. For names such as "A-1" and "A-2", the part
                // before the first '-' is the group key.
                if (tmp.Length == 1) { continue; }
                var suiteTypeName = tmp[0];
                sameSuiteTypeName.AddToDict(suiteTypeName, room);
            }
            var duplexSuites = new List<DuplexSuite>();
            foreach (var suiteTypeName in sameSuiteTypeName.Keys)
            {
                var roomList = sameSuiteTypeName[suiteTypeName];
                // A group needs at least two suite types to count as duplex.
                if (roomList.Count == 1) { continue; }
                var suiteRooms = new List<Space>();
                foreach (var room in allRooms)
                {
                    // A room is added once even if it lies in several suite types of the group.
                    if (roomList.Any(x => SpaceUtils.IsInSpace(room, x, true)))
                    {
                        suiteRooms.Add(room);
                    }
                }
                DuplexSuite suite = new DuplexSuite()
                {
                    Name = suiteTypeName,
                    SuiteTypes = roomList,
                    Rooms = suiteRooms,
                };
                duplexSuites.Add(suite);
            }
            return duplexSuites;
        }

        public static bool IsInPublicArea(GraphicElement obj)
        {
            // An element outside every suite type counts as public.
            return GetSuiteType(obj) == null;
        }

        public static string GetSuiteTypeName(Space suitType)
        {
            if (suitType == null) { return "未知"; }
            return suitType.Name;
        }

        /// <summary>
        /// 得到某物体所在的户型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Space GetSuiteType(GraphicElement obj)
        {
            foreach (Space suite in _data.GetSpaces(SpaceCategory.SuiteType))
            {
                // The first matching suite type is returned, in the order the data gives them.
                if (SpaceUtils.IsInSpace(obj, suite, true))
                {
                    return suite;
                }
            }
            return null;
        }
    }
}
