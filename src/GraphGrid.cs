/*
 * Generates candidate points on a grid over a region. An oriented minimum bounding box of the
 * boundary gives the grid steps. Two families of parallel lines are laid between opposite sides of
 * a four-segment frame, and their crossing points that fall inside the boundary surface are kept.
 * GetDetailRange builds such a frame around a center point for a finer local pass. Frames passed
 * in need four entries, where entries 0 and 2 are opposite sides and entries 1 and 3 are opposite
 * sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public class GraphGrid
    {
        /// <summary>
        /// 获取栅格的宽度和高度
        /// </summary>
        /// <param name="minBox"></param>
        /// <returns></returns>
        public static double[] GetGridLength(MinBoundingBox2d minBox)
        {
            List<Segment2d> edges = minBox.GetEdges();
            double edge1 = edges[0].GetLength();
            double edge2 = edges[1].GetLength();

            // 栅格宽度或高度不小于1米
            double wStep = Math.Max(Math.Floor(edge1 / 10), 1000);
            double hStep = Math.Max(Math.Floor(edge2 / 10), 1000);
            return new[] { wStep, hStep };
        }

        /// <summary>
        /// 获取空间边界最小包围盒
        /// </summary>
        /// <param name="bSurf2d"></param>
        /// <returns></returns>
        public static MinBoundingBox2d GetSpaceBoundaryOMBB(BoundarySurface2d bSurf2d)
        {
            return IDBGeometryUtils.ComputeOMBB(BoundarySurface2dUtils.GetVertices(bSurf2d, false));
        }

        /// <summary>
        /// 获取栅格化点列
        /// </summary>
        /// <param name="seg2ds"></param>
        /// <param name="boundary"></param>
        /// <param name="uGridLength"></param>
        /// <param name="vGridLength"></param>
        /// <returns></returns>
        public static List<Point2d> GetGridPts(List<Segment2d> seg2ds, BoundarySurface2d boundary, double uGridLength, double vGridLength)
        {
            // Crossing points outside the boundary surface are dropped, so a non-rectangular
            // region keeps only its interior grid points.
            return DevideGrids(seg2ds, uGridLength, vGridLength).FindAll(o => BoundarySurface2dUtils.IsPointInsideSurface(o, boundary));
        }

        /// <summary>
        /// 划分栅格点
        /// </summary>
        /// <param name="seg2ds"></param>
        /// <param name="uGridLength"></param>
        /// <param name="vGridLength"></param>
        /// <returns></returns>
        private static List<Point2d> DevideGrids(List<Segment2d> seg2ds, double uGridLength, double vGridLength)
        {
            // Sides 0 and 2 yield the lines spaced by uGridLength, and sides 1 and 3 yield the
            // lines spaced by vGridLength, so the two sets cross each other.
            List<Segment2d> segsU = SplitSegments(seg2ds[0], seg2ds[2], uGridLength);
            List<Segment2d> segsV = SplitSegments(seg2ds[1], seg2ds[3], vGridLength);

            List<Point2d> points = new List<Point2d>();
            List<Point2d> intersectPts;
            // When the intersection call reports false, the method returns an empty list.
            if (CurveUtils.GetCurve2dsIntersetPt2ds(segsU, segsV, out intersectPts))
            {
                points.AddRange(intersectPts);
            }

            return points;
        }

        /// <summary>
        /// 切分线段，返回平行线段
        /// </summary>
        /// <param name="seg1"></param>
        /// <param name="seg2"></param>
        /// <param name="gridLength"></param>
        /// <returns></returns>
        private static List<Segment2d> SplitSegments(Segment2d seg1, Segment2d seg2, double gridLength)
        {
            Vector2d tangent = LineUtils.UnitVector(seg1);
            // The number of interior lines is floor(length / gridLength). A length of 10 with a
            // step of 3 gives 3 lines, at offsets 3, 6 and 9.
            double splitNum = Math.Floor(seg1.GetLength() / gridLength);

            // With the sides running around the frame, seg1's start and seg2's end are the two
            // ends of one side, and seg1's end and seg2's start are the ends of the opposite side.
            Point2d pt1 = seg1.StartPoint;
            Point2d pt2 = seg2.EndPoint;

            List<Segment2d> ret = new List<Segment2d>();

            // Both bounding sides are always included, so even a side shorter than gridLength
            // yields two lines.
            ret.Add(new Segment2d(pt1, pt2));
            ret.Add(new Segment2d(seg1.EndPoint, seg2.StartPoint));

            for (int i = 0; i < splitNum; i++)
            {
                // Each step moves both ends by gridLength along seg1's unit direction, which keeps
                // the new line parallel to the first.
                pt1 = pt1.Translated(tangent * gridLength);
                pt2 = pt2.Translated(tangent * gridLength);
                ret.Add(new Segment2d(pt1, pt2));
            }

            return ret;
        }

        /// <summary>
        /// 获取细化范围的四条线段
        /// </summary>
        /// <param name="center"></param>
        /// <param name="uAxis"></param>
        /// <param name="vAxis"></param>
        /// <param name="uGridLength"></param>
        /// <param name="vGridLength"></param>
        /// <returns></returns>
        public static List<Segment2d> GetDetailRange(Point2d center, Vector2d uAxis, Vector2d vAxis, double uGridLength, double vGridLength)
        {
            // The corners lie vGridLength along uAxis and uGridLength along vAxis from center.
            // They are listed in cyclic order, so segments 0 and 2, and 1 and 3, are opposite, as
            // DevideGrids expects.
            Point2d pt1 = center.Translated(uAxis * vGridLength + vAxis * uGridLength);
            Point2d pt2 = center.Translated(uAxis * vGridLength + vAxis * -uGridLength);
            Point2d pt3 = center.Translated(uAxis * -vGridLength + vAxis * -uGridLength);
            Point2d pt4 = center.Translated(uAxis * -vGridLength + vAxis * uGridLength);
            Segment2d seg1 = new Segment2d(pt1, pt2);
            Segment2d seg2 = new Segment2d(pt2, pt3);
            Segment2d seg3 = new Segment2d(pt3, pt4);
            Segment2d seg4 = new Segment2d(pt4, pt1);
            return new List<Segment2d> { seg1, seg2, seg3, seg4 };
        }
    }
}
