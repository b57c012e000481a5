// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): curves (segments,
// arcs, lines) in 2D and 3D.
using System;

namespace FENBEVO.GeomAlgoWrapper
{
    public interface ICurve2d
    {
        Point2d GetStartPoint();

        Point2d GetEndPoint();

        double GetLength();
    }

    public interface ICurve3d
    {
        Point3d GetStartPoint();

        Point3d GetEndPoint();

        double GetLength();
    }

    public class Segment2d : ICurve2d
    {
        public Segment2d(Point2d startPoint, Point2d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point2d StartPoint { get; set; }

        public Point2d EndPoint { get; set; }

        public Point2d GetStartPoint() => StartPoint;

        public Point2d GetEndPoint() => EndPoint;

        public double GetLength() => StartPoint.Distance(EndPoint);

        public override string ToString() => $"{StartPoint},{EndPoint}";
    }

    public class Segment3d : ICurve3d
    {
        public Segment3d(Point3d startPoint, Point3d endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public Point3d GetStartPoint() => StartPoint;

        public Point3d GetEndPoint() => EndPoint;

        public double GetLength() => StartPoint.Distance(EndPoint);

        /// <summary>The segment's plan: its projection onto the XY plane.</summary>
        public Segment2d ToLine2d() => new Segment2d(new Point2d(StartPoint.X, StartPoint.Y), new Point2d(EndPoint.X, EndPoint.Y));

        public override string ToString() => $"{StartPoint},{EndPoint}";
    }

    /// <summary>A circular arc: centre, radius, start angle and signed sweep (positive = counter-clockwise).</summary>
    public class Arc2d : ICurve2d
    {
        /// <summary>The arc from start to end through onArc.</summary>
        public Arc2d(Point2d start, Point2d end, Point2d onArc)
        {
            Center = Geom.Circumcenter(start, onArc, end);
            Radius = Center.Distance(start);
            StartAngle = AngleOf(start);
            double toEnd = Geom.Positive(AngleOf(end) - StartAngle);
            double toOn = Geom.Positive(AngleOf(onArc) - StartAngle);
            Sweep = toOn <= toEnd ? toEnd : toEnd - 2 * Math.PI;
        }

        /// <summary>The arc about center from start to the direction of end, clockwise or not.</summary>
        public Arc2d(Point2d center, Point2d start, Point2d end, bool isClockwise)
        {
            Center = center;
            Radius = center.Distance(start);
            StartAngle = AngleOf(start);
            double ccw = Geom.Positive(AngleOf(end) - StartAngle);
            if (ccw < 1e-12)
            {
                ccw = 2 * Math.PI;
            }
            Sweep = isClockwise ? ccw - 2 * Math.PI : ccw;
            if (isClockwise && Sweep == 0)
            {
                Sweep = -2 * Math.PI;
            }
        }

        internal Point2d Center { get; }

        internal double Radius { get; }

        internal double StartAngle { get; private set; }

        internal double Sweep { get; private set; }

        public Point2d GetCenterPoint() => Center;

        public double GetRadius() => Radius;

        public Point2d GetStartPoint() => PointAt(StartAngle);

        public Point2d GetEndPoint() => PointAt(StartAngle + Sweep);

        public Point2d GetMidPoint() => PointAt(StartAngle + Sweep / 2);

        /// <summary>The unsigned angle the arc spans, in radians.</summary>
        public double GetCentralAngle() => Math.Abs(Sweep);

        public double GetLength() => Radius * Math.Abs(Sweep);

        public bool IsClockwise() => Sweep < 0;

        /// <summary>Runs the arc the other way: from its end to its start.</summary>
        public void Reverse()
        {
            StartAngle += Sweep;
            Sweep = -Sweep;
        }

        internal Point2d PointAt(double angle) => new Point2d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle));

        internal double AngleOf(Point2d p) => Math.Atan2(p.Y - Center.Y, p.X - Center.X);

        /// <summary>Whether the direction of p from the centre lies within the arc's sweep.</summary>
        internal bool SweepContains(Point2d p, double angularTolerance = 1e-12)
        {
            double a = Sweep >= 0 ? Geom.Positive(AngleOf(p) - StartAngle) : Geom.Positive(StartAngle - AngleOf(p));
            return a <= Math.Abs(Sweep) + angularTolerance || a >= 2 * Math.PI - angularTolerance;
        }

        public override string ToString() => $"{GetStartPoint()},{GetEndPoint()},{GetMidPoint()}";
    }

    /// <summary>A circular arc in space: counter-clockwise about its normal from start to end.</summary>
    public class Arc3d : ICurve3d
    {
        /// <summary>The arc from start to end through onArc.</summary>
        public Arc3d(Point3d start, Point3d end, Point3d onArc)
        {
            Normal = (onArc - start).Crossed(end - onArc).Normalized();
            var u = onArc - start;
            var v = end - start;
            var w = u.Crossed(v);
            // circumcentre of the triangle start, onArc, end
            var toCenter = (w.Crossed(u) * v.Dot(v) + v.Crossed(w) * u.Dot(u)) / (2 * w.Dot(w));
            Center = start.Translated(toCenter);
            Start = start;
            End = end;
        }

        public Arc3d(Vector3d normal, Point3d center, Point3d start, Point3d end)
        {
            Normal = normal.Normalized();
            Center = center;
            Start = start;
            End = end;
        }

        private Vector3d Normal { get; }

        private Point3d Center { get; }

        private Point3d Start { get; }

        private Point3d End { get; }

        public Point3d GetCenterPoint() => Center;

        public Point3d GetStartPoint() => Start;

        public Point3d GetEndPoint() => End;

        public Vector3d GetNormal() => Normal;

        public double GetRadius() => Center.Distance(Start);

        /// <summary>The angle swept counter-clockwise about the normal from start to end.</summary>
        public double GetCentralAngle()
        {
            var a = Start - Center;
            var b = End - Center;
            double angle = Math.Atan2(Normal.Dot(a.Crossed(b)), a.Dot(b));
            return angle <= 1e-12 ? angle + 2 * Math.PI : angle;
        }

        public double GetLength() => GetRadius() * GetCentralAngle();
    }

    /// <summary>An unbounded line through Origin along the unit vector Direction.</summary>
    public class Line2d : ICurve2d
    {
        public Line2d(Point2d origin, Vector2d direction)
        {
            Origin = origin;
            Direction = direction.Normalized();
        }

        public Line2d(Point2d p1, Point2d p2) : this(p1, new Vector2d(p1, p2))
        {
        }

        public Point2d Origin { get; set; }

        public Vector2d Direction { get; set; }

        public Point2d GetStartPoint() => Origin;

        public Point2d GetEndPoint() => Origin.Translated(Direction);

        public double GetLength() => double.PositiveInfinity;
    }
}
