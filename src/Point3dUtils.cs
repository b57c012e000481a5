/*
 * Extensions for 3D points: conversion to a vector, a 2D point or the IDBCommon Point type,
 * equality within tolerance, and the same distance-sum on-segment test as the 2D version, applied
 * in three dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public static class Point3dUtils
    {
        public static Vector3d ToVector(this Point3d pt)
        {
            return new Vector3d(pt.X, pt.Y, pt.Z);
        }

        public static Point2d To2d(this Point3d pt)
        {
            return new Point2d(pt.X, pt.Y);
        }

        public static bool IsAlmostEqualTo(this Point3d pt1, Point3d pt2, double accuracy = MathConst.Tolerance)
        {
            return pt1.IsEqual(pt2, accuracy);
        }

        /// <summary>
        /// 判断点是否在线段上 
        /// </summary>
        public static bool IsPointOnSegment(this Point3d point, Point3d startPoint, Point3d endPoint, 
            double tolerance = MathConst.Tolerance)
        {
            // The distances from the point to both ends must sum to the segment length within
            // tolerance; any point off the straight segment makes the sum longer.
            var length = startPoint.Distance(endPoint);
            var length1 = point.Distance(startPoint);
            var length2 = point.Distance(endPoint);
            return (Math.Abs(length1 + length2)).IsEqual(length, tolerance);
        }

        public static Point ToIssuePoint(this Point3d pt)
        {
            return new Point(){ X = pt.X , Y = pt.Y, Z = pt.Z };
        }

        public static List<Point2d> To2ds(this List<Point3d> ptList)
        {
            // Drops Z from each point into a new list in the same order; an empty list gives an
            // empty list.
            return ptList.Select(x => x.To2d()).ToList();
        }
    }
}
