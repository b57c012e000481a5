/*
 * Small extensions for 2D points: conversion to a vector or a 3D point, equality within tolerance,
 * an on-segment test and a list membership check.
 */
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public static class Point2dUtils
    {
        public static Vector2d ToVector(this Point2d pt)
        {
            return new Vector2d(pt.X, pt.Y);
        }

        public static Point3d To3d(this Point2d pt, double z = 0)
        {
            return new Point3d(pt.X, pt.Y, z);
        }

        public static bool IsAlmostEqualTo(this Point2d pt1, Point2d pt2, double tolerance = MathConst.Tolerance)
        {
            return pt1.IsEqual(pt2, tolerance);
        }

        /// <summary>
        /// 判断点是否在线段上 
        /// </summary>
        public static bool IsPointOnSegment(this Point2d point, Point2d startPoint, Point2d endPoint, double tolerance = MathConst.Tolerance)
        {
            // The point counts as on the segment when its distances to both ends add up to the
            // segment length within tolerance. Example: ends (0,0) and (4,0) with point (2,1) give
            // 2.236 + 2.236 = 4.47, not 4, so the result is false.
            var length = startPoint.Distance(endPoint);
            var length1 = point.Distance(startPoint);
            var length2 = point.Distance(endPoint);
            return (length1 + length2).IsEqual(length, tolerance);
        }

        /// <summary>
        /// 判断点是否在线段上
        /// </summary>
        public static bool IsPointOnSegment(this Point2d point, ICurve2d segment2D, double tolerance = MathConst.Tolerance)
        {
            // Uses only the curve's start and end points, so the test is against the straight
            // chord between them.
            return IsPointOnSegment(point, segment2D.GetStartPoint(), segment2D.GetEndPoint(), tolerance);
        }

        public static bool Contains(List<Point2d> pt2ds, Point2d pt2d)
        {
            // Scans the list in order with the default tolerance; an empty list gives false.
            return pt2ds.Any(o => o.IsAlmostEqualTo(pt2d));
        }
    }
}
