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
        /// The hash is constant because Equals uses tolerance, so nearly equal points must
        /// share a hash for a hash set to treat them as one.
        /// </summary>
        public int GetHashCode(Point2d obj)
        {
            return 0;
        }
    }
}
