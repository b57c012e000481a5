/*
 * Models a four-cornered 3D quadrilateral by storing its corners and building its four edge
 * segments from them once, in the constructor.
 */
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    // 倾斜矩形，底边Buttom和顶边Top有高程，左右两边Left, Right与Z轴平行
    public class InclinedRectangle3d
    {
        # region 属性
        public Segment3d Left { get; set; } // 左线
        public Segment3d Right { get; set; }// 右线
        public Segment3d Bottom { get; set; } // 下线
        public Segment3d Top { get; set; } // 上线
        public Point3d LBpt { get; set; } //左下端点
        public Point3d RBpt { get; set; } //右下端点
        public Point3d LTpt { get; set; } //左上端点
        public Point3d RTpt { get; set; } //右上端点
        # endregion

        # region 构造函数
        /// <summary>
        /// The arguments run left-bottom, right-bottom, left-top, right-top. Left and Right go
        /// bottom to top, Bottom and Top go left to right, and reassigning a corner later does not
        /// rebuild the edges.
        /// </summary>
        public InclinedRectangle3d(Point3d LB, Point3d RB, Point3d LT, Point3d RT)
        {
            LBpt = LB;
            RBpt = RB;
            LTpt = LT;
            RTpt = RT;
            Left = new Segment3d(LB,LT);
            Right = new Segment3d(RB,RT);
            Bottom = new Segment3d(LB,RB);
            Top = new Segment3d(LT,RT);
        }
        #endregion
    }
}
