/*
 * Builds and queries planar regions with holes, chiefly by turning a space's JSON boundary loops
 * into one outer boundary and its holes, each made counter-clockwise. The result for each space id
 * is kept in a static dictionary until Destory drops it. Before the boundary tool runs, arcs in
 * each loop become chords and every loop is rebuilt as straight segments between consecutive start
 * points, with collinear neighbours merged. The remaining extension methods list a region's curves
 * and vertices, rebuild a region from points, and test points and segments against outer
 * boundaries and holes. They also find closest boundary points and offset regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using Math = System.Math;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 平面区域工具类
    /// </summary>
    public static class BoundarySurface2dUtils
    {
        // 空间外边界
        private static Dictionary<long,BoundarySurface2d> SpaceBoundaries;

        /// <summary>
        /// Dropping the dictionary makes later GetSpaceBoundary calls parse and build every
        /// boundary again; nothing happens if the cache was never created.
        /// </summary>
        public static void Destory()
        {
            if (SpaceBoundaries != null)
            {
                SpaceBoundaries.Clear();
                SpaceBoundaries = null;
            }
        }

        /// <summary>
        /// Replaces each curve with a straight segment from its start point to the next curve's
        /// start point, then closes from the last start back to the first, so arcs become chords.
        /// Example: curves starting at A, B, C give A→B, B→C, C→A. Needs at least one curve.
        /// </summary>
        private static BoundarySurface2d GetPerfectBoundarySurface2d(BoundarySurface2d sourceBoundarySurface2d)
        {
            GcBoundarySurface gcPerfectBoundarySurface = new GcBoundarySurface();
            var nbCurves = sourceBoundarySurface2d.NbCurves();
            // 处理非最后一个片段
            for (int i = 0; i < nbCurves - 1; i++)
            {
                ICurve2d tempCurve2d = sourceBoundarySurface2d.Curve(i);
                ICurve2d tempCurve2d_next = sourceBoundarySurface2d.Curve(i + 1);
                Segment2d tempSegment2dTo = new Segment2d(
                    tempCurve2d.GetStartPoint(),
                    tempCurve2d_next.GetStartPoint());
                gcPerfectBoundarySurface.AppendBoudary(tempSegment2dTo);
            }
            // 处理最后一个片段
            Segment2d tempSegment2dEnd = new Segment2d(
                sourceBoundarySurface2d.Curve(nbCurves - 1).GetStartPoint(),
                sourceBoundarySurface2d.Curve(0).GetStartPoint());
            gcPerfectBoundarySurface.AppendBoudary(tempSegment2dEnd);
            gcPerfectBoundarySurface.Perform();
            return gcPerfectBoundarySurface.OutBoundary();
        }

        /// <summary>
        /// Replaces every Arc2d in the list in place with its chord segments and keeps the loop
        /// order; i jumps past the inserted segments so they are not examined again.
        /// </summary>
        private static void BreakIntoSegments(List<ICurve2d> curves)
        {
            int i = 0;
            while (i < curves.Count)
            {
                if (curves[i] is Arc2d arc)
                {
                    var ls = BreakIntoSegments(arc);
                    curves.RemoveAt(i);
                    curves.InsertRange(i,ls);
                    i += ls.Count();
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        ///  以线段拟合弧线
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="stepAngle"> 分割的角度 一般选择 PI/6 </param>
        /// <returns></returns>
        private static List<Segment2d> BreakIntoSegments(Arc2d arc, double stepAngle = Math.PI / 6, double maxLength = 300.0)
        {
            var lineList = new List<Segment2d>();
            if (arc == null)
            {
                return lineList;
            }

            // Step count is at least 2π/stepAngle (12 for the default π/6) whatever the arc's
            // sweep, and grows when chords would exceed maxLength. Example: an arc of length 4000
            // gives max(12, 13.33), rounded up to 14 steps.
            var num = Math.Ceiling(Math.Max(2 * Math.PI / stepAngle, arc.GetLength() / maxLength));
            // Each chord sweeps an equal share of the central angle, e.g. a 90° arc in 12 steps
            // gives 7.5° per chord.
            var sphereAngle = arc.GetCentralAngle() / num;
            var wasClockwise = arc.IsClockwise();
            // A clockwise arc is reversed first, so stepping by a positive rotation from its start
            // follows the arc.
            if (wasClockwise)
            {
                arc.Reverse();
            }
            var center = arc.GetCenterPoint();
            var currentStart = arc.GetStartPoint();
            // This vector runs from the center to the current point; rotating it and translating
            // the center by it gives each next chord end on the circle.
            var currentDir = new Vector2d(center, currentStart);
            // num is rounded up to a whole number of steps, so the last end point lands on the
            // arc's end.
            for (int i = 0; i < num; i++)
            {
                currentDir = currentDir.Rotate(sphereAngle);
                // 求下一个线段终止位置
                var next = center.Translated(currentDir);
                lineList.Add(new Segment2d(currentStart, next));
                currentStart = next;
            }
            if (wasClockwise)
            {
                // For an arc that was clockwise, each segment is flipped and the list reversed, so
                // the chain runs in the arc's original direction again.
                lineList = lineList.Select(s => new Segment2d(s.EndPoint, s.StartPoint)).Reverse().ToList();
            }
            return lineList;
        }
        /// <summary>
        /// 根据空间获取创建对应的BoundarySurface2d
        /// </summary>
        public static BoundarySurface2d GetSpaceBoundary(Space space)
        {
            // 如果行为空
            if (SpaceBoundaries == null)
            {
                SpaceBoundaries = new Dictionary<long, BoundarySurface2d>();
            }
            BoundarySurface2d spaceBoundary;
            // 如果已经创建过边界
            if (SpaceBoundaries.TryGetValue(space.Id,out spaceBoundary))
            {
                return spaceBoundary;
            }

            // 新建边界
            var bLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(space.BoundaryLoops);
            // 如果loop 为空
            if (!bLoops.Any())
            {
                spaceBoundary = null;
                // Null is stored on purpose so the empty case is also answered from the cache next
                // time.
                SpaceBoundaries.Add(space.Id, spaceBoundary);
                return spaceBoundary;
            }
            else
            {
                // All loops arrive here as one flat list of straight segments; the tool itself
                // sorts out which loop is outer and which are holes.
                var curves = GetPerfectSpaceBoundaryLoops(bLoops);
                GcBoundarySurface gstool = new GcBoundarySurface(1e-06);
                curves.ForEach(c => gstool.AppendBoudary(c));
                gstool.Perform();
                // Without an outer boundary spaceBoundary keeps the null set by the failed
                // TryGetValue, the hole loop below does not run, and null is cached.
                if (gstool.HasOutBoundary())
                {
                    var outBoundary = gstool.OutBoundary();
                    // 方向保持为逆时针
                    if (outBoundary.IsClockWise())
                    {
                        outBoundary.Reverse();
                    }
                    spaceBoundary = outBoundary;
                }
                // Every surface the tool reports is attached as a hole of the outer boundary,
                // after being turned counter-clockwise like the outer boundary.
                for (int i = 0; spaceBoundary != null && i < gstool.NbSurface(); i++)
                {
                    var hole = gstool.Surface(i);
                    // 保持为逆时针
                    if (hole.IsClockWise())
                    {
                        hole.Reverse();
                    }
                    spaceBoundary.AddHole(hole);
                }
                // The key is new here because the lookup above missed, so Add cannot meet a
                // duplicate.
                SpaceBoundaries.Add(space.Id, spaceBoundary);
                return spaceBoundary;
            }
        }

        /// <summary>
        /// 补全loopcurve中缺口
        /// </summary>
        /// <param name="bLoops"></param>
        /// <returns></returns>
        private static List<ICurve2d> GetPerfectSpaceBoundaryLoops(List<List<ICurve2d>> bLoops)
        {
            // For each loop, arcs become chords in place in the caller's lists, then each curve is
            // replaced by a segment from its start to the next curve's start. A new segment
            // collinear with the previous one (within 1e-06) replaces it with one segment from the
            // previous start. Example: start points A, B, C on one line give A→B, then A→C. The
            // loop closes from the last curve's start to the first segment's start, and all loops
            // are concatenated.
            var perfectLoops = new List<List<ICurve2d>>();
            foreach (var loop in bLoops)
            {
                //分解圆弧为线段提高性能
                BreakIntoSegments(loop);
                var perfectCurvesInloop = new List<ICurve2d>();
                // 处理非最后一个片段
                for (int i = 0; i < loop.Count - 1; i++)
                {
                    ICurve2d tempCurve2d = loop[i];
                    ICurve2d tempCurve2d_next = loop[i + 1];
                    Segment2d tempSegment2d = new Segment2d(
                        tempCurve2d.GetStartPoint(),
                        tempCurve2d_next.GetStartPoint());
                    // 处理中间向量方向相反的情况
                    if (i != 0 && perfectCurvesInloop.Last().CheckICurve2dInline(tempSegment2d,
                            1e-06))
                    {
                        tempSegment2d = new Segment2d(perfectCurvesInloop.Last().GetStartPoint(),
                            tempCurve2d_next.GetStartPoint());
                        var removedId = perfectCurvesInloop.Count;
                        perfectCurvesInloop.RemoveAt(removedId - 1);
                    }
                    perfectCurvesInloop.Add(tempSegment2d);
                }
                // 处理最后一个片段
                Segment2d lastSegment2d = new Segment2d(
                    loop.Last().GetStartPoint(),
                    perfectCurvesInloop.First().GetStartPoint());
                perfectCurvesInloop.Add(lastSegment2d);
                perfectLoops.Add(perfectCurvesInloop);
            }
            var curves = new List<ICurve2d>();
            perfectLoops.ForEach(x => curves.AddRange(x));
            return curves;
        }

        /// <summary>
        /// 获取BoundarySurface2d 得到边界点集
        /// </summary>
        public static List<Point2d> GetVertices(this BoundarySurface2d boundarySurface, bool includingInnerBoundary = false)
        {
            // One point per curve, taken as its start; with holes included, hole vertices simply
            // follow the outer ones with nothing marking where a loop begins.
            var curves = GetBoundarySurface2dCurves(boundarySurface, includingInnerBoundary);
            var points = new List<Point2d>();
            foreach (var curve in curves)
            {
                var point = curve.GetStartPoint();
                points.Add(point);
            }

            return points;
        }

        /// <summary>
        /// 获取BoundarySurface2d中的ICurve集合
        /// </summary>
        public static List<ICurve2d> GetBoundarySurface2dCurves(this BoundarySurface2d bSurf,
            bool includingInnerBoundary = false)
        {
            // Outer curves come first in boundary order, then each hole's curves in hole order.
            var curves = new List<ICurve2d>();
            for (int j = 0; j < bSurf.NbCurves(); j++)
            {
                curves.Add(bSurf.Curve(j));
            }
            if (includingInnerBoundary)
            {
                for (int j = 0; j < bSurf.NbHole(); j++)
                {
                    var bSufInner = bSurf.Hole(j);
                    for (int k = 0; k < bSufInner.NbCurves(); k++)
                    {
                        var curveInner = bSufInner.Curve(k);
                        curves.Add(curveInner);
                    }
                }
            }

            return curves;
        }
        /// <summary>
        /// 获取BoundarySurface2d 点位依次连接线段
        /// </summary>
        public static BoundarySurface2d SetBoundarySurface2d(this List<Point2d> points)
        {
            // Consecutive points within 1e-06 are skipped, and the closing edge is only added when
            // the last point differs from the first, so a list that repeats its first point at the
            // end gets no zero-length edge.
            BoundarySurface2d boundarySurface2D = new BoundarySurface2d();
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (!points[i].IsAlmostEqualTo(points[i + 1], 1e-06))
                {
                    boundarySurface2D.AppendBoundary(new Segment2d(points[i], points[i + 1]));
                }
            }
            if (!points[points.Count-1].IsAlmostEqualTo(points[0], 1e-06))
            {
                boundarySurface2D.AppendBoundary(new Segment2d(points[points.Count - 1], points[0]));
            }
            return boundarySurface2D;
        }
        /// <summary>
        /// 点是否在区域内
        /// </summary>
        public static bool IsPointInsideSurface(this Point2d pt, BoundarySurface2d surface)
        {
            // A point counts as inside when the outer boundary contains it and no hole does, both
            // checked with tolerance 1e-06.
            if (!surface.Contains(pt, 1e-06))
            {
                return false;
            }

            for (int i = 0; i < surface.NbHole(); i++)
            {
                if (surface.Hole(i).Contains(pt, 1e-06))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsPointInsideSurface(this Point2d pt, BoundarySurface2d surface, double tolerance)
        {
            // Outer boundary and holes are offset by tolerance with signs opposite to those Offset
            // uses, and containment is then tested on the offset shapes rather than the originals.
            var offsetTool = new Geom2dOffsetTool();
            var bsf = offsetTool.Perform(surface, tolerance);
            if (!bsf.Contains(pt, 1e-06))
            {
                return false;
            }

            for (int i = 0; i < surface.NbHole(); i++)
            {
                BoundarySurface2d holes = surface.Hole(i);
                bsf = offsetTool.Perform(holes, -tolerance);
                if (bsf.Contains(pt, 1e-06))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the point lies within tolerance of any outer or hole curve, whichever side it
        /// is on.
        /// </summary>
        public static bool IsPointBesideSurface(Point2d pt, BoundarySurface2d surface, double tolerance)
        {
            if (IsPointBesideBoundary(pt, surface, tolerance))
            {
                return true;
            }

            for (int i = 0; i < surface.NbHole(); i++)
            {
                if (IsPointBesideBoundary(pt, surface.Hole(i), tolerance))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsPointBesideBoundary(Point2d pt, BoundarySurface2d surface, double tolerance)
        {
            // Only the first extremum of each curve is compared, and the first curve within
            // tolerance ends the search.
            for (int i = 0; i < surface.NbCurves(); i++)
            {
                using (var extremum = new Extrema2dPoint2Curve(surface.Curve(i)))
                {
                    extremum.Perform(pt);
                    if (extremum.NbExt() > 0 && extremum.Distance(0) < tolerance)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 最短距离
        /// </summary>
        public static Point2d? GetClosestPoint(this Point2d pt, BoundarySurface2d boundary, out double dMin)
        {
            // dMin starts at MaxValue and is passed by ref through every FindPoint call, so a hole
            // only replaces the result when it beats all earlier curves. With no extremum anywhere
            // the result is null and dMin stays MaxValue.
            dMin = double.MaxValue;
            var ret = FindPoint(pt, boundary, ref dMin);
            for (int i = 0; i < boundary.NbHole(); i++)
            {
                BoundarySurface2d hole = boundary.Hole(i);
                var ret2 = FindPoint(pt, hole, ref dMin);
                if (ret2.HasValue)
                {
                    ret = ret2;
                }
            }

            return ret;
        }

        private static Point2d? FindPoint(Point2d pt, BoundarySurface2d surface, ref double dMin)
        {
            // ret stays null when no curve of this surface beats the incoming dMin, which is how
            // GetClosestPoint knows to keep its earlier point.
            Point2d? ret = null;
            for (int i = 0; i < surface.NbCurves(); i++)
            {
                ICurve2d curve = surface.Curve(i);
                var extremum = new Extrema2dPoint2Curve(curve);
                extremum.Perform(pt);
                if (extremum.NbExt() != 0)
                {
                    var tempDist = extremum.Distance(0);
                    if (tempDist < dMin)
                    {
                        dMin = tempDist;
                        ret = extremum.Point(0);
                    }
                }
            }

            return ret;
        }

        public static BoundarySurface2d Offset(this BoundarySurface2d surface, double offset)
        {
            // A zero offset returns the same instance; any other value builds a new surface.
            if (offset == 0)
            {
                return surface;
            }
            // The sign of the argument is dropped: the outer boundary always gets -|offset| and
            // the holes +|offset|, so outer and holes move in opposite directions.
            offset = Math.Abs(offset);
            var offsetTool = new Geom2dOffsetTool();
            var result = offsetTool.Perform(surface, -offset);
            for (int i = 0; i < surface.NbHole(); i++)
            {
                result.AddHole(offsetTool.Perform(surface.Hole(i), offset));
            }
            return result;
        }

        /// <summary>
        /// 线段是否穿过边界轮廓，不包括始末端点碰外边线
        /// </summary>
        public static bool CrossBoundary(this BoundarySurface2d boundary, Segment2d seg)
        {
            // Returns true on the first intersection point with any outer curve, counting every
            // point the tool reports; holes are not checked here.
            Geom2dIntCurve tool = new Geom2dIntCurve();
            for (int i = 0; i < boundary.NbCurves(); i++)
            {
                tool.Perform(seg, boundary.Curve(i));
                if (tool.NbPoints() > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取当前边界圆
        /// </summary>
        /// <param name="centerPt"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static BoundarySurface2d GetCircle(Point2d centerPt, double radius)
        {
            // The circle is built from the arcs returned by the Point2d.GetCircle extension,
            // appended in order as one closed boundary.
            List<Arc2d> arcList = centerPt.GetCircle(radius);
            var circleSurf2d = new BoundarySurface2d();
            arcList.ForEach(o => circleSurf2d.AppendBoundary(o));
            return circleSurf2d;
        }
        
        /// <summary>
        /// 检查线段不交叉出surface
        /// 1. 判断线段两端的点是否在surface内
        ///     1.1 是 再判断是否存在跨洞情况
        ///     1.2 不是 不合理
        /// </summary>
        public static bool OutsideBoundary(BoundarySurface2d surface, Segment3d seg)
        {
            // 如果是横线
            if (seg.IsHorizontal())
            {
                // 判断是否在surface内
                return !IsPointInsideSurface(Point3dUtils.To2d(seg.StartPoint), surface);
            }
            // 如果是坚线
            var seg2d = seg.To2d();
            // A non-horizontal segment is projected to 2d and counts as outside only when neither
            // end is inside and it meets neither the outer boundary nor any hole; a horizontal one
            // is judged by its start point alone.
            if (IsPointInsideSurface(seg2d.StartPoint, surface))
            {
                return false;
            }
            if (IsPointInsideSurface(seg2d.EndPoint, surface))
            {
                return false;
            }
            if (CrossBoundary(surface, seg2d))
            {
                return false;
            }
            for (int i = 0; i < surface.NbHole(); ++i)
            {
                if (CrossBoundary(surface.Hole(i), seg2d))
                {
                    return false;
                }
            }
            return true;

        }

        public static bool IsValid(this BoundarySurface2d surface)
        {
            // A region is valid only when its area exceeds zero by more than 1e-06.
            return surface.GetArea().IsGreater(0, 1e-06);
        }
    }
}
