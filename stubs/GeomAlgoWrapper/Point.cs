// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): points and vectors.
using System;

namespace FENBEVO.GeomAlgoWrapper
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Distance(Point2d other)
        {
            return Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }

        public bool IsEqual(Point2d other, double tolerance = Geom.Tolerance)
        {
            return Distance(other) <= tolerance;
        }

        public Point2d Translated(Vector2d v)
        {
            return new Point2d(X + v.X, Y + v.Y);
        }

        public void Translate(Vector2d v)
        {
            X += v.X;
            Y += v.Y;
        }

        public Point2d Mid(Point2d other)
        {
            return Interpolate(other, 0.5);
        }

        /// <summary>The point at parameter t on the way from this point (0) to other (1).</summary>
        public Point2d Interpolate(Point2d other, double t)
        {
            return new Point2d(X + (other.X - X) * t, Y + (other.Y - Y) * t);
        }

        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator +(Point2d p, Vector2d v) => p.Translated(v);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);

        public override bool Equals(object obj) => obj is Point2d p && p == this;

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => $"({X},{Y})";
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Distance(Point3d other)
        {
            return (other - this).Length;
        }

        public bool IsEqual(Point3d other, double tolerance = Geom.Tolerance)
        {
            return Distance(other) <= tolerance;
        }

        public Point3d Translated(Vector3d v)
        {
            return new Point3d(X + v.X, Y + v.Y, Z + v.Z);
        }

        public void Translate(Vector3d v)
        {
            X += v.X;
            Y += v.Y;
            Z += v.Z;
        }

        public Point3d Mid(Point3d other)
        {
            return Interpolate(other, 0.5);
        }

        /// <summary>The point at parameter t on the way from this point (0) to other (1).</summary>
        public Point3d Interpolate(Point3d other, double t)
        {
            return new Point3d(X + (other.X - X) * t, Y + (other.Y - Y) * t, Z + (other.Z - Z) * t);
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => p.Translated(v);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Point3d p && p == this;

        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vector2d(Point2d from, Point2d to) : this(to.X - from.X, to.Y - from.Y)
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        public void Normalize()
        {
            var l = Length;
            X /= l;
            Y /= l;
        }

        public Vector2d Normalized()
        {
            var v = this;
            v.Normalize();
            return v;
        }

        public void Add(Vector2d v)
        {
            X += v.X;
            Y += v.Y;
        }

        public void Divide(double d)
        {
            X /= d;
            Y /= d;
        }

        public bool IsEqual(Vector2d v, double tolerance = Geom.Tolerance)
        {
            return (this - v).Length <= tolerance;
        }

        public double Dot(Vector2d v) => X * v.X + Y * v.Y;

        /// <summary>The z of the cross product: positive when v turns counter-clockwise from this.</summary>
        public double Crossed(Vector2d v) => X * v.Y - Y * v.X;

        /// <summary>The unsigned angle to v, in [0, pi].</summary>
        public double Angle(Vector2d v)
        {
            return Math.Atan2(Math.Abs(Crossed(v)), Dot(v));
        }

        public Vector2d Rotated(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector2d(X * c - Y * s, X * s + Y * c);
        }

        /// <summary>The unit vector turned a quarter counter-clockwise.</summary>
        public Vector2d GetNormal()
        {
            return new Vector2d(-Y, X).Normalized();
        }

        /// <summary>Along the same line, the same or the opposite way, within an angular tolerance (radians).</summary>
        public bool IsParallel(Vector2d v, double angularTolerance = Geom.AngularTolerance)
        {
            double a = Angle(v);
            return a <= angularTolerance || Math.PI - a <= angularTolerance;
        }

        public bool IsOpposite(Vector2d v, double angularTolerance = Geom.AngularTolerance)
        {
            return Math.PI - Angle(v) <= angularTolerance;
        }

        public bool IsNormal(Vector2d v, double angularTolerance = Geom.AngularTolerance)
        {
            return Math.Abs(Math.PI / 2 - Angle(v)) <= angularTolerance;
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.X, -a.Y);
        public static Vector2d operator *(Vector2d a, double d) => new Vector2d(a.X * d, a.Y * d);
        public static Vector2d operator *(double d, Vector2d a) => a * d;
        public static Vector2d operator /(Vector2d a, double d) => new Vector2d(a.X / d, a.Y / d);

        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Point3d from, Point3d to) : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z)
        {
        }

        public static Vector3d BasisX => new Vector3d(1, 0, 0);

        public static Vector3d BasisZ => new Vector3d(0, 0, 1);

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public void Normalize()
        {
            var l = Length;
            X /= l;
            Y /= l;
            Z /= l;
        }

        public Vector3d Normalized()
        {
            var v = this;
            v.Normalize();
            return v;
        }

        /// <summary>Turns the vector to point the opposite way.</summary>
        public void Reverse()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        public double Dot(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;

        public Vector3d Crossed(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>The unsigned angle to v, in [0, pi].</summary>
        public double Angle(Vector3d v)
        {
            return Math.Atan2(Crossed(v).Length, Dot(v));
        }

        /// <summary>Along the same line, the same or the opposite way, within an angular tolerance (radians).</summary>
        public bool IsParallel(Vector3d v, double angularTolerance = Geom.AngularTolerance)
        {
            double a = Angle(v);
            return a <= angularTolerance || Math.PI - a <= angularTolerance;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.X * d, a.Y * d, a.Z * d);
        public static Vector3d operator *(double d, Vector3d a) => a * d;
        public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.X / d, a.Y / d, a.Z / d);

        public override string ToString() => $"({X},{Y},{Z})";
    }
}
