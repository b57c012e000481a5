namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.GeomAlgoWrapper;
    using System;

    /// <summary>
    /// Vector2d 的扩展方法
    /// </summary>
    public static class Vector2dUtils
    {
        /// <summary>
        /// 绕 Z 轴旋转角度
        /// </summary>
        ///
        /// <param name="vec">向量</param>
        /// <param name="angle">角度</param>
        /// <returns>绕 Z 轴旋转角度</returns>
        public static Vector2d Rotate(this Vector2d vec, double angle)
        {
            // Standard counter-clockwise rotation about the origin; angle is in radians because
            // Math.Cos and Math.Sin take radians.
            var x = vec.X * Math.Cos(angle) - vec.Y * Math.Sin(angle);
            var y = vec.X * Math.Sin(angle) + vec.Y * Math.Cos(angle);
            return new Vector2d(x, y);
        }
    }
}
