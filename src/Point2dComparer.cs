using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public class Point2dComparer : IEqualityComparer<Point2d>
    {
        public bool Equals(Point2d pt, Point2d other)
        {
            return pt.X.IsEqual(other.X) &&
                   pt.Y.IsEqual(other.Y);
        }

        /// <summary>
        /// The hash uses exact coordinates while Equals uses tolerance, so nearly equal points can
        /// hash differently and a hash set may keep both.
        /// </summary>
        public int GetHashCode(Point2d obj)
        {
            return obj.X.GetHashCode() * obj.Y.GetHashCode()
                + obj.X.GetHashCode() + obj.Y.GetHashCode();
        }
    }
}
