// Stand-in for the model-checking platform (FENBEVO.IDBCommon): the drawings (segments, polylines,
// areas, circles, arcs, icons, angles, slopes) that a finding carries for the platform to show.
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBCommon
{
    /// <summary>A point of an annotation.</summary>
    public class Point
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }

    /// <summary>The drawings of one finding.</summary>
    public class IssueAnnotation
    {
        public List<IssueSegment> Segments { get; } = new List<IssueSegment>();

        public List<IssuePolyline> Polylines { get; } = new List<IssuePolyline>();

        public List<IssuePolygon> Areas { get; } = new List<IssuePolygon>();

        public List<IssueCircle> Circles { get; } = new List<IssueCircle>();

        public List<IssueCircle> Clouds { get; } = new List<IssueCircle>();

        public List<IssueArc> Arcs { get; } = new List<IssueArc>();

        public List<IssueIcon> Icons { get; } = new List<IssueIcon>();

        public List<IssueAngle> Angles { get; } = new List<IssueAngle>();

        public List<IssueSlope> Slopes { get; } = new List<IssueSlope>();

        /// <summary>How many drawings the annotation holds.</summary>
        public int Count => Segments.Count + Polylines.Count + Areas.Count + Circles.Count + Clouds.Count + Arcs.Count + Icons.Count + Angles.Count + Slopes.Count;

        public void AddIssueSegment(IssueSegment segment)
        {
            Add(Segments, segment);
        }

        public void AddIssuePolyline(IssuePolyline polyline)
        {
            Add(Polylines, polyline);
        }

        public void AddIssueArea(IssuePolygon area)
        {
            Add(Areas, area);
        }

        public void AddIssueCircle(IssueCircle circle)
        {
            Add(Circles, circle);
        }

        public void AddIssueCloud(IssueCircle cloud)
        {
            Add(Clouds, cloud);
        }

        public void AddIssueArc(IssueArc arc)
        {
            Add(Arcs, arc);
        }

        public void AddIssueIcon(IssueIcon icon)
        {
            Add(Icons, icon);
        }

        public void AddIssueIcon(List<IssueIcon> icons)
        {
            icons.ForEach(AddIssueIcon);
        }

        public void AddIssueAngle(IssueAngle angle)
        {
            Add(Angles, angle);
        }

        public void AddIssueSlope(IssueSlope slope)
        {
            Add(Slopes, slope);
        }

        /// <summary>True when the annotation holds a drawing.</summary>
        public bool IsVaild()
        {
            return Count > 0;
        }

        private static void Add<T>(List<T> list, T item)
            where T : class
        {
            if (item != null)
            {
                list.Add(item);
            }
        }
    }

    /// <summary>What every drawing has: a style and a text.</summary>
    public abstract class IssueShape
    {
        public int Type { get; set; }

        public AnnotationColor Color { get; set; }

        public AnnotationColor? FilledColor { get; set; }

        public int LineWidth { get; set; }

        public string Description { get; set; }
    }

    public class IssueSegment : IssueShape
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }
    }

    public class IssuePolyline : IssueShape
    {
        public List<Point> ControlPoints { get; set; }

        /// <summary>The platform's default look of a polyline: red, five units wide.</summary>
        public void SetDefaultStyle()
        {
            Color = AnnotationColor.Red;
            LineWidth = 5;
        }
    }

    public class IssuePolygon : IssueShape
    {
        public List<Point> Vertices { get; set; }
    }

    public class IssueCircle : IssueShape
    {
        public Point CenterPoint { get; set; }

        public double Radius { get; set; }
    }

    public class IssueArc : IssueShape
    {
        public Point CenterPoint { get; set; }

        public double Radius { get; set; }

        public List<Point> PointsOnArc { get; set; }
    }

    public class IssueIcon : IssueShape
    {
        public IconId IconId { get; set; }

        public Point Location { get; set; }
    }

    public class IssueAngle : IssueShape
    {
        public List<Point> ControlPoints { get; set; }

        public double Angle { get; set; }
    }

    /// <summary>A slope mark: the points of the sloped curve, its middle, its direction and its value.</summary>
    public class IssueSlope
    {
        public List<Point> PointsOnCurve { get; set; }

        public Point MidPoint { get; set; }

        public Point Direction { get; set; }

        public string Value { get; set; }
    }

    public enum AnnotationColor
    {
        None,
        Red,
        red,
        红色,
        Green,
        绿色,
        DarkGreen,
        Blue,
        Lightblue,
        BlueVioletColor,
        Cyan,
        cyan,
        Brown,
        Violet,
        White,
        白色Normal7,
        Highlight,
        Success,
        Error,
    }

    public enum IconId
    {
        None,
        Door,
        SaftyExit,
    }

    public enum SegmentType
    {
        Normal,
        Solid,
        Mandatory_vertical,
    }

    public enum PolylineType
    {
        LineSegment,
        Arrow,
        StartArrow,
        Bidirectional,
        Broken,
        DashedLine,
        DoublePolygon,
        AmendPath,
        SectionDim,
        距离,
    }

    public enum PolygonType
    {
        Normal,
    }

    public enum CircleType
    {
        Others,
    }

    public enum ArcType
    {
        None,
    }
}
