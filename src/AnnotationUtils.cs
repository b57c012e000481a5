/*
 * Builds IssueAnnotation markups for road check results. A turnaround gets a red polygon around
 * its boundary, a slope gets a cloud circle at its location, a road curve's center line gets an
 * arc with a radius label, and a road's two edge curves get a segment across their shortest gap.
 * Each builder makes a new annotation, turns IDB curves or JSON boundary data into geometry, and
 * passes that geometry to IssueModelUtils before adding the result. The radius and width builders
 * return an empty annotation when their curves can't be converted. The private helpers flatten
 * IDBLine and IDBArc to 2D by dropping Z.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Utils;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;
using System;
using FENBEVO.IDBModel;

namespace FENBEVO.IDBAlgorithm
{
    internal class AnnotationUtils : GlobalDataFilter
    {
        /// <summary>
        /// Forwards to the attribute/value overload only when the comparison's left side is an
        /// EntityAttribute and its right side is an AttributeValue. Any other pairing returns null.
        /// </summary>
        public static IssueAnnotation GetAnnotation(object element, LOR lor)
        {
            var ileft = lor.Left;
            var iright = lor.Right;
            if (ileft is EntityAttribute eaLeft && iright is AttributeValue avRight)
            {
                return GetAnnotation(element, eaLeft, avRight);
            }

            return null;
        }

        /// <summary>
        /// Returns null for every input, so callers of either GetAnnotation overload get no
        /// annotation back.
        /// </summary>
        public static IssueAnnotation GetAnnotation(object element, EntityAttribute ea, AttributeValue av)
        {
            return null;
        }

        public static IssueAnnotation GetAreaAnnotation(RoadTurnaround ta, string desc)
        {
            IssueAnnotation annotation = new IssueAnnotation();
            // Only the first boundary loop from the JSON is used. Each of its curves becomes a
            // straight segment between its start and end points, so an arc in the loop is drawn as
            // its chord. An empty loop list makes FirstOrDefault return null, and the Select call
            // then throws.
            IssuePolygon iPolygon = IssueModelUtils.GetIssuePolygon(JsonConverter
                .ConvertJsonToBoundaryLoops3d(ta.BoundaryLoops)
                .FirstOrDefault()
                .Select(c => new Segment3d(c.GetStartPoint(), c.GetEndPoint()))
                .ToList(), desc, PolygonType.Normal, AnnotationColor.Red, 5, AnnotationColor.White);
            annotation.AddIssueArea(iPolygon);
            return annotation;
        }

        /// <summary>
        /// The with argument is passed unchanged as the second argument of GetIssueCircle and
        /// defaults to 4. The slope's location is copied into a new Point3d.
        /// </summary>
        public static IssueAnnotation GetCloudAnnotation(RoadSlope slope, double with = 4)
        {
            var p1 = slope.Location;
            IssueAnnotation annotation = new IssueAnnotation();
            IssueCircle iCloud = IssueModelUtils.GetIssueCircle(new Point3d(p1.X, p1.Y, p1.Z), with);
            annotation.AddIssueCloud(iCloud);
            return annotation;
        }

        public static IssueAnnotation GetRoadRadiusAnnotation(RoadCurve rc)
        {
            IssueAnnotation annotation = new IssueAnnotation();
            var line = rc.CenterCurve;
            // Only an IDBArc center curve yields an arc. For a line or any other curve type,
            // ToArc2d returns null and the annotation stays empty.
            var arc = ToArc2d(line);
            if (arc != null)
            {
                // The drawn arc takes its radius from the 2D arc geometry, while the label text
                // uses rc.MinRadius.
                var center = arc.GetCenterPoint();
                var pts = line.GetPoints().Select(p => new Point3d(p.X, p.Y, p.Z)).ToList();
                // Counter-clockwise arcs have their point list reversed, so the points handed on
                // run in the clockwise direction.
                if (!arc.IsClockwise())
                    pts.Reverse();
                // The center is flattened to Z = 0. The label shows the millimetre radius in metres,
                // rounded away from zero to two places, so 8455 shows as 8.46.
                IssueArc iArc = IssueModelUtils.GetIssueArc(new Point3d(center.X, center.Y, 0), arc.GetRadius(),
                    pts, ArcType.None, AnnotationColor.Red, 5, null, $"转弯半径 ={rc.MinRadius.Mm2M().RoundAwayFromZero(2)}m");
                annotation.AddIssueArc(iArc);
            }

            return annotation;
        }

        public static IssueAnnotation GetRoadWidthAnnotation(RoadCurve rc, string desc)
        {
            IssueAnnotation annotation = new IssueAnnotation();
            var cv1 = ToCurve2d(rc.Curve1);
            var cv2 = ToCurve2d(rc.Curve2);
            if (cv1 != null && cv2 != null)
            {
                // GetMinDistance returns the shortest distance between the two edge curves and the
                // nearest point on each. A segment between those points is drawn at Z = 0 only
                // when the distance exceeds 1e-6, so touching or crossing edges produce no marker.
                var dist = CurveUtils.GetMinDistance(cv1, cv2, out var pa, out var pb);
                if (DoubleExtend.IsGreater(dist, 0, 1e-06))
                {
                    IssueSegment iSegment = IssueModelUtils.GetIssueSegment(new Segment3d(new Point3d(pa.X, pa.Y, 0), new Point3d(pb.X, pb.Y, 0)), desc);
                    annotation.AddIssueSegment(iSegment);
                }
            }

            return annotation;
        }

        /// <summary>
        /// Builds a 2D arc from the start, end and on-arc points with Z dropped. Any curve that
        /// isn't an IDBArc gives null.
        /// </summary>
        private static Arc2d ToArc2d(IDBCurve crv)
        {
            if (crv is IDBArc arc)
            {
                var sp = arc.StartPoint;
                var ep = arc.EndPoint;
                var op = arc.OnArcPoint;
                return new Arc2d(new Point2d(sp.X, sp.Y), new Point2d(ep.X, ep.Y), new Point2d(op.X, op.Y));
            }

            return null;
        }

        /// <summary>
        /// Lines become Segment2d and arcs become Arc2d, both flattened to XY. Other curve types
        /// give null, which GetRoadWidthAnnotation treats as nothing to draw.
        /// </summary>
        private static ICurve2d ToCurve2d(IDBCurve cv)
        {
            if (cv is IDBLine line)
            {
                var sp = line.StartPoint;
                var ep = line.EndPoint;
                return new Segment2d(new Point2d(sp.X, sp.Y), new Point2d(ep.X, ep.Y));
            }
            if (cv is IDBArc arc)
            {
                var sp = arc.StartPoint;
                var ep = arc.EndPoint;
                var op = arc.OnArcPoint;
                return new Arc2d(new Point2d(sp.X, sp.Y), new Point2d(ep.X, ep.Y), new Point2d(op.X, op.Y));
            }

            return null;
        }
    }
}
