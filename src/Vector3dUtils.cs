/*
 * Extension methods for Vector3d: rotation about the Z axis, projection onto a plane given by its
 * normal, and the angle between two vectors measured in that plane. It also converts a vector to
 * one with a replaced Z, to a 2D vector, or to a point.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.GeomAlgoWrapper;
    using System;
    using static FENBEVO.IDBAlgorithm.Point3dUtils;

    /// <summary>
    /// Vector3d 的扩展方法
    /// </summary>
    public static class Vector3dUtils
    {
        /// <summary>
        /// 绕 Z 轴旋转角度
        /// </summary>
        ///
        /// <param name="vec">向量</param>
        /// <param name="angle">角度</param>
        /// <returns>绕 Z 轴旋转角度</returns>
        public static Vector3d Rotate(this Vector3d vec, double angle)
        {
            // This is the standard rotation of X and Y by angle in radians, counter-clockwise seen
            // from +Z; Z is kept unchanged.
            var x = vec.X * Math.Cos(angle) - vec.Y * Math.Sin(angle);
            var y = vec.X * Math.Sin(angle) + vec.Y * Math.Cos(angle);
            return new Vector3d(x, y, vec.Z);
        }

        /// <summary>
        /// 与另一向量在平面内形成的角度
        /// </summary>
        ///
        /// <param name="vec1">向量</param>
        /// <param name="vec2">另一向量</param>
        /// <param name="normal">平面法向量</param>
        /// <returns>角度</returns>
        public static double AngleOnPlaneTo(this Vector3d vec1, Vector3d vec2, Vector3d normal)
        {
            var projVec1 = vec1.ProjectOnToPlane(normal);
            var projVec2 = vec2.ProjectOnToPlane(normal);
            return projVec1.Angle(projVec2);
        }

        /// <summary>
        /// 投影到某个平面
        /// </summary>
        ///
        /// <param name="vec">向量</param>
        /// <param name="normal">平面</param>
        /// <returns>投影结果</returns>
        public static Vector3d ProjectOnToPlane(this Vector3d vec, Vector3d normal)
        {
            // This removes the component along normal, and dividing by its squared length means
            // normal need not be a unit vector. For example, (1,2,3) with normal (0,0,2) gives dot
            // 6 and squared length 4, so subtracting (0,0,3) yields (1,2,0).
            return vec - normal * vec.Dot(normal) / Math.Pow(normal.Length, 2);
        }

        public static Vector3d NewZ(this Vector3d vec, double z = 0)
        {
            return new Vector3d(vec.X, vec.Y, z);
        }

        public static Vector2d To2d(this Vector3d vec)
        {
            return new Vector2d(vec.X, vec.Y);
        }

        public static Point3d ToPoint(this Vector3d vec)
        {
            return new Point3d(vec.X, vec.Y, vec.Z);
        }
    }
}
