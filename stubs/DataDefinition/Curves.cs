// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the curves of the
// model's outlines, in the JSON form of BoundaryLoops ({"CurveType":"IDBLine"|"IDBArc",
// "StartPoint":{"X":..,"Y":..,"Z":..}, ...}), and the plane helpers that work on them.
using System;
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>A curve of an outline; JSON picks the kind by its "CurveType".</summary>
    [JsonConverter(typeof(IDBCurveConverter))]
    public abstract class IDBCurve
    {
        public string CurveType { get; set; }

        /// <summary>The points that define the curve, in order.</summary>
        public abstract List<Point3d> GetPoints();

        /// <summary>The curve projected onto the plan, or null when it is degenerate.</summary>
        public abstract ICurve2d ToCurve2d();
    }

    public class IDBLine : IDBCurve
    {
        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public override List<Point3d> GetPoints()
        {
            return new List<Point3d> { StartPoint, EndPoint };
        }

        public override ICurve2d ToCurve2d()
        {
            var start = new Point2d(StartPoint.X, StartPoint.Y);
            var end = new Point2d(EndPoint.X, EndPoint.Y);
            return start.IsEqual(end) ? null : new Segment2d(start, end);
        }
    }

    public class IDBArc : IDBCurve
    {
        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        /// <summary>A point of the arc between its ends.</summary>
        public Point3d OnArcPoint { get; set; }

        public override List<Point3d> GetPoints()
        {
            return new List<Point3d> { StartPoint, OnArcPoint, EndPoint };
        }

        public override ICurve2d ToCurve2d()
        {
            return new Arc2d(new Point2d(StartPoint.X, StartPoint.Y), new Point2d(EndPoint.X, EndPoint.Y),
                new Point2d(OnArcPoint.X, OnArcPoint.Y));
        }
    }

    /// <summary>Reads an IDBCurve as the IDBLine or IDBArc its "CurveType" names.</summary>
    public class IDBCurveConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IDBCurve);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var token = JObject.Load(reader);
            IDBCurve curve = (string)token["CurveType"] switch
            {
                "IDBLine" => new IDBLine(),
                "IDBArc" => new IDBArc(),
                var other => throw new JsonSerializationException($"Unknown curve type '{other}'."),
            };
            serializer.Populate(token.CreateReader(), curve);
            return curve;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>A point of the plan.</summary>
    public struct XY
    {
        public XY(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double DistanceTo(XY other)
        {
            return Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }
    }

    /// <summary>A segment of the plan from a start to an end.</summary>
    public class DirectedLineSegment
    {
        public DirectedLineSegment(XY start, XY end)
        {
            Start = start;
            End = end;
        }

        public XY Start { get; }

        public XY End { get; }

        /// <summary>The foot of the perpendicular from the point onto the segment's line.</summary>
        public XY GetVerticalPnt(XY point)
        {
            double dx = End.X - Start.X, dy = End.Y - Start.Y;
            double t = ((point.X - Start.X) * dx + (point.Y - Start.Y) * dy) / (dx * dx + dy * dy);
            return new XY(Start.X + t * dx, Start.Y + t * dy);
        }

        /// <summary>Whether the point lies on the segment, within the tolerance.</summary>
        public bool IsIn(XY point, double tolerance)
        {
            var foot = GetVerticalPnt(point);
            double length = Start.DistanceTo(End);
            return foot.DistanceTo(point) <= tolerance
                && Start.DistanceTo(foot) <= length + tolerance
                && End.DistanceTo(foot) <= length + tolerance;
        }
    }
}
