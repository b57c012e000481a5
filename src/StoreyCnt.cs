/*
 * Holds one elevator stop as plain public fields: the storey it belongs to, its id and its 2D
 * position, all assigned once by the constructor.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class StoreyCnt
    {
        /// <summary>
        /// 楼层对象
        /// </summary>
        public Storey storey;
        /// <summary>
        /// 对应IElevatorPointModel的Id
        /// </summary>
        public long id;
        /// <summary>
        /// 电梯楼层点的坐标
        /// </summary>
        public Point2d pt;
        public StoreyCnt(long id, Point2d pt, Storey storey)
        {
            this.storey = storey;
            this.id = id;
            this.pt = pt;
        }
    }
}
