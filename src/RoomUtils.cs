/*
 * Selects rooms and spaces from the shared model held in the inherited _data by matching room
 * names against fixed keyword lists, and finds the rooms on either side of a wall opening. Each
 * keyword list is one string joined by the "、" separator; GetAllRoomsWithStr splits it and keeps
 * rooms whose name contains a piece. GetNoEvacuationRooms merges several of these name lists with
 * category and elevator queries and removes repeats. The static methods read _data, so it must be
 * loaded before they are called.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Utils;

namespace FENBEVO.IDBAlgorithm
{
    public class RoomUtils : GlobalDataFilter
    {
        /// <summary>
        /// Keyword list for electrical rooms; each piece between "、" separators is matched as a
        /// substring of a room name, so a piece also matches longer names that contain it.
        /// </summary>
        private const string ElectricRoomStr = "开关房、高压房、低压房、变压器房、电房、控制室、电表间、机房";

        // ZGB178-2021 GB40031-2021去掉了"电气工程、电气竖井、电气井道、电井"，以下key车库引入时不能加入“电气”
        private const string ElectromagneticRoomStr = "变配电房、变压器房、高压房、低压房、专变电房、专用变电房、公变电房、公用变电房、开关房、配电房";
        private const string NoLivingRoomStr = "强电、弱电、电井、水、风、暖、表、公变、空腔";

        /// <summary>
        /// 居住用房
        /// </summary>
        private const string LivingRoomStr = "卧室、起居室、客厅";

        /// <summary>
        /// 通讯机房、电子计算机房
        /// </summary>
        private const string ComRoomStr = "通讯机房、通信机房、计算机房";

        /// <summary>
        /// 获取电气房间
        /// </summary>
        /// <returns></returns>
        public static List<Space> GetAllElectricRooms()
        {
            return GetAllRoomsWithStr(ElectricRoomStr);
        }

        /// <summary>
        /// 获取抗电磁房间
        /// </summary>
        /// <returns></returns>
        public static List<Space> GetAllElectromagneticRooms()
        {
            return GetAllRoomsWithStr(ElectromagneticRoomStr);
        }

        /// <summary>
        /// Splits roomStr on "、", dropping empty pieces, and keeps rooms from _data whose name
        /// contains at least one piece; with "卧室、起居室、客厅" a room named "主卧室" matches through "卧室".
        /// The result is a new list from FindAll, so _data's own room list is left unchanged.
        /// </summary>
        private static List<Space> GetAllRoomsWithStr(string roomStr)
        {
            char[] splitChar = { '、' };
            List<Space> spaces = _data.GetRooms();
            string[] splits = roomStr.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
            var res = spaces.FindAll(t =>
            {
                return splits.Any(str => { return t.Name.Contains(str) || t.Is(SpaceCategory.Janitor); });
            });
            return res;
        }

        /// <summary>
        /// 获取非居住房间，包括强弱电、电井、水暖风井等
        /// </summary>
        /// <returns></returns>
        public static List<Space> GetNoLivingRooms()
        {
            return GetAllRoomsWithStr(NoLivingRoomStr);
        }

        /// <summary>
        /// 获取居住用房，包括卧室、起居室等
        /// </summary>
        public static List<Space> GetAllLivingRooms()
        {
            return GetAllRoomsWithStr(LivingRoomStr);
        }

        /// <summary>
        /// 是否是通讯机房或电子计算机房（按名称）
        /// </summary>
        public static bool IsComRoom(Space room)
        {
            // Tests the name against each of the three keywords by substring, so a name such as
            // "主计算机房" also counts.
            return ComRoomStr.Split('、').Any(x => room.Name.Contains(x));
        }

        /// <summary>
        /// 获取非疏散房间，包括抗电磁、电梯井道机房、强弱电、水暖风井等
        /// </summary>
        /// <returns></returns>
        public static List<Space> GetNoEvacuationRooms()
        {
            // GB 50352-2019
            string noEvacStr = "公变、消控室、消防控制室";
            // Collects from five sources: non-living name matches, electromagnetic name matches,
            // elevator machine rooms, elevator-shaft spaces and the names in noEvacStr; a room
            // found by more than one source is added more than once here.
            List<Space> ret = new List<Space>();
            ret.AddRange(GetNoLivingRooms());
            ret.AddRange(GetAllElectromagneticRooms());
            ret.AddRange(CheckUtils.GetAllElevatorRoom());
            ret.AddRange(_data.GetSpaces(SpaceCategory.ElevatorSpace));
            ret.AddRange(GetAllRoomsWithStr(noEvacStr));
            // Distinct drops those repeated entries before the list is returned.
            return ret.Distinct().ToList();
        }

        /// <summary>
        /// 获取楼梯通往的room 包括大堂
        /// </summary>
        public static List<Space> GetStaircaseDoorToRooms()
        {
            // Combines front rooms, corridor spaces and rooms whose name contains "大堂"; no
            // duplicate removal is done, so a space returned by more than one source appears more
            // than once.
            List<Space> staircaseTos = new List<Space>();
            staircaseTos.AddRange(FrontRoomUtils.GetFrontRoom());
            staircaseTos.AddRange(_data.GetSpaces(SpaceCategory.Corridor));
            staircaseTos.AddRange(_data.GetRooms().FindAll(r => r.Name.Contains("大堂")));
            return staircaseTos;
        }

        /// <summary>
        /// 同width wall的line 求内外的房间
        /// </summary>
        /// <param name="opening"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<Space> GetOpeningRoomIds(Opening opening, IDataFilter data)
        {
            // Returns an empty list when the opening is null, has no host wall id, has no location
            // points, or its host wall is not found in data.
            List<Space> ret = new List<Space>();
            if (opening == null)
            {
                return ret;
            }

            if (opening.HostId == null)
            {
                return ret;
            }

            // Only the first location point is used as the opening's position in the edge tests
            // below.
            var ps = GraphicElement.ToLocationPoints(opening.StrLocation);
            if (ps.Count == 0)
            {
                return ret;
            }

            long wallId = opening.HostId.Value;
            Wall host = data.Get<Wall>().Find(c => c.Id == wallId);
            if (host == null)
            {
                return ret;
            }

            // Candidate rooms are only those linked to the host wall through WallOfSpaceRelation
            // records.
            var relations = data.Get<WallOfSpaceRelation>().FindAll(c => c.WallId == wallId);
            var rooms = data.GetRooms().FindAll(c => relations.Any(d => d.SpaceId == c.Id));
            // The wall thickness is the distance limit: a room edge farther from the opening point
            // than the wall is thick is treated as not facing this opening.
            var width = host.Thickness;
            var point = new XY(ps[0].X, ps[0].Y);
            foreach (var room in rooms)
            {
                // Only the first boundary loop is tested; rooms without any loop are skipped.
                var curves = room.GetBoundaryLoops();
                if (curves.Count == 0)
                {
                    continue;
                }

                bool b = false;
                foreach (var c in curves[0])
                {
                    // Each curve is reduced to the straight segment between its first two points;
                    // curves with fewer than two points are ignored.
                    var pnts = c.GetPoints();
                    if (pnts.Count > 1)
                    {
                        XY p1 = new XY(pnts[0].X, pnts[0].Y);
                        XY p2 = new XY(pnts[1].X, pnts[1].Y);
                        var line = new DirectedLineSegment(p1, p2);
                        // An edge matches when pNormal lies within width of the opening point and
                        // IsIn accepts it with tolerance 0.1; with a 200 thick wall and the point
                        // 100 from an edge, that edge matches if pNormal falls on it.
                        var pNormal = line.GetVerticalPnt(point);
                        if (pNormal.DistanceTo(point) > width || line.IsIn(pNormal, 0.1) == false)
                            continue;
                        // One matching edge is enough to add the room, so rooms on both faces of
                        // the wall can be returned.
                        b = true;
                        break;
                    }
                }

                if (b)
                {
                    ret.Add(room);
                }
            }

            return ret;
        }

        /// <summary>
        /// 获取某些构件所在的房间
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="room"></param>
        /// <param name="components"></param>
        /// <returns></returns>
        public static List<T> GetGraphicComponentsInRoom<T>(Space room, List<T> components)
            where T : GraphicComponent
        {
            // Keeps components whose RoomId equals the room's Id; FindAll returns a new list and
            // leaves the input list unchanged.
            return components.FindAll(o => o.RoomId == room.Id);
        }
    }
}
