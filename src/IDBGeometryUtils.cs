/*
 * Geometry helpers for the IDB model: they read vertices and boxes out of a GraphicElement through
 * IDBGeometry, measure paths and element spacing, fit rectangles around point sets, and filter or
 * convert 2d and 3d segments and circular boundaries. ComputeOMBB works on the hull built by
 * ConvexHull, which uses Orientation to choose each next hull point. GetSurfaceVertices3dList
 * yields triangle edge lists that GetProjectPtsOnHorizontalPlane, GetControlPts and
 * RemoveDuplicatedSegment3ds can then work on. The class has no fields, so nothing is shared
 * between calls and each method builds its own geometry or lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// Static helpers, many of them extension methods on GraphicElement, point lists, segment
    /// lists, IDBGeometry and Space.
    /// </summary>
    public static class IDBGeometryUtils
    {
        /// <summary>
        /// Returns the element's 3d vertices, or a new empty list when IDBGeometry reports IsVaild
        /// as false, so callers never get null here.
        /// </summary>
        public static List<Point3d> GetVertices(GraphicElement graphicElement)
        {
            var geometry = new IDBGeometry(graphicElement);
            if (geometry.IsVaild)
            {
                return geometry.Vertices;
            }

            return new List<Point3d>();
        }

        /// <summary>
        /// Same as GetVertices but with each vertex passed through To2d; an invalid geometry gives
        /// an empty list.
        /// </summary>
        public static List<Point2d> GetVertices2d(GraphicElement graphicElement)
        {
            var geometry = new IDBGeometry(graphicElement);
            if (geometry.IsVaild)
            {
                return geometry.Vertices.Select(x => x.To2d()).ToList();
            }

            return new List<Point2d>();
        }

        /// <summary>
        /// Unlike the vertex getters, an invalid geometry yields null, so callers must check before
        /// using the box.
        /// </summary>
        public static BoundingBox2d GetBoundingBox2d(GraphicElement graphicElement)
        {
            var geometry = new IDBGeometry(graphicElement);
            if (geometry.IsVaild)
            {
                return geometry.GetBoundingBox2d();
            }

            return null;
        }
        
        /// <summary>
        /// Returns null for invalid geometry; DistanceRatio depends on this null to return no
        /// ratio.
        /// </summary>
        public static BoundingBox3d GetBoundingBox(GraphicElement graphicElement)
        {
            var geometry = new IDBGeometry(graphicElement);
            if (geometry.IsVaild)
            {
                return geometry.GetBoundingBox();
            }

            return null;
        }
        
        /// <summary>
        /// Extension form that asks IDBGeometry for its own box; returns null when the geometry is
        /// not valid.
        /// </summary>
        public static MinBoundingBox2d GetOMBB(this GraphicElement graphicElement)
        {
            var geometry = new IDBGeometry(graphicElement);
            if (geometry.IsVaild)
            {
                return geometry.GetOMBB();
            }

            return null;
        }

        /// <summary>
        /// Sums the lengths of consecutive legs, e.g. [(0,0),(3,4),(3,10)] gives 5 + 6 = 11. An
        /// empty list returns double.MaxValue, while a single point returns 0 because the loop
        /// never runs.
        /// </summary>
        public static double CalculateDistance(this List<Point2d> path)
        {
            double distance = path.Any() ? 0 : double.MaxValue;
            for (int i = 0; i < path.Count - 1; i++)
            {
                distance += path[i].Distance(path[i + 1]);
            }

            return distance;
        }


        /// <summary>
        /// 3d counterpart of the 2d overload with the same rules: an empty path returns
        /// double.MaxValue and one point returns 0.
        /// </summary>
        public static double CalculateDistance(this List<Point3d> path)
        {
            double distance = path.Any() ? 0 : double.MaxValue;
            for (int i = 0; i < path.Count - 1; i++)
            {
                distance += path[i].Distance(path[i + 1]);
            }

            return distance;
        }

        /// <summary>
        /// Fits a rectangle that is tilted in z around the points: its plan axis runs from the
        /// centre of the lowest vertices to the centre of the highest, and its edges sit at the
        /// extreme projections.
        /// </summary>
        public static InclinedRectangle3d GetInclinedRectangle3d(this List<Point3d> vertices)
        {
            var bBox3D = new BoundingBox3d(vertices);
            var zMin = bBox3D.Min.Z;
            var zMax = bBox3D.Max.Z;

            // Bottom and top vertex sets use exact equality with the box's z range, so only
            // vertices at exactly zMin or zMax count.
            var minVertices = vertices.FindAll(v => v.Z == zMin);
            var maxVertices = vertices.FindAll(v => v.Z == zMax);

            var minZBbox = new BoundingBox3d(minVertices);
            var maxZBbox = new BoundingBox3d(maxVertices);
            var minZCenter = minZBbox.Center;
            var maxZCenter = maxZBbox.Center;
            var center = minZCenter.Mid(maxZCenter);

            // The v axis points in plan from the bottom centre to the top centre, and u is
            // perpendicular to it. Bottom corners take the smallest v projection and top corners
            // the largest.
            var vAxis = new Vector2d(minZCenter.To2d(), maxZCenter.To2d());
            vAxis.Normalize();
            var uAxis = vAxis.Rotated(-Math.PI / 2);

            // Signed offsets of every vertex from the centre along u and v. Example: bottom
            // (0,0,0),(2,0,0) and top (0,4,1),(2,4,1) give centre (1,2,0.5), u extents ±1 and v
            // extents ±2, so the four corners land back on the input points.
            var uAxises = vertices.Select(v => uAxis.Dot(new Vector2d(center.To2d(), v.To2d()))).ToList();
            var vAxises = vertices.Select(v => vAxis.Dot(new Vector2d(center.To2d(), v.To2d()))).ToList();

            var pt3dMinMin =
                (center.To2d().Translated(uAxis * uAxises.Min() + vAxis * vAxises.Min())).To3d(zMin);
            var pt3dMaxMin =
                (center.To2d().Translated(uAxis * uAxises.Max() + vAxis * vAxises.Min())).To3d(zMin);
            var pt3dMinMax =
                (center.To2d().Translated(uAxis * uAxises.Min() + vAxis * vAxises.Max())).To3d(zMax);
            var pt3dMaxMax =
                (center.To2d().Translated(uAxis * uAxises.Max() + vAxis * vAxises.Max())).To3d(zMax);

            return new InclinedRectangle3d(pt3dMinMin, pt3dMaxMin, pt3dMinMax, pt3dMaxMax);
        }

        /// <summary>
        /// Returns true at the first curve whose start point, end point or body lies within limit
        /// of pt. An empty boundary returns false. With the default limit of 0, the strict endpoint
        /// tests can never pass, so only OnCurve(0) decides.
        /// </summary>
        public static bool BesideRoomBoundary(Point2d pt, List<List<ICurve2d>> roomBoundary,
            double limit = 0)
        {
            foreach (var boundaryLoop in roomBoundary)
            {
                foreach (var curve in boundaryLoop)
                {
                    var spt = curve.GetStartPoint();
                    var ept = curve.GetEndPoint();
                    var ext = new Extrema2dPoint2Curve(curve);
                    ext.Perform(pt);
                    if (pt.Distance(spt) < limit || pt.Distance(ept) < limit || ext.OnCurve(limit))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 简易计算空间两组件的距离与两外边界盒之和的比
        /// </summary>
        /// <param name="e1"></param>
        /// <param name="e2"></param>
        /// <param name="ignoreZ"></param>
        /// <returns></returns>
        public static double? DistanceRatio(this GraphicElement e1, GraphicElement e2, bool ignoreZ = true)
        {
            // Either box missing means no ratio, so null is returned before any arithmetic.
            var box3D1 = GetBoundingBox(e1);
            if (box3D1 == null)
            {
                return null;
            }

            var box3D2 = GetBoundingBox(e2);
            if (box3D2 == null)
            {
                return null;
            }

            // With ignoreZ set, each box is rebuilt from its min and max corners flattened to z =
            // 0, so both the diagonals and the centre distance are measured in plan.
            if (ignoreZ)
            {
                var beginPt = new Point3d(box3D1.Min.X, box3D1.Min.Y, 0);
                var endPt = new Point3d(box3D1.Max.X, box3D1.Max.Y, 0);
                box3D1 = new BoundingBox3d();
                box3D1.Add(beginPt);
                box3D1.Add(endPt);

                var beginPt2 = new Point3d(box3D2.Min.X, box3D2.Min.Y, 0);
                var endPt2 = new Point3d(box3D2.Max.X, box3D2.Max.Y, 0);
                box3D2 = new BoundingBox3d();
                box3D2.Add(beginPt2);
                box3D2.Add(endPt2);
            }

            var diagonal1 = box3D1.Min.Distance(box3D1.Max);
            var diagonal2 = box3D2.Min.Distance(box3D2.Max);
            var pt1 = box3D1.Center;
            var pt2 = box3D2.Center;
            // Centre distance divided by the mean of the two diagonals. Two 2×2 boxes whose
            // centres are 4 apart have diagonals of about 2.83 each, giving 4 / 5.66 × 2 ≈ 1.41.
            return pt1.Distance(pt2) / (diagonal1 + diagonal2) * 2;
        }

        /// <summary>
        /// 算法原理：凸包定理上存在边界的最外围顶点，这意味着与凸包共线的边是最小边界框的边。
        /// 计算方法：通过迭代凸包上的每一条边，找到一对平行/垂直的决定当前最小矩形面积可能的边，最终依次迭代得到最终的矩形边界
        /// </summary>
        public static MinBoundingBox2d ComputeOMBB(this IEnumerable<Point2d> vertices)
        {
            MinBoundingBox2d minRect = null;
            // An empty input returns null. Fewer than three points, or fewer than three after
            // duplicates are removed, reach ConvexHull, which throws ArgumentException for fewer
            // than three.
            if (!vertices.Any()) return minRect;

            var convexHullVertices = ConvexHull(vertices.ToList());

            // 赋予结果默认值
            double resultArea = double.MaxValue;
            int nCorners = convexHullVertices.Count;

            // 计算质心作为初始点 c0 以加速收敛
            var cx = convexHullVertices.Sum(v => v.X) / nCorners;
            var cy = convexHullVertices.Sum(v => v.Y) / nCorners;
            // c0 is updated on every edge, but the projections below are relative, so its shifts
            // only move the reported centre and never change the extents.
            var c0 = new Vector2d(cx, cy);

            // 迭代顶点直到完成
            for (int i = 0; i < nCorners; i++)
            {
                // 用下一个点计算一个边向量 e0
                var currentPt = convexHullVertices[i];
                var nextPt = i == convexHullVertices.Count - 1 ? convexHullVertices[0] : convexHullVertices[i + 1];
                var e0 = new Vector2d(currentPt, nextPt);

                // A zero-length edge has no direction to normalise and is skipped.
                if (e0.IsEqual(new Vector2d(0, 0)))
                {
                    continue;
                }

                // 标准化 e0
                e0.Normalize();
                // 计算垂直的 e1，用于与 e0 更新最小矩形面积
                var e1 = new Vector2d(-e0.Y, e0.X);

                // 赋予 min 和 max 点的默认值
                Vector2d minPoint = new Vector2d(double.MaxValue, double.MaxValue);
                Vector2d maxPoint = new Vector2d(double.MinValue, double.MinValue);

                // 由表面包围点
                foreach (var vertice in convexHullVertices)
                {
                    // Projects each hull vertex, relative to the current centre, onto the edge
                    // direction (X) and its normal (Y) to find the rectangle's extents in that
                    // frame.
                    var v = vertice.ToVector() - c0;
                    minPoint.X = Math.Min(minPoint.X, v.Dot(e0));
                    minPoint.Y = Math.Min(minPoint.Y, v.Dot(e1));

                    maxPoint.X = Math.Max(maxPoint.X, v.Dot(e0));
                    maxPoint.Y = Math.Max(maxPoint.Y, v.Dot(e1));
                }

                // 计算偏移（当前坐标系中的偏移）
                Vector2d o = maxPoint - minPoint;
                // The results of Divide and Add are discarded, so the code relies on these calls
                // changing o itself. o ends as the midpoint of the extents in the local frame, and
                // c0 is then moved there in global coordinates.
                o.Divide(2);

                // 对当前坐标系没有偏移，所以在全局坐标系的域上添加偏移
                o.Add(minPoint);
                // 计算最终的偏移量
                c0.Add(e0 * o.X);
                c0.Add(e1 * o.Y);

                // 计算与矩形边相关的两个标量方向上的长度（x轴、y轴）
                var centerPoint = new Point2d(c0.X, c0.Y);
                // Half-extents. For the square (0,0),(2,0),(2,2),(0,2), c0 starts at (1,1), the
                // first edge gives extents -1..1 on both axes, o = (0,0), rx = ry = 1 and area 1.
                var rx = (maxPoint.X - minPoint.X) / 2;
                var ry = (maxPoint.Y - minPoint.Y) / 2;

                // 最小介质区域
                var area = rx * ry;
                if (area < resultArea)
                {
                    resultArea = area;
                    minRect = new MinBoundingBox2d(centerPoint, e0, e1, rx, ry);
                }
            }

            return minRect;
        }

        /// <summary>
        /// Gift-wrapping hull that starts at a point with the smallest X. From each hull point it
        /// keeps a candidate and replaces it whenever the candidate equals the current point or the
        /// tested point lies to its left (Orientation -1). This leaves every other point on the
        /// right, so the hull is returned clockwise in standard axes.
        /// </summary>
        public static List<Point2d> ConvexHull(List<Point2d> vertices)
        {
            if (vertices.Count < 3)
            {
                throw new ArgumentException("At least 3 vertices reqired", "vertices");
            }

            var convexHullVertices = new List<Point2d>();
            // Duplicates, equal within tolerance, are dropped first. Otherwise the walk could step
            // between identical points and never close.
            var distinctVertices = vertices.Distinct(new Point2dComparer()).ToList();
            // Min is evaluated again inside the predicate for each candidate; the result is the
            // first point that has the smallest X.
            var mostLeftPoint = distinctVertices
                .First(p => p.X ==
                            distinctVertices.Min(min => min.X));

            Point2d pt0;
            do
            {
                convexHullVertices.Add(mostLeftPoint);

                pt0 = distinctVertices[0];
                for (int j = 1; j < distinctVertices.Count; j++)
                {
                    // If the test point is collinear with the current point and the candidate
                    // (Orientation 0), the earlier candidate stays.
                    if (mostLeftPoint.IsEqual(pt0) || Orientation(mostLeftPoint, pt0, distinctVertices[j]) == -1)
                    {
                        pt0 = distinctVertices[j];
                    }
                }

                mostLeftPoint = pt0;
            } while (!pt0.IsEqual(convexHullVertices[0]) && convexHullVertices.Count != distinctVertices.Count);

            return convexHullVertices;
        }

        //// p1, p2 - base line
        //// p - tested point
        ////
        //// < 0 - CounterClockwise
        //// > 0 - Clockwise
        //// = 0 - on the straight line
        private static int Orientation(Point2d p1, Point2d p2, Point2d p)
        {
            // Cross product of p1→p2 with p1→p. Example: p1 (0,0), p2 (1,0), p (0,1) gives 1·1 −
            // 0·0 = 1 > 0, so the method returns -1.
            double result = (p2.X - p1.X) * (p.Y - p1.Y) -
                     (p.X - p1.X) * (p2.Y - p1.Y);
            if (result > 0)
            {
                return -1;
            }

            if (result < 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Builds the four corners from half-length steps along lengthUnitDirection and half-width
        /// steps along its normal. Entries go +L+W, −L+W, −L−W, +L−W, so consecutive entries are
        /// adjacent corners. Centre (0,0), direction (1,0), length 4 and width 2 give (2,0)+n,
        /// (−2,0)+n, (−2,0)−n, (2,0)−n, where n is the unit normal.
        /// </summary>
        public static Point2d[] GetRectangleEckPts(Point2d centerPt, Vector2d lengthUnitDirection, double width,
            double length)
        {
            Point2d[] resPts = new Point2d[4];
            var normalVec = lengthUnitDirection.GetNormal();
            var alongLengthOffset = lengthUnitDirection * length / 2.0;
            var alongWidthOffset = normalVec * width / 2.0;

            resPts[0] = new Point2d(centerPt.X + alongLengthOffset.X + alongWidthOffset.X,
                centerPt.Y + alongLengthOffset.Y + alongWidthOffset.Y);
            resPts[1] = new Point2d(centerPt.X - alongLengthOffset.X + alongWidthOffset.X,
                centerPt.Y - alongLengthOffset.Y + alongWidthOffset.Y);
            resPts[2] = new Point2d(centerPt.X - alongLengthOffset.X - alongWidthOffset.X,
                centerPt.Y - alongLengthOffset.Y - alongWidthOffset.Y);
            resPts[3] = new Point2d(centerPt.X + alongLengthOffset.X - alongWidthOffset.X,
                centerPt.Y + alongLengthOffset.Y - alongWidthOffset.Y);

            return resPts;
        }

        /// <summary>
        /// 筛查非垂直面的segment2d线段
        /// </summary>
        /// <param name="botSegments3d"></param>
        /// <param name="outBotSegments2d"></param>
        /// <returns>线段2d数据是否非空</returns>
        public static bool ConvertSegment3dTo2d(this List<Segment3d> botSegments3d, out List<Segment2d> outBotSegments2d)
        {
            List<Segment2d> botSegs = new List<Segment2d>();
            foreach (var segment3d in botSegments3d)
            {
                // Vertical segments are left out because their plan projection would collapse to a
                // single point.
                if (!segment3d.IsVertical())
                {
                    botSegs.Add(segment3d.To2d());
                }
            }

            outBotSegments2d = botSegs;
            // The out list is always assigned, even when empty, and the return value only says
            // whether it has any items.
            return outBotSegments2d.Any();
        }

        public static List<Segment2d> Point2dsToSegment2ds(this List<Point2d> points, bool closure = true)
        {
            var segment2Ds = new List<Segment2d>();

            // Consecutive points that are almost equal produce no segment, which avoids
            // zero-length edges. For [A,B,B,C] with closure the result is AB, BC, CA.
            for (int i = 0; i < points.Count() - 1; i++)
            {
                if (!points[i].IsAlmostEqualTo(points[i + 1]))
                {
                    segment2Ds.Add(new Segment2d(points[i], points[i + 1]));
                }
            }

            // The Count guard makes an empty list return no segments. A closing segment is only
            // added when the last point differs from the first, so an input that is already closed
            // is not closed twice.
            if (closure && points.Count > 0 && !points[points.Count - 1].IsAlmostEqualTo(points[0]))
            {
                segment2Ds.Add(new Segment2d(points[points.Count - 1], points[0]));
            }

            return segment2Ds;
        }

        /// <summary>
        /// 每3个顶点索引index表示的三角面，若三角面属于求解平面时，这添加线段集合
        /// </summary>
        /// <param name="geo3d"></param>
        /// <param name="surfaceNormal"></param>
        /// <returns>能够表征平面的面线段数据集合</returns>
        public static List<List<Segment3d>> GetSurfaceVertices3dList(this IDBGeometry geo3d, Vector3d surfaceNormal)
        {
            var res = new List<List<Segment3d>>();
            for (int i = 0; i < geo3d.Normals.Count; i++)
            {
                // Only normals whose dot product with surfaceNormal is greater than zero are
                // taken, i.e. those facing the same side as the requested normal, using
                // IsNotGreater's comparison.
                if (!geo3d.Normals[i].Dot(surfaceNormal).IsNotGreater(0))
                {
                    // NormalIndices and VertexIndices are read as parallel triples, one per
                    // triangle, and only the first normal index of each triple decides whether the
                    // triangle matches. Each triangle is therefore added at most once, after a
                    // full scan of all triangles for every matching normal.
                    for (int j = 0; j < geo3d.NormalIndices.Count; j += 3)
                    {
                        if (geo3d.NormalIndices[j] == i)
                        {
                            int vtxIdx0 = geo3d.VertexIndices[j];
                            int vtxIdx1 = geo3d.VertexIndices[j + 1];
                            int vtxIdx2 = geo3d.VertexIndices[j + 2];
                            var groundVertices = new List<Segment3d>
                            {
                                new Segment3d(geo3d.Vertices[vtxIdx0], geo3d.Vertices[vtxIdx1]),
                                new Segment3d(geo3d.Vertices[vtxIdx1], geo3d.Vertices[vtxIdx2]),
                                new Segment3d(geo3d.Vertices[vtxIdx2], geo3d.Vertices[vtxIdx0])
                            };
                            res.Add(groundVertices);
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// 将求解平面线段集合（线段各自互联）投影到水平面
        /// </summary>
        /// <param name="surfaceSegs"></param>
        /// <param name="project2dSegOnHorizontalPlane"></param>
        /// <returns>投影到水平面上线段的构成是否闭合</returns>
        public static bool GetProjectPtsOnHorizontalPlane(List<Segment3d> surfaceSegs,
            out List<Segment2d> project2dSegOnHorizontalPlane)
        {
            project2dSegOnHorizontalPlane = new List<Segment2d>();
            foreach (var seg3d in surfaceSegs)
            {
                var vecSeg3d = new Vector3d(seg3d.StartPoint, seg3d.EndPoint);
                // Edges parallel to Z are dropped because they project to a point.
                if (!vecSeg3d.IsParallel(Vector3d.BasisZ))
                {
                    var startPt2d = seg3d.StartPoint.To2d();
                    var endPt2d = seg3d.EndPoint.To2d();
                    project2dSegOnHorizontalPlane.Add(new Segment2d(startPt2d, endPt2d));
                }
            }

            // True only when exactly three edges survive, meaning a triangle none of whose edges
            // is vertical; a triangle with one vertical edge leaves two and returns false.
            return project2dSegOnHorizontalPlane.Count == 3;
        }

        /// <summary>
        /// 求解平面包含线段集合中的点并去重，得到控制点列
        /// </summary>
        /// <param name="geVertices3dsList"></param>
        /// <returns></returns>
        public static List<Point3d> GetControlPts(List<List<Segment3d>> geVertices3dsList)
        {
            var controlPts = new List<Point3d>();
            foreach (var seg3dList in geVertices3dsList)
            {
                foreach (var sg in seg3dList)
                {
                    // Each check scans the whole list with tolerance, so the cost grows with the
                    // square of the point count; points keep the order in which they were first
                    // seen.
                    if (!controlPts.Any(x => x.IsAlmostEqualTo(sg.StartPoint)))
                    {
                        controlPts.Add(sg.StartPoint);
                    }

                    if (!controlPts.Any(x => x.IsAlmostEqualTo(sg.EndPoint)))
                    {
                        controlPts.Add(sg.EndPoint);
                    }
                }
            }

            return controlPts;
        }

        /// <summary>
        /// 3d线段数据去重（首尾反向重复线段认为是1条独立线段）
        /// </summary>
        /// <param name="segment3dList"></param>
        /// <returns></returns>
        public static List<Segment3d> RemoveDuplicatedSegment3ds(List<Segment3d> segment3dList)
        {
            List<Segment3d> retSegment3ds = new List<Segment3d>();
            foreach (var seg3d in segment3dList)
            {
                // The first occurrence is kept and order is preserved; what counts as equal is
                // decided by Segment3d.IsEqual.
                if (!retSegment3ds.Any(x => x.IsEqual(seg3d)))
                {
                    retSegment3ds.Add(seg3d);
                }
            }

            return retSegment3ds;
        }

        public static bool GetSpaceBoundarySegment3ds(this Space space,
            out List<Segment3d> spaceBoundary)
        {
            spaceBoundary = new List<Segment3d>();
            // Only the first converted loop is parsed, so any further loops are ignored. With no
            // loops the method returns false and leaves spaceBoundary as an empty list.
            var loops = JsonConverter.ConvertJsonToBoundaryLoops3d(space.BoundaryLoops);
            if (!loops.Any())
            {
                return false;
            }

            return loops.First().ParseBoundLine(out spaceBoundary);
        }

        /// <summary>
        /// 检查目标点列是否均不在圆形区域内部
        /// </summary>
        /// <param name="targetPts2dList"></param>
        /// <param name="circleBSurface2dList"></param>
        /// <param name="safetyIntCirclePt2d"></param>
        public static bool CheckPtsInCircles(List<Point2d> targetPts2dList,
            List<BoundarySurface2d> circleBSurface2dList, out List<Point2d> safetyIntCirclePt2d)
        {
            safetyIntCirclePt2d = new List<Point2d>();
            foreach (var dupIntPt in targetPts2dList)
            {
                // A point counts as inside when some region contains it and it does not lie on
                // that region's arcs; the inner loop stops at the first such region.
                bool flag = false;
                foreach (var boundarySurface2d in circleBSurface2dList)
                {
                    //点在圆范围内 且不在圆曲线上
                    if (boundarySurface2d.Contains(dupIntPt) && !CheckPtsOnCircleCurves(dupIntPt, boundarySurface2d))
                    {
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    safetyIntCirclePt2d.Add(dupIntPt);
                }
            }

            // The out list holds the points that were found inside a circle, and the method
            // returns true only when there are none.
            return !safetyIntCirclePt2d.Any();
        }

        /// <summary>
        /// 检查顶点是否在由圆弧构成的boundary2d上
        /// </summary>
        /// <param name="targetPt2d"></param>
        /// <param name="circleBSurface2d"></param>
        /// <returns></returns>
        public static bool CheckPtsOnCircleCurves(Point2d targetPt2d, BoundarySurface2d circleBSurface2d)
        {
            var surface2dCurves = circleBSurface2d.GetBoundarySurface2dCurves(false);
            for (var i = 0; i < surface2dCurves.Count; i++)
            {
                var extCrv = new Extrema2dPoint2Curve(surface2dCurves[i]);
                extCrv.Perform(targetPt2d);
                // A fixed 1e-06 tolerance is used, and the method returns true at the first
                // boundary curve the point lies on.
                if (extCrv.OnCurve(1e-06))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 圆曲线转到水平面参数化顶点控制曲线集合
        /// </summary>
        /// <param name="circleBSurface2d"></param>
        /// <returns></returns>
        public static BoundarySurface2d ConvertCircleIntoSegment2ds(BoundarySurface2d circleBSurface2d)
        {
            var surface2dCurves = circleBSurface2d.GetBoundarySurface2dCurves(false);
            var segment2dDupPts = new List<Point2d>();
            foreach (var surface2dCrv in surface2dCurves)
            {
                // Every boundary curve must be an Arc2d. Otherwise the as-cast gives null and
                // GetRadius throws.
                var tmpArc = surface2dCrv as Arc2d;
                var r = tmpArc.GetRadius();
                // The point count is based on the full circle's circumference divided by 200 and
                // rounded up. For r = 1000, 2π·1000/200 ≈ 31.4 gives 32.
                int nbPt = Convert.ToInt32(Math.Ceiling(2 * Math.PI * r / 200));
                Curve2dBreakTool curve2DTransver = new Curve2dBreakTool();
                curve2DTransver.Perform(tmpArc, nbPt);
                var nbp = curve2DTransver.NbPoint();
                for (int j = 0; j < nbp; j++)
                {
                    segment2dDupPts.Add(curve2DTransver.Point(j));
                }
            }

            // The sampled points from all arcs are combined in order into one new boundary through
            // SetBoundarySurface2d.
            return segment2dDupPts.SetBoundarySurface2d();
        }

        /// <summary>
        /// 获取有效扣减空间2d边界
        /// </summary>
        /// <param name="boundarySurface2d1">范围边界1</param>
        /// <param name="boundarySurface2d2">范围边界2</param>
        /// <param name="resIntOutSurface2d">结果面域</param>
        /// <returns>有效结果</returns>
        public static bool GetIntSurface2dOuterSurface(BoundarySurface2d boundarySurface2d1,
            BoundarySurface2d boundarySurface2d2,
            out BoundarySurface2d resIntOutSurface2d)
        {
            // On any failure the out value stays a new empty BoundarySurface2d rather than null.
            resIntOutSurface2d = new BoundarySurface2d();
            
            Geom2dIntSurface intSurface2d = new Geom2dIntSurface();
            intSurface2d.Perform(boundarySurface2d1, boundarySurface2d2, 1e-06);
            // With no inner surfaces the two regions are treated as having no usable intersection,
            // and the method returns false.
            if (intSurface2d.NbInnerSurfaces() == 0)
            {
                return false;
            }

            var outSurface = intSurface2d.OuterSurface();
            // An outer surface with no curves is treated as a failure, and resIntOutSurface2d
            // keeps its empty default.
            if (outSurface.GetBoundarySurface2dCurves(false).Any())
            {
                resIntOutSurface2d = outSurface;
                return true;
            }

            return false;
        }

        public static bool GetDisSeg2dToCurve(Point2d checkPt, ICurve2d seg2d, out Segment2d disSeg2d)
        {
            disSeg2d = null;

            Extrema2dPoint2Curve extrema2dPoint2Curve = new Extrema2dPoint2Curve(seg2d);
            extrema2dPoint2Curve.Perform(checkPt);
            // When there are no extrema the method returns false and disSeg2d stays null.
            if (extrema2dPoint2Curve.NbExt() == 0)
            {
                return false;
            }

            // Only the first extremum is used, as the foot point on the curve.
            var curvePt = extrema2dPoint2Curve.Point(0);
            // If the point already lies on the curve, the segment would have zero length, so the
            // method reports false.
            if (checkPt.IsAlmostEqualTo(curvePt))
            {
                return false;
            }

            disSeg2d = new Segment2d(checkPt, curvePt);
            return disSeg2d != null;
        }
    }
}
