// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): planar regions with
// holes, bounding boxes and planes.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace FENBEVO.GeomAlgoWrapper
{
    /// <summary>A closed loop of curves (the outer boundary) with holes.</summary>
    public class BoundarySurface2d : IDisposable
    {
        private readonly List<ICurve2d> curves = new List<ICurve2d>();

        private readonly List<BoundarySurface2d> holes = new List<BoundarySurface2d>();

        public void AppendBoundary(ICurve2d curve)
        {
            curves.Add(curve);
        }

        public void AddHole(BoundarySurface2d hole)
        {
            holes.Add(hole);
        }

        public int NbCurves() => curves.Count;

        public ICurve2d Curve(int index) => curves[index];

        public int NbHole() => holes.Count;

        public BoundarySurface2d Hole(int index) => holes[index];

        /// <summary>The area inside the outer loop less the holes' areas.</summary>
        public double GetArea()
        {
            return Math.Abs(SignedArea()) - holes.Sum(h => Math.Abs(h.SignedArea()));
        }

        public bool IsClockWise() => SignedArea() < 0;

        /// <summary>Turns the outer loop the other way round.</summary>
        public void Reverse()
        {
            var reversed = curves.Select(Geom.Reversed).Reverse().ToList();
            curves.Clear();
            curves.AddRange(reversed);
        }

        public void Dispose()
        {
        }

        /// <summary>Whether the curve lies in the outer loop: its ends and the points that halve it are inside or on it.</summary>
        public bool Contains(ICurve2d curve, double tolerance = Geom.Tolerance)
        {
            return Geom.Divide(curve, 2).All(p => Contains(p, tolerance));
        }

        /// <summary>Whether the other region lies in this one: what of it is outside (holes count as outside) is no wider than the tolerance.</summary>
        public bool Contains(BoundarySurface2d surface, double tolerance = Geom.Tolerance)
        {
            var outside = Clipper.Difference(new PathsD { Geom.ToPath(surface) }, Geom.ToPaths(this), FillRule.EvenOdd, Geom.Decimals);
            return outside.Sum(p => Math.Abs(Clipper.Area(p))) <= tolerance * Geom.Loop(surface).Sum(c => c.GetLength());
        }

        /// <summary>Whether the point is inside the outer loop or within tolerance of it (holes are not looked at).</summary>
        public bool Contains(Point2d point, double tolerance = Geom.Tolerance)
        {
            if (curves.Any(c => Geom.Distance(c, point) <= tolerance))
            {
                return true;
            }
            return Math.Abs(Geom.WindingNumber(curves, point)) > 0;
        }

        internal double SignedArea()
        {
            double area = 0;
            foreach (var c in curves)
            {
                Point2d a = c.GetStartPoint(), b = c.GetEndPoint();
                area += (a.X * b.Y - b.X * a.Y) / 2;
                if (c is Arc2d arc)
                {
                    // the circular segment between chord and arc, signed by the arc's turning
                    area += arc.Radius * arc.Radius / 2 * (arc.Sweep - Math.Sin(arc.Sweep));
                }
            }
            return area;
        }
    }

    public class BoundingBox2d
    {
        public BoundingBox2d()
        {
            Min = new Point2d(double.MaxValue, double.MaxValue);
            Max = new Point2d(double.MinValue, double.MinValue);
        }

        public BoundingBox2d(IEnumerable<Point2d> points) : this()
        {
            foreach (var p in points)
            {
                Add(p);
            }
        }

        public Point2d Min { get; set; }

        public Point2d Max { get; set; }

        public Point2d Center => Min.Mid(Max);

        public void Add(Point2d p)
        {
            Min = new Point2d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y));
            Max = new Point2d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y));
        }

        public void Add(BoundingBox2d box)
        {
            Add(box.Min);
            Add(box.Max);
        }

        public bool IsOut(Point2d p)
        {
            return p.X < Min.X || p.X > Max.X || p.Y < Min.Y || p.Y > Max.Y;
        }

        public bool IsOut(BoundingBox2d box)
        {
            return box.Max.X < Min.X || box.Min.X > Max.X || box.Max.Y < Min.Y || box.Min.Y > Max.Y;
        }
    }

    public class BoundingBox3d
    {
        public BoundingBox3d()
        {
            Min = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Max = new Point3d(double.MinValue, double.MinValue, double.MinValue);
        }

        public BoundingBox3d(IEnumerable<Point3d> points) : this()
        {
            foreach (var p in points)
            {
                Add(p);
            }
        }

        public Point3d Min { get; set; }

        public Point3d Max { get; set; }

        public Point3d Center => Min.Mid(Max);

        public void Add(Point3d p)
        {
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public void Add(BoundingBox3d box)
        {
            Add(box.Min);
            Add(box.Max);
        }

        public bool IsOut(Point3d p)
        {
            return p.X < Min.X || p.X > Max.X || p.Y < Min.Y || p.Y > Max.Y || p.Z < Min.Z || p.Z > Max.Z;
        }

        public bool IsOut(BoundingBox3d box)
        {
            return box.Max.X < Min.X || box.Min.X > Max.X || box.Max.Y < Min.Y || box.Min.Y > Max.Y
                || box.Max.Z < Min.Z || box.Min.Z > Max.Z;
        }
    }

    /// <summary>The plane through three points.</summary>
    public class Plane
    {
        private readonly Point3d location;

        private readonly Vector3d normal;

        public Plane(Point3d p1, Point3d p2, Point3d p3)
        {
            location = p1;
            normal = (p2 - p1).Crossed(p3 - p1).Normalized();
        }

        public Point3d GetLocation() => location;

        public Vector3d GetNormal() => normal;

        /// <summary>The unsigned distance of the point from the plane.</summary>
        public double Distance(Point3d p) => Math.Abs((p - location).Dot(normal));
    }
}
