namespace FENBEVO.IDBAlgorithm
{
    using System.Collections.Generic;
    using System;
    using FENBEVO.GeomAlgoWrapper;

    /// <summary>
    /// Vector2d 相等判断
    /// </summary>
    public class Vector2dComparer : IEqualityComparer<Vector2d>
    {
        /// <summary>
        /// 比较是否平行（不区分方向）
        /// </summary>
        ///
        /// <param name="vec">向量</param>
        /// <param name="other">另一向量</param>
        /// <returns>判断结果</returns>
        public bool Equals(Vector2d vec, Vector2d other)
        {
            // The dot product is divided by both lengths, so vectors of any length compare by
            // direction. For example, (1,0) and (-2,0) give 1 - |−2| / 2 = 0, so opposite
            // directions count as equal.
            var tol = 0.001;
            var value = 1 - Math.Abs(vec.Dot(other)) / (vec.Length * other.Length);
            return value.IsNotGreater(tol, 1e-6);
        }

        /// <summary>
        /// 获取 Hash 值
        /// </summary>
        ///
        /// <param name="obj">向量</param>
        /// <returns>Hash 值</returns>
        public int GetHashCode(Vector2d obj)
        {
            // The hash is taken from the unit vector's coordinates rounded to 3 decimals, with the
            // sign normalised so that v, -v and 2v, which Equals treats as equal, hash the same.
            obj.Normalize();
            var x = UnitUtils.RoundAwayFromZero(obj.X, 3);
            var y = UnitUtils.RoundAwayFromZero(obj.Y, 3);
            if (x < 0 || (x == 0 && y < 0))
            {
                x = -x;
                y = -y;
            }
            return x.GetHashCode() * y.GetHashCode() + x.GetHashCode() + y.GetHashCode();
        }
    }
}
