/*
 * Provides measurements on axis-aligned and minimum (oriented) 2d boxes. It gives a signed
 * projection onto a box diagonal, the shortest vertex-to-edge segment between two boxes, and the
 * shortest or longest projection of box vertices along a direction from given points. It also
 * tests whether a point lies inside an oriented box.
 */
using System;
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public static class BoundingBox2dUtils
    {
        /// <summary>
        /// positive picks the Min→Max diagonal, otherwise the one from (Max.X, Min.Y) to (Min.X,
        /// Max.Y). The result projects cur−p onto the direction end→cur. Example: box (0,0)-(4,3),
        /// positive, p=(4,0): v1=(-4,-3), v2=(-4,0), dot 16, divided by 5 gives 3.2. A diagonal
        /// shorter than 1e-06 throws.
        /// </summary>
        public static double SignDistance2Diagonal(this BoundingBox2d boundingBox, Point2d p, bool positive)
        {
            Point2d cur = boundingBox.Min, end = boundingBox.Max;
            if (!positive)
            {
                cur = new Point2d(end.X, cur.Y);
                end = new Point2d(boundingBox.Min.X, end.Y);
            }

            var len = cur.Distance(end);
            if (len < 1e-06)
            {
                throw new ArgumentException("XDB2DBoundingBox invalid");
            }
            var v1 = new Vector2d(end, cur);
            var v2 = new Vector2d(p, cur);
            return v1.Dot(v2) / len;
        }

        /// <summary>
        /// Measures every edge of each box against every vertex of the other, only vertex-to-edge
        /// pairs, and returns the segment from the vertex to its nearest edge point with the
        /// smallest distance; null when no extremum is found.
        /// </summary>
        public static Segment2d GetMinSeg(this MinBoundingBox2d box1, MinBoundingBox2d box2)
        {
            double dMin = double.MaxValue;
            Segment2d ret = null;
            foreach (var seg in box1.GetEdges())
            {
                var t = new Extrema2dPoint2Curve(seg);
                foreach (var pt in box2.GetVertices())
                {
                    t.Perform(pt);
                    if (t.NbExt() != 0)
                    {
                        var tempDist = t.Distance(0);
                        if (tempDist < dMin)
                        {
                            dMin = tempDist;
                            ret = new Segment2d(pt, t.Point(0));
                        }
                    }
                }
            }

            foreach (var seg in box2.GetEdges())
            {
                var t = new Extrema2dPoint2Curve(seg);
                foreach (var pt in box1.GetVertices())
                {
                    t.Perform(pt);
                    if (t.NbExt() != 0)
                    {
                        var tempDist = t.Distance(0);
                        if (tempDist < dMin)
                        {
                            dMin = tempDist;
                            ret = new Segment2d(pt, t.Point(0));
                        }
                    }
                }
            }

            return ret;
        }

        public static Segment2d GetMinSeg(this MinBoundingBox2d box, Point2d pt, Vector2d dir)
        {
            // Normalizing makes each dot product below a signed length along dir.
            dir.Normalize();
            double min = double.MaxValue;
            Segment2d ret = null;
            // Keeps the vertex with the smallest absolute projection and returns a segment from pt
            // along dir by that signed amount. Example: pt (0,0), dir (1,0), vertex x values 2, 5,
            // -1 give a segment to (-1,0).
            foreach (var p in box.GetVertices())
            {
                var e = new Vector2d(pt, p);
                var tempDist = e.Dot(dir);
                if (Math.Abs(tempDist) < min)
                {
                    min = Math.Abs(tempDist);
                    var end = pt.Translated(dir * tempDist);
                    ret = new Segment2d(pt, end);
                }
            }

            return ret;
        }

        /// <summary>
        /// Picks the shortest of the per-point segments; null entries are skipped and an empty list
        /// yields null.
        /// </summary>
        public static Segment2d GetMinSeg(MinBoundingBox2d box, List<Point2d> pts, Vector2d dir)
        {
            double min = double.MaxValue;
            Segment2d ret = null;
            foreach (var pt in pts)
            {
                var seg = GetMinSeg(box, pt, dir);
                if (seg != null && seg.GetLength() < min)
                {
                    min = seg.GetLength();
                    ret = seg;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same as the single-point GetMinSeg but keeps the largest absolute projection, and dir is
        /// used without normalizing.
        /// </summary>
        public static Segment2d GetMaxSeg(MinBoundingBox2d box, Point2d pt, Vector2d dir)
        {
            double max = double.MinValue;
            Segment2d ret = null;
            foreach (var p in box.GetVertices())
            {
                var e = new Vector2d(pt, p);
                var tempDist = e.Dot(dir);
                if (Math.Abs(tempDist) > max)
                {
                    max = Math.Abs(tempDist);
                    var end = pt.Translated(dir * tempDist);
                    ret = new Segment2d(pt, end);
                }
            }

            return ret;
        }

        /// <summary>
        /// Picks the longest of the per-point segments from GetMaxSeg; an empty list yields null.
        /// </summary>
        public static Segment2d GetMaxSeg(MinBoundingBox2d box, List<Point2d> pts, Vector2d dir)
        {
            double max = double.MinValue;
            Segment2d ret = null;
            foreach (var pt in pts)
            {
                var seg = GetMaxSeg(box, pt, dir);
                if (seg != null && seg.GetLength() > max)
                {
                    max = seg.GetLength();
                    ret = seg;
                }
            }

            return ret;
        }

        /// <summary>
        /// Projects the offset from the center onto both box axes and compares with ULength and
        /// VLength as half extents. The U test is a plain comparison, while the V test allows
        /// 1e-06.
        /// </summary>
        public static bool IsPointInside(this MinBoundingBox2d box, Point2d pt)
        {
            var e = new Vector2d(box.Center, pt);
            if (Math.Abs(e.Dot(box.UAxis)) > box.ULength)
            {
                return false;
            }
            return Math.Abs(e.Dot(box.VAxis)).IsNotGreater(box.VLength,1e-06);
        }
    }
}
