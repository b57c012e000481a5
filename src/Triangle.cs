/*
 * Represents a triangle in 3D with fixed vertices and answers questions about it in the XY plane.
 * It tests whether a point's XY position falls inside, and finds the point on the triangle
 * straight above or below an XY position. It also finds the shortest vertical gap to another
 * triangle whose XY shadow overlaps, and cuts the triangle along a 2D segment. VerticalProjection
 * lifts XY points back onto the triangle and underlies the other queries, while the GeomAlgo
 * wrapper types do the 2D curve and region intersections.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.GeomAlgoWrapper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using static FENBEVO.IDBAlgorithm.CurveUtils;
    using static FENBEVO.IDBAlgorithm.Point2dUtils;
    using static FENBEVO.IDBAlgorithm.Point3dUtils;

    /// <summary>
    /// Triangle 类用于表示三角形平面
    /// </summary>
    public class Triangle
    {
        #region 私有字段

        private const double DefaultTol = 1e-6;
        private const double DefaultPrecision = 1e-6;

        private readonly Point3d pt1;
        private readonly Point3d pt2;
        private readonly Point3d pt3;
        /// <summary>
        /// This holds pt1, pt2 and pt3 in that order; GetVertices hands out this list itself, so a
        /// caller that changes it changes what MaxZ, MinZ and IsVertex see.
        /// </summary>
        private List<Point3d> Vertices;

        #endregion 私有字段

        public List<Point3d> GetVertices()
        {
            return Vertices;
        }

        #region 构造函数

        public Triangle(Point3d pt1, Point3d pt2, Point3d pt3)
        {
            this.pt1 = pt1;
            this.pt2 = pt2;
            this.pt3 = pt3;
            Vertices = new List<Point3d> { pt1, pt2, pt3 };
        }

        #endregion 构造函数

        /// <summary>
        /// 判断点是否在三角形内
        /// </summary>
        ///
        /// <param name="pt">点（2D）</param>
        /// <returns>判断结果</returns>
        public bool IsInside(Point3d pt)
        {
            // A point inside or on the boundary splits the triangle into three parts whose areas
            // sum to the whole, while outside the sum is larger. With areas as magnitudes, for
            // (0,0),(2,0),(0,2) of area 2, point (0.5,0.5) gives 0.5+1+0.5=2 (inside), but (2,2)
            // gives 2+2+2=6 (outside).
            var area1 = GetArea2d();
            var area2 = AreaOfTriangle(pt, pt1, pt2) +
                        AreaOfTriangle(pt, pt2, pt3) +
                        AreaOfTriangle(pt, pt3, pt1);
            return Math.Abs(area2 - area1).IsNotGreater(DefaultTol, DefaultPrecision);
        }

        /// <summary>
        /// 在 OXY 平面上的投影后竖直方向上的值，不在三角形内则返回 null
        /// </summary>
        ///
        /// <param name="pt">原点</param>
        /// <returns>竖直方向上的值</returns>
        public Point3d? VerticalProjection(Point2d pt)
        {
            if (!IsInside(pt.To3d()))
            {
                return null;
            }

            // A point on an edge in XY, whose distances to both ends add up to the edge length, is
            // interpolated along that edge by its XY distance from the edge's first vertex over
            // the edge's XY length. Vertices also fall here, which keeps s nonzero in the formula
            // below.
            var d = pt.Distance(pt1.To2d()) + pt.Distance(pt2.To2d());
            if (Math.Abs(d - pt1.To2d().Distance(pt2.To2d())) < DefaultTol)
            {
                return pt1.Interpolate(pt2, pt.Distance(pt1.To2d()) / pt1.To2d().Distance(pt2.To2d()));
            }
            d = pt.Distance(pt1.To2d()) + pt.Distance(pt3.To2d());
            if (Math.Abs(d - pt1.To2d().Distance(pt3.To2d())) < DefaultTol)
            {
                return pt1.Interpolate(pt3, pt.Distance(pt1.To2d()) / pt1.To2d().Distance(pt3.To2d()));
            }
            d = pt.Distance(pt2.To2d()) + pt.Distance(pt3.To2d());
            if (Math.Abs(d - pt2.To2d().Distance(pt3.To2d())) < DefaultTol)
            {
                return pt2.Interpolate(pt3, pt.Distance(pt2.To2d()) / pt2.To2d().Distance(pt3.To2d()));
            }
            var x = pt.X;
            var y = pt.Y;

            var x1 = pt1.X;
            var y1 = pt1.Y;
            var z1 = pt1.Z;
            var x2 = pt2.X;
            var y2 = pt2.Y;
            var z2 = pt2.Z;
            var x3 = pt3.X;
            var y3 = pt3.Y;
            var z3 = pt3.Z;
            double s, t;

            // The point is written as (1-s)·pt1 + s·((1-t)·pt2 + t·pt3) and solved for s and t;
            // when pt2 and pt3 share a Y value, the Y equation gives s directly. For example, with
            // pt1 (0,0,0), pt2 (0,2,2), pt3 (2,2,4) and point (0.5,1), s = 1/2 = 0.5 and t =
            // 0.5/(0.5·2) = 0.5.
            if (y3 - y2 == 0)
            {
                s = (y - y1) / (y2 - y1);
                t = (x - x1 - s * (x2 - x1)) / (s * (x3 - x2));
            }
            else
            {
                s = (x - x1 - ((y - y1) / (y3 - y2)) * (x3 - x2)) / (x2 - x1 - ((y2 - y1) / (y3 - y2)) * (x3 - x2));
                t = (y - y1 - s * (y2 - y1)) / (s * (y3 - y2));
            }
            // The same weights are applied to Z; in the example z = 0 + 0.5·0.5·2 + 0.5·0.5·4 =
            // 1.5, matching the plane z = x + y.
            var z = (1 - s) * z1 + s * (1 - t) * z2 + t * s * z3;
            return new Point3d(x, y, z);
        }

        /// <summary>
        /// 在 OXY 平面上的投影后竖直方向上的值，不在三角形内则返回 null
        /// </summary>
        ///
        /// <param name="pt">原点</param>
        /// <returns>竖直方向上的值</returns>
        public Point3d? VerticalProjection(Point3d pt)
        {
            return VerticalProjection(pt.To2d());
        }

        /// <summary>
        /// Returns the shortest vertical segment between this triangle and another where their XY
        /// shadows overlap, with its length in distance. It returns null if the shadows do not
        /// overlap, or as soon as any candidate gap is below tolerance. If no candidate lifts onto
        /// both triangles, it returns null with distance left at double.MaxValue.
        /// </summary>
        public Segment3d MinVerticalDistance(Triangle triangle, out double distance)
        {
            distance = double.MaxValue;
            Segment3d segment3d = null;
            // 判断传入的三角形与自身是否相交
            var ans = new Geom2dIntSurface();
            var s1 = GetBoundarySurface2d(); // 原图形
            var s2 = triangle.GetBoundarySurface2d();
            ans.Perform(s1, s2, DefaultTol);
            if (ans.NbInnerSurfaces() == 0)
            {
                return null;
            }

            var s3 = ans.OuterSurface(); // 相交部分
            // The method also stops when the two XY areas add up, within tolerance, to the area of
            // the outer surface.
            if (Math.Abs(GetArea2d() + triangle.GetArea2d() - s3.GetArea()) < DefaultTol)
            {
                return null;
            }

            var intCurve = new Geom2dIntCurve();
            // 三角形边界是否存在相交
            var edges = GetEdges2d();
            var edges2 = triangle.GetEdges2d();
            var intersects = new List<Point2d>();
            foreach (var edge in edges)
            {
                foreach (var edge2 in edges2)
                {
                    intCurve.Perform(edge, edge2);
                    // Only edge pairs crossing at exactly one point give candidates.
                    if (intCurve.NbPoints() == 1)
                    {
                        var pt = intCurve.Point(0);
                        intersects.Add(pt);
                    }
                }
            }

            // Candidates are edge crossings, this triangle's vertices lifted onto the other, and
            // the other's vertices lifted onto this one. The segment starts on this triangle for
            // the first two kinds and on the other triangle for the third.
            foreach (var item in intersects)
            {
                var templatePt = VerticalProjection(item);
                if (!templatePt.HasValue)
                {
                    continue;
                }

                var targetPt = triangle.VerticalProjection(item);
                if (!targetPt.HasValue)
                {
                    continue;
                }

                var dis = templatePt.Value.Distance(targetPt.Value);
                // A gap below tolerance means the triangles meet there, so the search ends with
                // null.
                if (dis < DefaultTol)
                {
                    return null;
                }

                if (dis < distance)
                {
                    distance = dis;
                    segment3d = new Segment3d(templatePt.Value, targetPt.Value);
                }
            }

            foreach (var item in GetVertices())
            {
                var targetPt = triangle.VerticalProjection(item);
                if (!targetPt.HasValue)
                {
                    continue;
                }

                var dis = item.Distance(targetPt.Value);
                if (dis < DefaultTol)
                {
                    return null;
                }

                if (dis < distance)
                {
                    distance = dis;
                    segment3d = new Segment3d(item, targetPt.Value);
                }
            }

            foreach (var item in triangle.GetVertices())
            {
                var templatePt = VerticalProjection(item);
                if (!templatePt.HasValue)
                {
                    continue;
                }

                var dis = item.Distance(templatePt.Value);
                if (dis < DefaultTol)
                {
                    return null;
                }

                if (dis < distance)
                {
                    distance = dis;
                    segment3d = new Segment3d(item, templatePt.Value);
                }
            }

            return segment3d;
        }

        /// <summary>
        /// 返回最大高度
        /// </summary>
        ///
        /// <returns>坐标</returns>
        public double MaxZ()
        {
            return GetVertices().Select(x => x.Z).Max();
        }

        /// <summary>
        /// 返回最小高度
        /// </summary>
        ///
        /// <returns>坐标</returns>
        public double MinZ()
        {
            return GetVertices().Select(x => x.Z).Min();
        }

        /// <summary>
        /// 获取 2D 的边线
        /// </summary>
        ///
        /// <returns>线段集合</returns>
        public List<Segment2d> GetEdges2d()
        {
            return new List<Segment2d>
            {
                new Segment2d(pt1.To2d(), pt2.To2d()),
                new Segment2d(pt2.To2d(), pt3.To2d()),
                new Segment2d(pt3.To2d(), pt1.To2d())
            };
        }

        /// <summary>
        /// 获取 3D 的边线
        /// </summary>
        ///
        /// <returns>线段集合</returns>
        public List<Segment3d> GetEdges3d()
        {
            return new List<Segment3d>
            {
                new Segment3d(pt1, pt2),
                new Segment3d(pt2, pt3),
                new Segment3d(pt3, pt1)
            };
        }

        /// <summary>
        /// 获取转化为 GeomAlgo 求交时的图形
        /// </summary>
        ///
        /// <returns>面</returns>
        public BoundarySurface2d GetBoundarySurface2d()
        {
            var edges = GetEdges2d();
            var result = new BoundarySurface2d();
            edges.ForEach(e => result.AppendBoundary(e));
            return result;
        }

        /// <summary>
        /// 获取二维的面积
        /// </summary>
        ///
        /// <returns>面积</returns>
        public double GetArea2d()
        {
            return AreaOfTriangle(pt1, pt2, pt3);
        }

        /// <summary>
        /// 点是否为顶点
        /// </summary>
        ///
        /// <param name="pt">点</param>
        /// <returns>结果</returns>
        public bool IsVertex(Point3d pt)
        {
            // The comparison is in 3D with DefaultTol, so a point that matches a vertex in XY but
            // lies at another height is not a vertex.
            return GetVertices().Any(x => pt.IsAlmostEqualTo(x, DefaultTol));
        }

        /// <summary>
        /// 过顶点以内的线段分三角形
        /// </summary>
        ///
        /// <param name="seg">线段</param>
        /// <param name="triangles">输出三角形集合</param>
        /// <returns>是否成功</returns>
        public bool SplitBySegment(Segment2d seg, out List<Triangle> triangles)
        {
            // triangles stays null on every false return except the two-point case, which leaves
            // it an empty list.
            triangles = null;
            var edges = GetEdges2d(); // 图形的边
            var intCurve = new Geom2dIntCurve();
            var intersects = new List<Point2d>();
            foreach (var edge in edges)
            {
                intCurve.Perform(seg, edge);
                // A segment lying along an edge ends the split at once.
                if (intCurve.NbCurves() != 0)
                {
                    // 有相交线段，则一定不满足构造条件
                    return false;
                }
                // 有相交点，则切分
                if (intCurve.NbPoints() == 0)
                {
                    continue;
                }

                var pt = intCurve.Point(0);
                // A segment through a vertex crosses two edges at the same point; the tolerance
                // check keeps only one copy.
                var temPtOptional = CheckUtils.FirstOrDefault(intersects, x => x.IsAlmostEqualTo(pt, DefaultTol));
                if (!temPtOptional.HasValue)
                {
                    intersects.Add(pt);
                }
            }
            // Crossings are lifted onto the triangle in 3D and vertices are dropped, so only new
            // cut points remain.
            var points = (from x in intersects
                          select VerticalProjection(x) into pt
                          where pt.HasValue && !IsVertex(pt.Value)
                          select pt.Value).ToList();
            if (points.Count == 0)
            {
                return false;
            }

            if (points.Count == 1)
            {
                triangles = new List<Triangle>();
                var pt = points.First();
                // This fans from the cut point to each edge. The edge the point lies on gives a
                // zero-area triangle and is skipped, so a point on edge pt1–pt2 yields
                // (pt,pt2,pt3) and (pt,pt3,pt1).
                if (AreaOfTriangle(pt, pt1, pt2) > DefaultTol)
                {
                    triangles.Add(new Triangle(pt, pt1, pt2));
                }
                if (AreaOfTriangle(pt, pt2, pt3) > DefaultTol)
                {
                    triangles.Add(new Triangle(pt, pt2, pt3));
                }
                if (AreaOfTriangle(pt, pt3, pt1) > DefaultTol)
                {
                    triangles.Add(new Triangle(pt, pt3, pt1));
                }

                return true;
            }

            if (points.Count == 2)
            {
                triangles = new List<Triangle>();
                // Local pt1 and pt2 are the two cut points and hide the fields, which are reached
                // through this.pt1 and this.pt2; pt3 still refers to the field.
                var pt1 = points.First();
                var pt2 = points.Last();
                var vec1 = new Vector3d(pt1, pt2);
                var vec2 = new Vector3d(pt2, this.pt1);
                var vec3 = new Vector3d(pt2, this.pt2);
                var vec4 = new Vector3d(pt2, pt3);
                // A positive dot of the two cross products means both vertices lie on the same
                // side of the cut line. The lone vertex gets a triangle with the cut points, and
                // the two triangles after it cover the other side. In this first case, this.pt1
                // and this.pt2 are together and pt3 is alone.
                if (vec1.Crossed(vec2).Dot(vec1.Crossed(vec3)) > 0)
                {
                    triangles.Add(new Triangle(pt1, pt2, pt3));
                    triangles.Add(new Triangle(pt1, pt2, this.pt1));
                    triangles.Add(new Triangle(pt1, this.pt1, this.pt2));
                    return true;
                }
                // In the second case, this.pt2 and pt3 are on one side and this.pt1 is alone.
                if (vec1.Crossed(vec3).Dot(vec1.Crossed(vec4)) > 0)
                {
                    triangles.Add(new Triangle(pt1, pt2, this.pt1));
                    triangles.Add(new Triangle(pt1, pt2, this.pt2));
                    triangles.Add(new Triangle(pt2, this.pt2, pt3));
                    return true;
                }
                // In the third case, this.pt1 and pt3 are on one side and this.pt2 is alone; if no
                // case holds, or there are more than two cut points, the method returns false.
                if (vec1.Crossed(vec2).Dot(vec1.Crossed(vec4)) > 0)
                {
                    triangles.Add(new Triangle(pt1, pt2, this.pt2));
                    triangles.Add(new Triangle(pt1, pt2, this.pt1));
                    triangles.Add(new Triangle(pt2, this.pt1, pt3));
                    return true;
                }
            }
            return false;
        }
    }
}
