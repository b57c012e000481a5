using System.Collections.Generic;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    // 虚拟电梯
    public class VirtualElevator
    {
        /// <summary>
        /// Fields are public and can be null until a caller fills them.
        /// </summary>
        public List<Space> ElevatorRooms;
        public List<Space> LiftHalls;
        public List<IDBObject> Opening;
        public Elevator Elevator;
    }
}
