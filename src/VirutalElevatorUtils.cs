/*
 * Builds and caches virtual elevators from the global model data. Elevator rooms are grouped by
 * overlapping plan bounding boxes. Each group is given the first matching Elevator and every
 * opening and door of its rooms, plus the room on the far side of each as a lift hall.
 * GetVirtualElevator fills a static list once and returns that same list on later calls until
 * Destory clears it.
 */
using Newtonsoft.Json;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;
namespace FENBEVO.IDBAlgorithm
{
    public class VirutalElevatorUtils : GlobalDataFilter
    {
        /// <summary>
        /// Static cache shared by all callers. It is null until the first GetVirtualElevator call
        /// and again after Destory.
        /// </summary>
        private static List<VirtualElevator> VirtualElevators;
        /// <summary>
        /// Clears and drops the cache so the next GetVirtualElevator call rebuilds from the current
        /// data.
        /// </summary>
        public static void Destory()
        {
            if (VirtualElevators != null)
            {
                VirtualElevators.Clear();
                VirtualElevators = null;
            }
        }
        /// <summary>
        /// Each group is keyed by the bounding box of its first room. That key is never enlarged,
        /// so a later room is compared only with that first box.
        /// </summary>
        public static Dictionary<BoundingBox2d, List<Space>> GetElevatorRoomGroup(List<Space> elevatorRooms)
        {
            var boolDic = new Dictionary<BoundingBox2d, List<Space>>();
            foreach (var room in elevatorRooms)
            {
                var bd = IDBGeometryUtils.GetBoundingBox2d(room);
                bool flag = false;
                foreach (var item in boolDic)
                {
                    var k = item.Key;
                    // The room joins the first existing group whose key box it is not outside, and
                    // the break stops it from joining a second group.
                    if (!k.IsOut(bd))
                    {
                        boolDic[k].Add(room);
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    // No existing box overlapped, so the room starts a new group keyed by its own
                    // box.
                    boolDic.Add(bd, new List<Space> { room });
                }
            }
            return boolDic;
        }
        public static List<VirtualElevator> GetVirtualElevator()
        {
            if (VirtualElevators != null)
            {
                return VirtualElevators;
            }
            // The cache is assigned before it is filled, so the same list object is returned on
            // later calls.
            VirtualElevators = new List<VirtualElevator>();
            var boolDic = GetElevatorRoomGroup(CheckUtils.GetAllElevatorRoom());
            var doors = _data.Get<Door>();
            var rooms = _data.GetRooms();
            var openings = _data.Get<Opening>();
            var elevators =_data.Get<Elevator>() ;
            foreach (var elevatorRoomGroup in boolDic.Values)
            {
                VirtualElevator virtualElevator = new VirtualElevator
                {
                    ElevatorRooms = elevatorRoomGroup,
                    Opening = new List<IDBObject>(),
                    LiftHalls = new List<Space>(),
                };
                // Picks the first elevator whose RoomId is the id of any room in the group. If
                // none matches, Elevator stays unset.
                var elevator = elevators.FirstOrDefault(x => x.RoomId.HasValue && elevatorRoomGroup.Any(y => y.Id == x.RoomId.Value));
                if (elevator != null)
                {
                    virtualElevator.Elevator = elevator;
                }
                //电梯候梯厅出入口等配置信息
                foreach (var elevatorRoom in elevatorRoomGroup)
                {
                    //电梯配置的出入口
                    var tmpOpenings = CheckUtils.GetOpening(elevatorRoom);
                    foreach (var tmpOpening in tmpOpenings)
                    {
                        virtualElevator.Opening.Add(tmpOpening);
                        // The hall is the first room of the opening that is not the elevator room
                        // itself. An opening with no other room adds no hall.
                        var hall = RoomUtils.GetOpeningRoomIds(tmpOpening, _data).FirstOrDefault(x => x.Id != elevatorRoom.Id);
                        if (hall != null)
                        {
                            virtualElevator.LiftHalls.Add(hall);
                        }
                    }
                    //电梯配置的门
                    var doors_ = doors.FindAll(x => x.ConnectToSpace(elevatorRoom));
                    // Doors are handled like openings. A hall reached through several doors or
                    // openings is added once for each of them.
                    foreach (var d in doors_)
                    {
                        virtualElevator.Opening.Add(d);
                        // Scans all rooms for the ones this door connects, then skips the elevator
                        // room to get the hall.
                        var hall = rooms.FindAll(x => d.ConnectToSpace(x))
                            .FirstOrDefault(x => x.Id != elevatorRoom.Id);
                        if (hall != null)
                        {
                            virtualElevator.LiftHalls.Add(hall);
                        }
                    }
                }
                VirtualElevators.Add(virtualElevator);
            }
            return VirtualElevators;
        }
    }
}
