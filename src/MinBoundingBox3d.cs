/*
 * Extrudes a 2D oriented box vertically between two heights, keeping its horizontal axes and
 * half-extents and adding a Z axis with half the height. Vertices derives all eight corners from
 * the center, and GetOMBB2d projects the box back to 2D. MoveCenterTo moves the box without
 * changing its size or axes.
 */
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 判断房间重叠
    /// </summary>
    public class MinBoundingBox3d
    {
        /// <summary>
        /// 中心点
        /// </summary>
        public Point3d Center { get; private set; }

        /// <summary>
        /// u轴方向 长轴方向
        /// </summary>
        public Vector3d UAxis3d { get; private set; }

        /// <summary>
        /// v轴方向 短轴方向
        /// </summary>
        public Vector3d VAxis3d { get; private set; }

        /// <summary>
        /// z轴方向，高度方向
        /// </summary>
        public Vector3d ZAxis3d { get; private set; }

        /// <summary>
        /// u轴方向的长度, 长
        /// </summary>
        public double ULength { get; private set; }

        /// <summary>
        /// v轴方向的长度, 宽
        /// </summary>
        public double VLength { get; private set; }

        /// <summary>
        /// z轴方向的长度, 高
        /// </summary>
        public double ZLength { get; private set; }

        /// <summary>
        /// 移动中心
        /// </summary>
        /// <param name="location"></param>
        public void MoveCenterTo(Point3d location)
        {
            Center = location;
        }

        public Point3d[] Vertices()
        {
            var vertices = new Point3d[8];
            // Indices 0 to 3 form the bottom ring, in the same order as the 2D vertices; indices 4
            // to 7 repeat them raised by the full height, 2 * ZLength.
            vertices[0] = Center.Translated(UAxis3d * ULength + VAxis3d * VLength - ZAxis3d * ZLength);
            vertices[1] = Center.Translated(UAxis3d * ULength + VAxis3d * -VLength - ZAxis3d * ZLength);
            vertices[2] = Center.Translated(UAxis3d * -ULength + VAxis3d * -VLength - ZAxis3d * ZLength);
            vertices[3] = Center.Translated(UAxis3d * -ULength + VAxis3d * VLength - ZAxis3d * ZLength);
            for (var i = 4; i < 8; i++)
            {
                vertices[i] = vertices[i - 4].Translated(ZAxis3d * 2 * ZLength);
            }

            return vertices;
        }

        public MinBoundingBox2d GetOMBB2d()
        {
            // The 2D constructor orders the axes again, so when ULength equals VLength the
            // returned box has U and V exchanged.
            var uaxis = new Vector2d(UAxis3d.X, UAxis3d.Y);
            var vaxis = new Vector2d(VAxis3d.X, VAxis3d.Y);
            return new MinBoundingBox2d(Center.To2d(), uaxis, vaxis, ULength, VLength);
        }

        public MinBoundingBox3d(MinBoundingBox2d computOmbb2d, double minZ, double maxZ)
        {
            UAxis3d = new Vector3d(computOmbb2d.UAxis.X, computOmbb2d.UAxis.Y, 0);
            VAxis3d = new Vector3d(computOmbb2d.VAxis.X, computOmbb2d.VAxis.Y, 0);
            ZAxis3d = Vector3d.BasisZ;
            // Example: minZ 2 and maxZ 6 give ZLength 2 and raise the center to z 4, so the
            // corners sit at z 2 and z 6.
            ZLength = (maxZ - minZ) * 0.5;
            ULength = computOmbb2d.ULength;
            VLength = computOmbb2d.VLength;
            var centerPoint = computOmbb2d.Center.To3d();
            centerPoint = centerPoint.Translated(ZAxis3d * (maxZ + minZ) * 0.5);
            Center = centerPoint;
        }
    }
}
