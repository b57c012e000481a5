/*
 * Extension helpers for 2D and 3D segments: intersecting a line with a segment, measuring the
 * spacing between segments, moving between 2D and 3D by adding or dropping Z, and testing
 * directions. Most tests reduce segments to unit start-to-end vectors and compare them with the
 * shared 1E-6 tolerance.
 */
using System;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 线段的一些操作类.
    /// </summary>
    public static class LineUtils
    {
        public static Point2d? Cross(this Line2d line, Segment2d seg)
        {
            Point2d p1 = new Point2d(), p2 = new Point2d();
            double size = 1E+10;
            p1.X = line.Origin.X - line.Direction.X * size;
            p1.Y = line.Origin.Y - line.Direction.Y * size;
            p2.X = line.Origin.X + line.Direction.X * size;
            p2.Y = line.Origin.Y + line.Direction.Y * size;
            var line2 = new Segment2d(p1, p2);

            Geom2dIntCurve crossPtCurve = new Geom2dIntCurve();

            crossPtCurve.Perform(line2, seg);
            if (crossPtCurve.NbPoints() > 0)
            {
                return crossPtCurve.Point(0);
            }

            return null;
        }

        public static double ParallelDistance2d(this Segment3d seg1, Segment3d seg2)
        {
            // Drops Z from both segments first, so only the plan distance is measured.
            return ParallelDistance2d(To2d(seg1), To2d(seg2));
        }

        /// <summary>
        /// Rotates seg1's unit direction by 90 degrees and projects onto it the vector from seg1's
        /// start to seg2's start, which gives that start's perpendicular distance from seg1's line;
        /// seg2's direction is not used. Example: seg1 (0,0)-(10,0) and seg2 starting at (3,4) give
        /// normal (0,1), and (0,1) dot (3,4) = 4.
        /// </summary>
        public static double ParallelDistance2d(this Segment2d seg1, Segment2d seg2)
        {
            var direct = seg1.UnitVector();
            return Math.Abs(direct.Rotated(Math.PI / 2).Dot(new Vector2d(seg1.StartPoint, seg2.StartPoint)));
        }

        /// <summary>
        /// 二维线段扩充为三维线段
        /// </summary>
        /// <param name="seg1">二维线段</param>
        /// <param name="stpZ">起点Z</param>
        /// <param name="enpZ">终点Z</param>
        /// <returns>三维线段</returns>
        public static Segment3d To3d(this Segment2d seg1, double stpZ, double enpZ)
        {
            var stp = new Point3d(seg1.StartPoint.X, seg1.StartPoint.Y, stpZ);
            var enp = new Point3d(seg1.EndPoint.X, seg1.EndPoint.Y, enpZ);
            return new Segment3d(stp, enp);
        }

        /// <summary>
        /// 返回两线段向量的叉积
        /// </summary>
        public static double CrossProductOfSegment2d(Segment2d seg1, Segment2d seg2)
        {
            // Uses the start-to-end vectors without normalizing them, so the result scales with
            // the product of both segment lengths.
            var vec1 = new Vector2d(seg1.StartPoint, seg1.EndPoint);
            var vec2 = new Vector2d(seg2.StartPoint, seg2.EndPoint);
            return vec1.Crossed(vec2);
        }

        public static bool HasEndPoint(this Segment3d seg3d, Point3d point)
        {
            if (seg3d.StartPoint.IsEqual(point, MathConst.Tolerance))
            {
                return true;
            }

            if (seg3d.EndPoint.IsEqual(point, MathConst.Tolerance))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both ends get the same z, unlike the overload that takes separate start and end heights.
        /// </summary>
        public static Segment3d To3d(this Segment2d seg, double z = 0)
        {
            return new Segment3d(seg.StartPoint.To3d(z),
                seg.EndPoint.To3d(z));
        }

        public static Segment2d To2d(this Segment3d seg)
        {
            return new Segment2d(seg.StartPoint.To2d(),
                seg.EndPoint.To2d());
        }

        public static Vector2d UnitVector(this Segment2d seg)
        {
            var stp = seg.StartPoint;
            var enp = seg.EndPoint;
            var result = new Vector2d(stp, enp); //封装Vector2d类的方法
            result.Normalize();
            return result;
        }

        public static Vector3d UnitVector(this Segment3d seg)
        {
            var stp = seg.StartPoint;
            var enp = seg.EndPoint;
            var result = new Vector3d(stp, enp);
            result.Normalize();
            return result;
        }

        public static bool IsParallel(this Segment3d seg3d1, Segment3d seg3d2)
        {
            var direction = seg3d1.UnitVector();
            var direction2 = seg3d2.UnitVector();
            return direction.IsParallel(direction2, MathConst.Tolerance);
        }

        public static bool IsParallel(this Segment2d seg2d1, Segment2d seg2d2)
        {
            var direction = seg2d1.UnitVector();
            var direction2 = seg2d2.UnitVector();
            return direction.IsParallel(direction2, MathConst.Tolerance);
        }

        /// <summary>
        /// Tests for perpendicular segments: the dot product of the two unit directions must be
        /// within tolerance of zero. This is a different meaning from the single-segment IsVertical
        /// below.
        /// </summary>
        public static bool IsVertical(this Segment3d seg3d1, Segment3d seg3d2)
        {
            var direction = seg3d1.UnitVector();
            var direction2 = seg3d2.UnitVector();
            var crossProduct = direction.Dot(direction2);
            return (Math.Abs(crossProduct) <= MathConst.Tolerance);
        }

        /// <summary>
        /// 线段是否水平
        /// </summary>
        /// <param name="segment3d">线段</param>
        /// <returns>是否水平</returns>
        public static bool IsHorizontal(this Segment3d segment3d)
        {
            return segment3d.StartPoint.Z.IsEqual(segment3d.EndPoint.Z, MathConst.Tolerance);
        }

        /// <summary>
        /// 线段是否竖向
        /// </summary>
        /// <param name="segment3d">线段</param>
        /// <returns>是否竖向</returns>
        public static bool IsVertical(this Segment3d segment3d)
        {
            return segment3d.StartPoint.To2d().IsAlmostEqualTo(segment3d.EndPoint.To2d(),
                MathConst.Tolerance);
        }

        /// <summary>
        /// Returns the lower of the two endpoint heights, whichever end it is; GetTopZ returns the
        /// higher.
        /// </summary>
        public static double GetBottomZ(this Segment3d pipeSegment)
        {
            return Math.Min(pipeSegment.StartPoint.Z, pipeSegment.EndPoint.Z);
        }

        public static double GetTopZ(this Segment3d pipeSegment)
        {
            return Math.Max(pipeSegment.StartPoint.Z, pipeSegment.EndPoint.Z);
        }
    }
}
