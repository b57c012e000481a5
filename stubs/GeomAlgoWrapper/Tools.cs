// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): the algorithms
// (closest points, intersections, offsets, breaking curves) and their shared math.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace FENBEVO.GeomAlgoWrapper
{
    /// <summary>The feet of the perpendiculars from a point on a curve, nearest first.</summary>
    public class Extrema2dPoint2Curve : IDisposable
    {
        private readonly ICurve2d curve;

        private Point2d point;

        private List<Point2d> feet = new List<Point2d>();

        public Extrema2dPoint2Curve(ICurve2d curve)
        {
            this.curve = curve;
        }

        public void Perform(Point2d p)
        {
            point = p;
            feet = Geom.Projections(curve, p).OrderBy(q => q.Distance(p)).ToList();
        }

        public int NbExt() => feet.Count;

        public Point2d Point(int index) => feet[index];

        public double Distance(int index) => feet[index].Distance(point);

        /// <summary>Whether the point lies on the curve within the tolerance.</summary>
        public bool OnCurve(double tolerance) => Geom.Distance(curve, point) <= tolerance;

        public void Dispose()
        {
        }
    }

    /// <summary>Orthogonal projection of a point on a curve.</summary>
    public class Geom2dProjPntCurve
    {
        private Point2d point;

        private List<Point2d> feet = new List<Point2d>();

        public void Init(Point2d p, ICurve2d curve)
        {
            point = p;
            feet = Geom.Projections(curve, p).OrderBy(q => q.Distance(p)).ToList();
        }

        public int NbPoints() => feet.Count;

        public Point2d NearestPoint() => feet[0];

        public double? NearestDistance() => feet.Count == 0 ? (double?)null : feet[0].Distance(point);
    }

    /// <summary>Intersection of two curves: crossing points, shared pieces and their least distance.</summary>
    public class Geom2dIntCurve : IDisposable
    {
        private readonly List<Point2d> points = new List<Point2d>();

        private readonly List<ICurve2d> overlaps = new List<ICurve2d>();

        private ICurve2d first;

        private ICurve2d second;

        public void Perform(ICurve2d curve1, ICurve2d curve2)
        {
            first = curve1;
            second = curve2;
            points.Clear();
            overlaps.Clear();
            Geom.Intersect(curve1, curve2, points, overlaps);
        }

        public int NbPoints() => points.Count;

        public Point2d Point(int index) => points[index];

        public int NbCurves() => overlaps.Count;

        public ICurve2d Curve(int index) => overlaps[index];

        public double MinDistance() => Geom.CurveDistance(first, second);

        public void Dispose()
        {
        }
    }

    /// <summary>Points that split a curve into equal parts.</summary>
    public class Curve2dBreakTool : IDisposable
    {
        private List<Point2d> points = new List<Point2d>();

        public void Perform(ICurve2d curve, int parts)
        {
            points = Geom.Divide(curve, parts);
        }

        public int NbPoint() => points.Count;

        public Point2d Point(int index) => points[index];

        public void Dispose()
        {
        }
    }

    /// <summary>Offsets the outer loop of a surface: a positive distance grows it, a negative one shrinks it.</summary>
    public class Geom2dOffsetTool
    {
        public BoundarySurface2d Perform(BoundarySurface2d surface, double distance)
        {
            var path = Geom.ToPath(surface);
            if (Clipper.Area(path) < 0)
            {
                path.Reverse();
            }
            var paths = Clipper.InflatePaths(new PathsD { path }, distance, JoinType.Miter, EndType.Polygon, 1e3, Geom.Decimals);
            return Geom.ToSurfaces(paths).OrderByDescending(s => s.GetArea()).FirstOrDefault() ?? new BoundarySurface2d();
        }
    }

    /// <summary>Boolean operations on two surfaces: the common parts (inner) and the union (outer).</summary>
    public class Geom2dIntSurface : IDisposable
    {
        private List<BoundarySurface2d> inner = new List<BoundarySurface2d>();

        private BoundarySurface2d outer = new BoundarySurface2d();

        /// <summary>False when a surface is not a closed region.</summary>
        public bool Perform(BoundarySurface2d surface1, BoundarySurface2d surface2, double tolerance)
        {
            PathsD a = Geom.ToPaths(surface1), b = Geom.ToPaths(surface2);
            inner = Geom.ToSurfaces(Clipper.Intersect(a, b, FillRule.EvenOdd, Geom.Decimals))
                .Where(s => s.GetArea() > tolerance).ToList();
            outer = Geom.ToSurfaces(Clipper.Union(a, b, FillRule.EvenOdd, Geom.Decimals))
                .OrderByDescending(s => s.GetArea()).FirstOrDefault() ?? new BoundarySurface2d();
            return a[0].Count > 2 && b[0].Count > 2;
        }

        public int NbInnerSurfaces() => inner.Count;

        public BoundarySurface2d InnerSurface(int index) => inner[index];

        public BoundarySurface2d OuterSurface() => outer;

        public void Dispose()
        {
        }
    }

    /// <summary>Shortest paths between two points that stay inside a surface (around its holes and concave corners).</summary>
    public class Geom2dMinDistanceTool
    {
        private readonly BoundarySurface2d surface;

        private readonly double tolerance;

        private readonly List<ICurve2d> edges;

        private readonly List<Point2d> corners;

        private List<Segment2d> path = new List<Segment2d>();

        public Geom2dMinDistanceTool(BoundarySurface2d surface, double tolerance)
        {
            this.surface = surface;
            this.tolerance = tolerance;
            var loops = new List<BoundarySurface2d> { surface };
            loops.AddRange(Enumerable.Range(0, surface.NbHole()).Select(surface.Hole));
            edges = loops.SelectMany(Geom.Loop).ToList();
            corners = loops.SelectMany(l => Geom.ToPath(l, 16)).Select(p => new Point2d(p.x, p.y)).ToList();
        }

        public void Perform(Point2d from, Point2d to)
        {
            path = new List<Segment2d>();
            if (!Inside(from) || !Inside(to))
            {
                return;
            }
            var nodes = new List<Point2d> { from, to };
            nodes.AddRange(corners);
            int n = nodes.Count;
            var dist = Enumerable.Repeat(double.MaxValue, n).ToArray();
            var prev = Enumerable.Repeat(-1, n).ToArray();
            var done = new bool[n];
            dist[0] = 0;
            while (true)
            {
                int u = -1;
                for (int i = 0; i < n; i++)
                {
                    if (!done[i] && dist[i] < double.MaxValue && (u < 0 || dist[i] < dist[u]))
                    {
                        u = i;
                    }
                }
                if (u < 0 || u == 1)
                {
                    break;
                }
                done[u] = true;
                for (int v = 0; v < n; v++)
                {
                    double d = dist[u] + nodes[u].Distance(nodes[v]);
                    if (!done[v] && d < dist[v] && Visible(nodes[u], nodes[v]))
                    {
                        dist[v] = d;
                        prev[v] = u;
                    }
                }
            }
            for (int v = 1; prev[v] >= 0; v = prev[v])
            {
                path.Insert(0, new Segment2d(nodes[prev[v]], nodes[v]));
            }
        }

        public int NbPaths() => path.Count;

        public Segment2d Path(int index) => path[index];

        private bool Inside(Point2d p)
        {
            if (edges.Any(e => Geom.Distance(e, p) <= tolerance))
            {
                return true;
            }
            return surface.Contains(p, tolerance)
                && !Enumerable.Range(0, surface.NbHole()).Any(i => surface.Hole(i).Contains(p, 0));
        }

        /// <summary>Whether the straight way from a to b stays inside: every piece between its meetings with the boundary has its middle inside.</summary>
        private bool Visible(Point2d a, Point2d b)
        {
            var seg = new Segment2d(a, b);
            var cuts = new List<Point2d> { a, b };
            var overlaps = new List<ICurve2d>();
            foreach (var e in edges)
            {
                Geom.Intersect(seg, e, cuts, overlaps);
            }
            var ordered = cuts.OrderBy(p => p.Distance(a)).ToList();
            for (int i = 0; i + 1 < ordered.Count; i++)
            {
                if (!Inside(ordered[i].Mid(ordered[i + 1])))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>Builds closed regions from loose curves: the largest closed loop is the outer boundary, the others are the inner surfaces.</summary>
    public class GcBoundarySurface
    {
        private readonly double tolerance;

        private readonly List<ICurve2d> curves = new List<ICurve2d>();

        private readonly List<BoundarySurface2d> loops = new List<BoundarySurface2d>();

        private BoundarySurface2d outer;

        public GcBoundarySurface(double tolerance = Geom.Tolerance)
        {
            this.tolerance = tolerance;
        }

        public void AppendBoudary(ICurve2d curve)
        {
            curves.Add(curve);
        }

        public void Perform()
        {
            loops.Clear();
            var unused = new List<ICurve2d>(curves);
            while (unused.Count > 0)
            {
                var chain = new List<ICurve2d> { unused[0] };
                unused.RemoveAt(0);
                while (!chain.Last().GetEndPoint().IsEqual(chain[0].GetStartPoint(), tolerance))
                {
                    var end = chain.Last().GetEndPoint();
                    int next = unused.FindIndex(c => c.GetStartPoint().IsEqual(end, tolerance) || c.GetEndPoint().IsEqual(end, tolerance));
                    if (next < 0)
                    {
                        chain = null;
                        break;
                    }
                    var c = unused[next];
                    unused.RemoveAt(next);
                    chain.Add(c.GetStartPoint().IsEqual(end, tolerance) ? c : Geom.Reversed(c));
                }
                if (chain != null)
                {
                    var loop = new BoundarySurface2d();
                    chain.ForEach(loop.AppendBoundary);
                    loops.Add(loop);
                }
            }
            outer = loops.OrderByDescending(l => Math.Abs(l.SignedArea())).FirstOrDefault();
            loops.Remove(outer);
        }

        public bool HasOutBoundary() => outer != null;

        public BoundarySurface2d OutBoundary() => outer;

        public int NbSurface() => loops.Count;

        public BoundarySurface2d Surface(int index) => loops[index];
    }

    /// <summary>Tolerances and the math the types and tools share.</summary>
    internal static class Geom
    {
        public const double Tolerance = 1e-6;

        public const double AngularTolerance = 1e-6;

        /// <summary>Decimal places Clipper keeps.</summary>
        public const int Decimals = 4;

        public static ICurve2d Reversed(ICurve2d c)
        {
            return c is Arc2d arc ? new Arc2d(arc.GetEndPoint(), arc.GetStartPoint(), arc.GetMidPoint()) : new Segment2d(c.GetEndPoint(), c.GetStartPoint());
        }

        /// <summary>The angle brought into [0, 2 pi).</summary>
        public static double Positive(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static Point2d Circumcenter(Point2d a, Point2d b, Point2d c)
        {
            double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            double a2 = a.X * a.X + a.Y * a.Y, b2 = b.X * b.X + b.Y * b.Y, c2 = c.X * c.X + c.Y * c.Y;
            return new Point2d((a2 * (b.Y - c.Y) + b2 * (c.Y - a.Y) + c2 * (a.Y - b.Y)) / d,
                (a2 * (c.X - b.X) + b2 * (a.X - c.X) + c2 * (b.X - a.X)) / d);
        }

        /// <summary>The point of the curve nearest to p.</summary>
        public static Point2d ClosestPoint(ICurve2d curve, Point2d p)
        {
            switch (curve)
            {
                case Arc2d arc:
                    if (arc.SweepContains(p) && !p.IsEqual(arc.Center, 1e-12))
                    {
                        return arc.PointAt(arc.AngleOf(p));
                    }
                    Point2d s = arc.GetStartPoint(), e = arc.GetEndPoint();
                    return p.Distance(s) <= p.Distance(e) ? s : e;
                case Line2d line:
                    return line.Origin.Translated(line.Direction * (p - line.Origin).Dot(line.Direction));
                default:
                    return ClosestOnSegment(curve.GetStartPoint(), curve.GetEndPoint(), p);
            }
        }

        public static Point2d ClosestOnSegment(Point2d a, Point2d b, Point2d p)
        {
            var ab = b - a;
            double l2 = ab.Dot(ab);
            double t = l2 == 0 ? 0 : Math.Clamp((p - a).Dot(ab) / l2, 0, 1);
            return a.Translated(ab * t);
        }

        public static double Distance(ICurve2d curve, Point2d p) => p.Distance(ClosestPoint(curve, p));

        /// <summary>How many times the closed loop of curves winds around p (counter-clockwise positive).</summary>
        public static int WindingNumber(IEnumerable<ICurve2d> loop, Point2d p)
        {
            double total = 0;
            foreach (var c in loop)
            {
                var a = c.GetStartPoint() - p;
                var b = c.GetEndPoint() - p;
                total += Math.Atan2(a.Crossed(b), a.Dot(b));
                if (c is Arc2d arc && p.Distance(arc.Center) < arc.Radius)
                {
                    // inside the circular segment between chord and arc the arc winds once more than its chord
                    var chord = c.GetEndPoint() - c.GetStartPoint();
                    double side = chord.Crossed(p - c.GetStartPoint());
                    double midSide = chord.Crossed(arc.GetMidPoint() - c.GetStartPoint());
                    if (side == 0)
                    {
                        // on the chord the chord's half turn has no sign of its own: the arc turns away from its middle
                        total += -Math.Sign(midSide) * Math.PI - Math.Atan2(a.Crossed(b), a.Dot(b));
                    }
                    else if (side * midSide > 0)
                    {
                        total += Math.Sign(arc.Sweep) * 2 * Math.PI;
                    }
                }
            }
            return (int)Math.Round(total / (2 * Math.PI));
        }
        /// <summary>The points where the two curves cross, and the pieces they share (collinear segments).</summary>
        public static void Intersect(ICurve2d c1, ICurve2d c2, List<Point2d> points, List<ICurve2d> overlaps)
        {
            if (c1 is Arc2d a1 && c2 is Arc2d a2)
            {
                foreach (var p in CircleCircle(a1, a2))
                {
                    AddPoint(points, p);
                }
                if (points.Count == 2 && a1.Center.IsEqual(a2.Center, Tolerance) && Math.Abs(a1.Radius - a2.Radius) <= Tolerance)
                {
                    // one circle: the piece of a1 between the shared points is common when its middle lies on a2
                    double t0 = ArcParameter(a1, points[0]), t1 = ArcParameter(a1, points[1]);
                    var mid = a1.PointAt(a1.StartAngle + (t0 + t1) / 2);
                    if (Distance(a2, mid) <= Tolerance && points[0].Distance(points[1]) > Tolerance)
                    {
                        overlaps.Add(new Arc2d(points[0], points[1], mid));
                        points.Clear();
                    }
                }
                return;
            }
            if (c1 is Arc2d arc || c2 is Arc2d)
            {
                arc = c1 as Arc2d ?? (Arc2d)c2;
                var other = c1 is Arc2d ? c2 : c1;
                foreach (var p in LineCircle(other, arc))
                {
                    AddPoint(points, p);
                }
                return;
            }
            Point2d p1 = c1.GetStartPoint(), q1 = c1.GetEndPoint(), p2 = c2.GetStartPoint(), q2 = c2.GetEndPoint();
            Vector2d d1 = q1 - p1, d2 = q2 - p2;
            double denom = d1.Crossed(d2);
            if (Math.Abs(denom) <= AngularTolerance * d1.Length * d2.Length)
            {
                if (Distance(new Line2d(p1, d1), p2) > Tolerance)
                {
                    return;
                }
                // collinear: the shared piece, parameterised along c1's direction
                var u = d1.Normalized();
                double t2a = (p2 - p1).Dot(u), t2b = (q2 - p1).Dot(u);
                double lo = Math.Max(c1 is Line2d ? double.MinValue : 0, c2 is Line2d ? double.MinValue : Math.Min(t2a, t2b));
                double hi = Math.Min(c1 is Line2d ? double.MaxValue : d1.Length, c2 is Line2d ? double.MaxValue : Math.Max(t2a, t2b));
                if (hi - lo > Tolerance)
                {
                    overlaps.Add(new Segment2d(p1.Translated(u * lo), p1.Translated(u * hi)));
                }
                else if (hi - lo >= -Tolerance)
                {
                    AddPoint(points, p1.Translated(u * ((lo + hi) / 2)));
                }
                return;
            }
            double t = (p2 - p1).Crossed(d2) / denom;
            double s = (p2 - p1).Crossed(d1) / denom;
            if (InRange(c1, t, d1.Length) && InRange(c2, s, d2.Length))
            {
                AddPoint(points, p1.Translated(d1 * t));
            }
        }

        /// <summary>The signed angle from the arc's start to the direction of p, taken the arc's way round.</summary>
        private static double ArcParameter(Arc2d arc, Point2d p)
        {
            double t = arc.Sweep >= 0 ? Positive(arc.AngleOf(p) - arc.StartAngle) : Positive(arc.StartAngle - arc.AngleOf(p));
            // a point at the start may come out a full turn on
            t = t > Math.Abs(arc.Sweep) + 1e-9 ? t - 2 * Math.PI : t;
            return arc.Sweep >= 0 ? t : -t;
        }

        private static bool InRange(ICurve2d c, double t, double length)
        {
            double tol = Tolerance / Math.Max(length, Tolerance);
            return c is Line2d || (t >= -tol && t <= 1 + tol);
        }

        private static void AddPoint(List<Point2d> points, Point2d p)
        {
            if (!points.Any(q => q.IsEqual(p, Tolerance)))
            {
                points.Add(p);
            }
        }

        private static IEnumerable<Point2d> LineCircle(ICurve2d line, Arc2d arc)
        {
            var foot = new Line2d(line.GetStartPoint(), line.GetEndPoint());
            var f = ClosestPoint(foot, arc.Center);
            double h = f.Distance(arc.Center);
            if (h > arc.Radius + Tolerance)
            {
                yield break;
            }
            double half = Math.Sqrt(Math.Max(0, arc.Radius * arc.Radius - h * h));
            foreach (var p in new[] { f.Translated(foot.Direction * -half), f.Translated(foot.Direction * half) })
            {
                if (Distance(line, p) <= Tolerance && Distance(arc, p) <= Tolerance)
                {
                    yield return p;
                }
            }
        }

        private static IEnumerable<Point2d> CircleCircle(Arc2d a, Arc2d b)
        {
            double d = a.Center.Distance(b.Center);
            var found = new List<Point2d>();
            if (d <= Tolerance)
            {
                // concentric: only shared ends can be common points
                found.AddRange(new[] { a.GetStartPoint(), a.GetEndPoint(), b.GetStartPoint(), b.GetEndPoint() });
            }
            else if (d <= a.Radius + b.Radius + Tolerance && d >= Math.Abs(a.Radius - b.Radius) - Tolerance)
            {
                double x = (d * d + a.Radius * a.Radius - b.Radius * b.Radius) / (2 * d);
                double h = Math.Sqrt(Math.Max(0, a.Radius * a.Radius - x * x));
                var u = (b.Center - a.Center) / d;
                var m = a.Center.Translated(u * x);
                var n = new Vector2d(-u.Y, u.X);
                found.Add(m.Translated(n * h));
                found.Add(m.Translated(n * -h));
            }
            return found.Where(p => Distance(a, p) <= Tolerance && Distance(b, p) <= Tolerance);
        }

        /// <summary>The least distance between two curves (0 where they meet).</summary>
        public static double CurveDistance(ICurve2d c1, ICurve2d c2)
        {
            var points = new List<Point2d>();
            var overlaps = new List<ICurve2d>();
            Intersect(c1, c2, points, overlaps);
            if (points.Count > 0 || overlaps.Count > 0)
            {
                return 0;
            }
            return Math.Min(Candidates(c1, c2).Min(p => Distance(c2, p)), Candidates(c2, c1).Min(p => Distance(c1, p)));
        }

        /// <summary>Points of c where its distance to other can be least: its ends and, on an arc, the radial feet.</summary>
        private static IEnumerable<Point2d> Candidates(ICurve2d c, ICurve2d other)
        {
            yield return c.GetStartPoint();
            yield return c.GetEndPoint();
            if (c is Arc2d arc)
            {
                var targets = new List<Point2d> { ClosestPoint(other, arc.Center) };
                if (other is Arc2d o)
                {
                    targets.Add(o.Center);
                }
                foreach (var t in targets.Where(t => !t.IsEqual(arc.Center, 1e-12)))
                {
                    foreach (var p in new[] { arc.PointAt(arc.AngleOf(t)), arc.PointAt(arc.AngleOf(t) + Math.PI) })
                    {
                        if (arc.SweepContains(p))
                        {
                            yield return p;
                        }
                    }
                }
            }
        }

        /// <summary>The feet of the perpendiculars from p on the curve (none when p projects beyond its ends).</summary>
        public static List<Point2d> Projections(ICurve2d curve, Point2d p)
        {
            var ret = new List<Point2d>();
            if (curve is Arc2d arc)
            {
                if (!p.IsEqual(arc.Center, 1e-12))
                {
                    ret.AddRange(new[] { arc.PointAt(arc.AngleOf(p)), arc.PointAt(arc.AngleOf(p) + Math.PI) }
                        .Where(q => arc.SweepContains(q, 1e-9)));
                }
                return ret;
            }
            var foot = ClosestPoint(new Line2d(curve.GetStartPoint(), curve.GetEndPoint()), p);
            if (curve is Line2d || Distance(curve, foot) <= Tolerance)
            {
                ret.Add(foot);
            }
            return ret;
        }

        /// <summary>The points that split the curve into n equal parts (n + 1 points).</summary>
        public static List<Point2d> Divide(ICurve2d curve, int n)
        {
            var ret = new List<Point2d>();
            for (int i = 0; i <= n; i++)
            {
                ret.Add(curve is Arc2d arc
                    ? arc.PointAt(arc.StartAngle + arc.Sweep * i / n)
                    : curve.GetStartPoint().Interpolate(curve.GetEndPoint(), (double)i / n));
            }
            return ret;
        }

        /// <summary>The loop as a polygon: arcs are sampled so that no chord strays more than 0.05 from its arc.</summary>
        public static PathD ToPath(BoundarySurface2d loop, int arcPieces = 0)
        {
            var path = new PathD();
            for (int i = 0; i < loop.NbCurves(); i++)
            {
                var c = loop.Curve(i);
                int n = 1;
                if (c is Arc2d && arcPieces > 0)
                {
                    n = arcPieces;
                }
                else if (c is Arc2d arc)
                {
                    double step = 2 * Math.Acos(1 - Math.Min(0.05, arc.Radius) / arc.Radius);
                    n = Math.Clamp((int)Math.Ceiling(Math.Abs(arc.Sweep) / step), 2, 1024);
                }
                path.AddRange(Divide(c, n).Take(n).Select(p => new PointD(p.X, p.Y)));
            }
            return path;
        }

        /// <summary>Clipper's polygons as surfaces: each outer ring gets the holes that lie in it.</summary>
        public static List<BoundarySurface2d> ToSurfaces(PathsD paths)
        {
            var outers = paths.Where(p => Clipper.Area(p) > 0).Select(FromPath).ToList();
            foreach (var hole in paths.Where(p => Clipper.Area(p) < 0).Select(FromPath))
            {
                var inside = hole.Curve(0).GetStartPoint().Mid(hole.Curve(0).GetEndPoint());
                outers.FirstOrDefault(o => WindingNumber(Loop(o), inside) != 0)?.AddHole(hole);
            }
            return outers;
        }

        private static BoundarySurface2d FromPath(PathD path)
        {
            var surface = new BoundarySurface2d();
            for (int i = 0; i < path.Count; i++)
            {
                PointD a = path[i], b = path[(i + 1) % path.Count];
                surface.AppendBoundary(new Segment2d(new Point2d(a.x, a.y), new Point2d(b.x, b.y)));
            }
            return surface;
        }

        public static IEnumerable<ICurve2d> Loop(BoundarySurface2d surface)
        {
            return Enumerable.Range(0, surface.NbCurves()).Select(surface.Curve);
        }

        /// <summary>The surface with its holes as Clipper paths.</summary>
        public static PathsD ToPaths(BoundarySurface2d surface)
        {
            var paths = new PathsD { ToPath(surface) };
            for (int i = 0; i < surface.NbHole(); i++)
            {
                paths.Add(ToPath(surface.Hole(i)));
            }
            return paths;
        }
    }
}
