using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.Tools
{
    /// <summary>
    /// 图元最小包围盒：平面上的最小外接矩形（OMBB）加上高度范围，用于管线穿图元等检查
    /// </summary>
    public static class MinBoundaryBoxItemUtils
    {
        /// <summary>
        /// Boxes of the elements that have geometry; the display text is getDisplay's, or the
        /// element's name when getDisplay is null.
        /// </summary>
        public static List<MinBoundaryBoxItem> GetMinBoundaryBoxItems<T>(this List<T> elements, Func<T, string> getDisplay = null) where T : GraphicElement
        {
            return elements.Select(x => GetMinBoundaryBoxItem(x, getDisplay)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The box of the element's mesh, or of its outline and location when it has no mesh (a
        /// space, say); null when it has neither.
        /// </summary>
        public static MinBoundaryBoxItem GetMinBoundaryBoxItem<T>(T element, Func<T, string> getDisplay = null) where T : GraphicElement
        {
            var geometry = new IDBGeometry(element);
            BoundingBox3d box;
            MinBoundingBox2d ombb;
            if (geometry.IsVaild)
            {
                box = geometry.GetBoundingBox();
                ombb = geometry.GetOMBB();
            }
            else
            {
                box = element.GetBoundingBox();
                if (box == null)
                {
                    return null;
                }
                ombb = IDBGeometryUtils.ComputeOMBB(element.GetVertices().Select(x => x.To2d()));
            }
            var display = getDisplay == null ? element.Name : getDisplay(element);
            return new MinBoundaryBoxItem(display, box.Max.Z, box.Min.Z, ombb.GetEdges(), element);
        }

        /// <summary>
        /// The first box whose outline holds the point in plan and whose height range holds its Z.
        /// </summary>
        public static MinBoundaryBoxItem GetBoxItemAtPoint(this List<MinBoundaryBoxItem> boxes, Point3d point)
        {
            return boxes.FirstOrDefault(x => point.IsPoint3DInBox(x));
        }

        public static bool IsPoint3DInBox(this Point3d point, MinBoundaryBoxItem box)
        {
            return point.Z.IsBetween(box.BottomZ, box.TopZ) && CurveUtils.IsPointInPolygon2d(point.To2d(), box.Boundaries);
        }

        /// <summary>
        /// True when some part of the pipe's centre line lies in the box: within its height range
        /// and, in plan, inside or across its outline.
        /// </summary>
        public static bool IsPipeCrossBox(DistributionFlowElement pipe, MinBoundaryBoxItem box)
        {
            var seg = JsonConverter.ToSegment3d(pipe.StrLocation);
            var p0 = seg.StartPoint;
            var p1 = seg.EndPoint;
            // The part of the pipe between the box's bottom and top, as fractions t0..t1 of its
            // length; a level pipe is either wholly in that range or wholly out of it.
            double t0 = 0;
            double t1 = 1;
            double dz = p1.Z - p0.Z;
            if (dz.IsEqual(0))
            {
                if (!p0.Z.IsBetween(box.BottomZ, box.TopZ))
                {
                    return false;
                }
            }
            else
            {
                double ta = (box.BottomZ - p0.Z) / dz;
                double tb = (box.TopZ - p0.Z) / dz;
                t0 = Math.Max(t0, Math.Min(ta, tb));
                t1 = Math.Min(t1, Math.Max(ta, tb));
                if (t0 > t1)
                {
                    return false;
                }
            }
            var a = new Point2d(p0.X + (p1.X - p0.X) * t0, p0.Y + (p1.Y - p0.Y) * t0);
            var b = new Point2d(p0.X + (p1.X - p0.X) * t1, p0.Y + (p1.Y - p0.Y) * t1);
            if (CurveUtils.IsPointInPolygon2d(a, box.Boundaries) || CurveUtils.IsPointInPolygon2d(b, box.Boundaries))
            {
                return true;
            }
            if ((b.X - a.X).IsEqual(0) && (b.Y - a.Y).IsEqual(0))
            {
                return false;
            }
            var part = new Segment2d(a, b);
            return box.Boundaries.Any(x => CurveUtils.GetInsertPoints(x, part, out _));
        }

        /// <summary>
        /// True when the two boxes' outlines overlap in plan (heights are not compared).
        /// </summary>
        public static bool IsBoxInserted(this MinBoundaryBoxItem box, MinBoundaryBoxItem other)
        {
            return box.Boundaries.Any(x => CurveUtils.IsPointInPolygon2d(x.StartPoint, other.Boundaries))
                || other.Boundaries.Any(x => CurveUtils.IsPointInPolygon2d(x.StartPoint, box.Boundaries))
                || box.Boundaries.IsInserted(other.Boundaries);
        }
    }
}
