/*
 * Derives the top face of an axis-aligned 3d box, at Z = Max.Z, as corner points, as points
 * halfway to the center, or as 2d edges.
 */
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public static class BoundingBox3dUtils
    {
        /// <summary>
        /// 获取当前包围盒顶部平面上四个点位
        /// </summary>
        public static List<Point3d> GetTopSurfacePoints(this BoundingBox3d boundingBox3d)
        {
            var max = boundingBox3d.Max;
            var min = boundingBox3d.Min;
            // Corners go around the rectangle: (min,min), (min,max), (max,max), (max,min).
            return new List<Point3d>()
            {
                new Point3d(min.X, min.Y, max.Z),
                new Point3d(min.X, max.Y, max.Z),
                new Point3d(max.X, max.Y, max.Z),
                new Point3d(max.X, min.Y, max.Z)
            };
        }

        /// <summary>
        /// 获取当前包围盒顶部平面上四个点位与中心点的中点
        /// </summary>
        public static List<Point3d> GetTopSurfaceMidPoints(this BoundingBox3d boundingBox3d)
        {
            var ret = new List<Point3d>();
            var center = boundingBox3d.Center;
            var topPoints = boundingBox3d.GetTopSurfacePoints();
            foreach (var p in topPoints)
            {
                // Each top corner moves halfway toward the box center, so the points sit at a
                // height midway between the center's Z and Max.Z.
                var m = p.Mid(center);
                ret.Add(m);
            }

            return ret;
        }

        /// <summary>
        /// 获取当前包围盒顶部平面上四条边界
        /// </summary>
        public static List<ICurve2d> GetTopSurfaceCurves(this BoundingBox3d boundingBox3d)
        {
            // Drops Z from the four corners and turns them, in corner order, into segments through
            // Point2dsToSegment2ds, cast to ICurve2d.
            var curve2dList = boundingBox3d.GetTopSurfacePoints().ConvertAll(o => o.To2d()).Point2dsToSegment2ds(true)
                .ConvertAll(p => (ICurve2d) p);
            return curve2dList;
        }
    }
}
