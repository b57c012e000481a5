/*
 * Represents an oriented rectangle by its center, two axis directions and the half-extents along
 * them. The constructor arranges for U to be the longer axis. GetVertices offsets the center by
 * plus or minus each half-extent, GetEdges joins those vertices in order into a closed loop, and
 * Length and Width double the half-extents.
 */
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 判断房间重叠
    /// </summary>
    public class MinBoundingBox2d
    {
        /// <summary>
        /// 中心点
        /// </summary>
        public Point2d Center { get; set; }

        /// <summary>
        /// u轴方向 长轴方向
        /// </summary>
        public Vector2d UAxis { get; set; }

        /// <summary>
        /// v轴方向 短轴方向
        /// </summary>
        public Vector2d VAxis { get; set; }

        /// <summary>
        /// u轴方向的长度
        /// </summary>
        public double ULength { get; set; }

        /// <summary>
        /// v轴方向的长度
        /// </summary>
        public double VLength { get; set; }


        /// <summary>
        /// 最小包围盒外接矩形的四个顶点
        /// </summary>
        public List<Point2d> GetVertices()
        {
            // The offsets equal the half-extents only for unit axes. Example: center (0,0), U
            // (1,0), V (0,1), ULength 3 and VLength 1 give (3,1), (3,-1), (-3,-1), (-3,1).
            var p1 = Center.Translated(UAxis * ULength + VAxis * VLength);
            var p2 = Center.Translated(UAxis * ULength + VAxis * -VLength);
            var p3 = Center.Translated(UAxis * -ULength + VAxis * -VLength);
            var p4 = Center.Translated(UAxis * -ULength + VAxis * VLength);
            return new List<Point2d>()
            {
                p1, p2, p3, p4
            };
        }

        /// <summary>
        /// 最小包围盒外接矩形的四个边
        /// </summary>
        public List<Segment2d> GetEdges()
        {
            // The first and third edges run along V, the second and fourth along U, and the last
            // edge closes back to vertex 0.
            var vertices = GetVertices();
            var s1 = new Segment2d(vertices[0], vertices[1]);
            var s2 = new Segment2d(vertices[1], vertices[2]);
            var s3 = new Segment2d(vertices[2], vertices[3]);
            var s4 = new Segment2d(vertices[3], vertices[0]);
            return new List<Segment2d>()
            {
                s1, s2, s3, s4
            };
        }

        /// <summary>
        /// The length comparison is strict, so equal lengths take the else branch and swap the
        /// axes. Setting the properties directly later skips this ordering.
        /// </summary>
        public MinBoundingBox2d(Point2d center, Vector2d uAxis, Vector2d vAxis,
            double uLength, double vLength)
        {
            Center = center;
            //需要做调整，保障ULength为较长轴，VLength为较短轴
            if (uLength > vLength)
            {
                UAxis = uAxis;
                VAxis = vAxis;
                ULength = uLength; //长轴
                VLength = vLength; //短轴
            }
            else
            {
                UAxis = vAxis;
                VAxis = uAxis;
                ULength = vLength; //长轴
                VLength = uLength; //短轴
            }
        }


        /// <summary>
        /// 长度
        /// </summary>
        /// <returns></returns>
        public double Length()
        {
            // ULength is a half-extent, so ULength 3 gives a length of 6.
            return ULength * 2;
        }

        /// <summary>
        /// 宽度
        /// </summary>
        /// <returns></returns>
        public double Width()
        {
            return VLength * 2;
        }
    }
}
