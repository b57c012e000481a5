/*
 * Tests whether a room-side element connects to at least one space in the list; an empty list
 * gives false.
 */
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    static class RoomSideGraphicElementExtend
    {
        public static bool ConnectToSpaces<T>(this RoomSideGraphicElement element, List<T> spaces) where T : Space
        {
            return spaces.Any(x => element.ConnectToSpace(x));
        }
    }

}
