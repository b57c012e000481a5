// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): the algorithms
// (closest points, intersections, offsets, breaking curves) and their shared math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.GeomAlgoWrapper
{
    /// <summary>Tolerances and the math the types and tools share.</summary>
    internal static class Geom
    {
        public const double Tolerance = 1e-6;

        public const double AngularTolerance = 1e-9;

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
                    if (side * midSide > 0)
                    {
                        total += Math.Sign(arc.Sweep) * 2 * Math.PI;
                    }
                }
            }
            return (int)Math.Round(total / (2 * Math.PI));
        }
    }
}
