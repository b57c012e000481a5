/*
 * Gets the most unfavourable evacuation path of a room by handing the room and its doors to
 * FindMUFPath.
 */
using System.Collections.Generic;
using FENBEVO.IDBModel.DataDefinition;

/**
 * @Brief 寻找最不利疏散路径
 */

namespace FENBEVO.IDBAlgorithm.Tools
{
    class FindMostUnfavorable
    {
        /// <summary>
        /// 得到最不利的疏散路径
        /// </summary>
        /// <param name="room"></param>
        /// <param name="doors"></param>
        /// <returns></returns>
        public static EvacuationPath? GetUnfavorableEvacuationPath(Space room, List<Door> doors)
        {
            FindMUFPath finder = new FindMUFPath(room, doors);
            // Door positions are taken at DoorLocation.VertexPoint. The result may be null.
            return finder.GetEvacuationPath(DoorLocation.VertexPoint);
        }
    }
}
