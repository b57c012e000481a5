/*
 * Builds the objects that locate and draw a reported issue. One part is a Component describing a
 * main model object, its name, its storey, and a deduplicated list of related objects and their
 * storeys. The other part is a set of geometric markers (segment, slope, polygon, polyline,
 * circle, arc, icon, angle) whose points are converted with Point3dUtils.ToIssuePoint. Most
 * markers come in layers: a basic builder fills the geometry and calls SetDefaultStyle, then a
 * richer overload calls it and overwrites type, colour and width. SetDefaultStyle must therefore
 * run first, or it would reset the caller's values.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    internal static class IssueModelUtils
    {
        /// <summary>
        /// Builds the key used to identify related objects and storeys from the component id,
        /// viewable id and display name. For 2D input with an empty display name, the name falls
        /// back to the object's UserLabel through a cast to IDBRoot. GetComponent deduplicates with
        /// List.Contains, so two keys count as the same according to ComponentKey's own equality.
        /// </summary>
        internal static ComponentKey GetComponentKey(IDBObject e, bool is2D)
        {
            var result = new ComponentKey()
            {
                Id = e.GetComponentId(),
                ViewableId = e.GetViewableId(),
                Name = e.GetDisplayName(),
            };
            if (is2D && string.IsNullOrEmpty(result.Name))
            {
                result.Name = (e as IDBRoot).UserLabel;
            }
            return result;
        }

        /// <summary>
        /// 构造问题定位构件
        /// </summary>
        /// <param name="mainObject"></param>
        /// <param name="componentDescription"></param>
        /// <param name="relatedObject"></param>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public static Component GetComponent(this IDBObject mainObject, string componentDescription, IEnumerable<IDBObject> relatedObject = null, IssueAnnotation annotation = null)
        {
            // A null or empty description yields null instead of a component, so every caller must
            // accept null; the ComponentResult overloads check for it before setting Result.
            if (string.IsNullOrEmpty(componentDescription))
            {
                return null;
            }

            // The annotation is kept only when it is non-null and IsVaild() returns true;
            // otherwise Annotation is left null.
            var component = new Component()
            {
                Id = mainObject.GetComponentId(),
                ViewableId = mainObject.GetViewableId(),
                Guid = mainObject.Guid,
                UserLabel = mainObject.UserLabel,
                Description = componentDescription,
                Annotation = annotation != null && annotation.IsVaild() ? annotation : null,
            };

            // Type is Graphic exactly when the main object is a GraphicComponent; every other
            // object is NonGraphic.
            component.Type = mainObject is GraphicComponent ? ComponentType.Graphic : ComponentType.NonGraphic;

            Storey storey = null;
            // The type checks run in order and the first match wins. A storey is found only for a
            // GraphicElement (looked up through StoreyUtils) or for a Storey itself. An object
            // matching none of the branches keeps Name unset and has no storey.
            if (mainObject is GraphicElement)
            {
                var ele = mainObject as GraphicElement;
                component.Name = ele.Name;
                storey = StoreyUtils.GetStorey(ele);
            }
            else if (mainObject is Storey)
            {
                storey = mainObject as Storey;
                component.Name = storey.StoreyName;
            }
            else if (mainObject is BuildingInformation)
            {
                var buildingInfo = mainObject as BuildingInformation;
                component.Name = buildingInfo.BuildingName;
            }
            // 非图形构件
            else if (mainObject is NonGraphicElement)
            {
                // Same name fallback as GetComponentKey, except here it applies whether or not the
                // input is 2D.
                string name = mainObject.GetDisplayName();
                if (string.IsNullOrEmpty(name))
                {
                    name = (mainObject as IDBRoot).UserLabel;
                }
                component.Name = name;
            }

            // Storey fields are filled only when a storey was found. DefaultStoreyViewableId set
            // here is compared later to leave the main object's own storey out of RelatedStoreys.
            if (storey != null)
            {
                component.DefaultStorey = storey.GetComponentId();
                component.DefaultStoreyViewableId = storey.GetViewableId();
                component.StoreyName = storey.StoreyName;
                component.StoreyNo = storey.GetStoreyNo();
            }

            // When relatedObject is null or empty, RelatedComponents and RelatedStoreys are never
            // assigned.
            if (relatedObject != null && relatedObject.Any())
            {
                // Computed once per call and shared by every key built in the loop below.
                bool is2D = CheckUtils.IsFromAutoCAD();
                var relatedComponents = new List<ComponentKey>();
                var relatedStoreys = new List<ComponentKey>();
                foreach (var obj in relatedObject)
                {
                    // Nulls and any object with the main object's Id are skipped, so the main
                    // object never lists itself as related.
                    if (obj == null || obj.Id == mainObject.Id)
                        continue;
                    var objKey = GetComponentKey(obj, is2D);
                    // A repeated key is skipped entirely, including its storey lookup, so each
                    // related object contributes at most once.
                    if (!relatedComponents.Contains(objKey))
                    {
                        relatedComponents.Add(objKey);

                        Storey rStorey = null;
                        if (obj is GraphicElement)
                        {
                            rStorey = StoreyUtils.GetStorey(obj as GraphicElement);
                        }
                        // Only GraphicElement related objects can add a storey, and only one whose
                        // viewable id differs from the main storey's. For example, with the main
                        // object on storey A and related objects on A, B and B, RelatedStoreys
                        // ends as [B].
                        if (rStorey != null && rStorey.GetViewableId() != component.DefaultStoreyViewableId)
                        {
                            var storeyKey = GetComponentKey(rStorey, is2D);
                            if (!relatedStoreys.Contains(storeyKey))
                            {
                                relatedStoreys.Add(storeyKey);
                            }
                        }
                    }
                }

                // Empty lists are stored as null rather than as empty lists.
                component.RelatedComponents = relatedComponents.Any() ? relatedComponents : null;
                component.RelatedStoreys = relatedStoreys.Any() ? relatedStoreys : null;
            }
            return component;
        }

        /// <summary>
        /// 构造问题定位构件
        /// </summary>
        /// <param name="mainObject"></param>
        /// <param name="componentDescription"></param>
        /// <param name="relatedObject"></param>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public static Component GetComponent(this IDBObject mainObject, Description componentDescription, IEnumerable<IDBObject> relatedObject = null, IssueAnnotation annotation = null)
        {
            // The Description value is turned into text with ToString, and all other work is done
            // by the string overload.
            return GetComponent(mainObject, componentDescription.ToString(), relatedObject, annotation);
        }

        public static Component GetComponent(ComponentResult result, IDBObject mainObject, string componentDescription, IEnumerable<IDBObject> relatedObject = null, IssueAnnotation annotation = null)
        {
            // Result is attached only when a component was built; an empty description still
            // returns null.
            var component = GetComponent(mainObject, componentDescription, relatedObject, annotation);
            if (component != null)
                component.Result = result;

            return component;
        }

        public static Component GetComponent(ComponentResult result, IDBObject mainObject, Description componentDescription, IEnumerable<IDBObject> relatedObject = null, IssueAnnotation annotation = null)
        {
            return GetComponent(result, mainObject, componentDescription.ToString(), relatedObject, annotation);
        }

        public static IssueSegment GetIssueSegment(this Segment3d dimSeg, string description)
        {
            // The segment's end points are copied in order; SetDefaultStyle then gives it red
            // colour and width 5.
            var segment = new IssueSegment()
            {
                StartPoint = Point3dUtils.ToIssuePoint(dimSeg.StartPoint),
                EndPoint = Point3dUtils.ToIssuePoint(dimSeg.EndPoint),
                Description = description,
            };
            segment.SetDefaultStyle();
            return segment;
        }

        /// <summary>
        /// Type is stored as the enum's integer value. Colour and width replace the defaults from
        /// the basic overload.
        /// </summary>
        public static IssueSegment GetIssueSegment(this Segment3d dimSeg, string description, SegmentType type, AnnotationColor color, int lineWidth = 5)
        {
            var segment = GetIssueSegment(dimSeg, description);
            segment.Type = (int)type;
            segment.Color = color;
            segment.LineWidth = lineWidth;

            return segment;
        }

        /// <summary>
        /// Points are converted in list order. Direction is copied component by component into a
        /// Point, and value is stored as text through double.ToString.
        /// </summary>
        public static IssueSlope GetIssueSlope(List<Point3d> cpList, Point3d midPoint, Vector3d direction, double value)
        {
            //判坡需要三个控制点
            return new IssueSlope
            {
                PointsOnCurve = cpList.Select(x => Point3dUtils.ToIssuePoint(x)).ToList(),
                MidPoint = Point3dUtils.ToIssuePoint(midPoint),
                Direction = new Point { X = direction.X, Y = direction.Y, Z = direction.Z },
                Value = value.ToString()
            };
        }

        /// <summary>
        /// Vertices are the start points of the segments, and end points are never read. Chained
        /// segments A→B, B→C, C→A therefore give vertices A, B, C. Defaults are a white outline of
        /// width 1 with brown fill.
        /// </summary>
        public static IssuePolygon GetIssuePolygon(List<Segment3d> Segments, string description)
        {
            var issue = new IssuePolygon
            {
                Vertices = Segments.Select(x => Point3dUtils.ToIssuePoint(x.StartPoint)).ToList(),
                Description = description
            };
            issue.SetDefaultStyle();
            return issue;
        }

        public static IssuePolygon GetIssuePolygon(List<Segment3d> Segments, string description, PolygonType type, AnnotationColor color, int lineWidth, AnnotationColor? filledColor)
        {
            var issue = GetIssuePolygon(Segments, description);
            issue.Type = (int)type;
            issue.Color = color;
            issue.LineWidth = lineWidth;
            issue.FilledColor = filledColor;
            return issue;
        }

        /// <summary>
        /// 构造折线图元
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static IssuePolyline GetIssuePolyline(List<Segment3d> paths)
        {
            // A null or empty list gives null and no polyline.
            if (paths == null || !paths.Any()) return null;

            var cps = new List<Point>();
            // Takes the start of every segment, then adds the end of the last one. Segments A→B
            // and B→C give control points A, B, C. Any gap between one segment's end and the next
            // one's start is not represented.
            foreach (var item in paths)
            {
                var st = Point3dUtils.ToIssuePoint(item.StartPoint);
                cps.Add(st);
            }

            var lastPath = paths.Last();
            cps.Add(Point3dUtils.ToIssuePoint(lastPath.EndPoint));

            var polyline = new IssuePolyline { ControlPoints = cps };
            polyline.SetDefaultStyle();

            return polyline;
        }

        public static IssuePolyline GetIssuePolyline(List<Segment3d> paths, PolylineType type, AnnotationColor color, int lineWidth)
        {
            // The guard returns null before Type is set, which would otherwise be set on a null
            // result.
            if (paths == null || !paths.Any()) return null;

            var issue = GetIssuePolyline(paths);
            issue.Type = (int)type;
            issue.Color = color;
            issue.LineWidth = lineWidth;

            return issue;
        }

        /// <summary>
        /// 构造折线图元
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static IssuePolyline GetIssuePolyline(List<Point3d> paths)
        {
            // The points become control points unchanged and in their given order.
            if (paths == null || !paths.Any()) return null;

            var cps = new List<Point>();
            foreach (var pt in paths)
            {
                var lp = Point3dUtils.ToIssuePoint(pt);
                cps.Add(lp);
            }

            var polyline = new IssuePolyline { ControlPoints = cps };
            polyline.SetDefaultStyle();

            return polyline;
        }

        public static IssuePolyline GetIssuePolyline(List<Point3d> paths, PolylineType type, AnnotationColor color, int lineWidth)
        {
            if (paths == null || !paths.Any()) return null;

            var issue = GetIssuePolyline(paths);
            issue.Type = (int)type;
            issue.Color = color;
            issue.LineWidth = lineWidth;

            return issue;
        }

        public static IssuePolyline GetIssuePolyline(List<Point3d> paths, string description)
        {
            var issue = GetIssuePolyline(paths);
            // Null from the builder is passed on before Description is set.
            if (issue == null) return null;
            issue.Description = description;
            return issue;
        }

        /// <summary>
        /// Extension form of the styled overload. Its defaults (red, width 5) match
        /// SetDefaultStyle, so only type and description differ from a plain call.
        /// </summary>
        public static IssuePolyline GetIssuePolyline(this List<Point3d> paths, string description, PolylineType type, AnnotationColor color = AnnotationColor.Red, int lineWidth = 5)
        {
            var issue = GetIssuePolyline(paths, type, color, lineWidth);
            if (issue == null) return null;
            issue.Description = description;
            return issue;
        }

        public static IssueCircle GetIssueCircle(Point3d centerPt, double radius)
        {
            var issue = new IssueCircle()
            {
                CenterPoint = Point3dUtils.ToIssuePoint(centerPt),
                Radius = radius
            };
            // The defaults are a red outline of width 3 with violet fill.
            issue.SetDefaultStyle();
            return issue;
        }

        public static IssueCircle GetIssueCircle(Point3d centerPt, double radius, CircleType type, AnnotationColor color, int lineWidth, AnnotationColor? filledColor)
        {
            var issue = GetIssueCircle(centerPt, radius);
            issue.Type = (int)type;
            issue.Color = color;
            issue.LineWidth = lineWidth;
            issue.FilledColor = filledColor;

            return issue;
        }

        /// <summary>A circle marking a path's end; the colours given replace the default style's.</summary>
        public static IssueCircle GetIssueCircle(Point3d centerPt, double radius = 300, AnnotationColor? colorNo = null, AnnotationColor? fillColorNo = null, AnnotationColor? strokeColorNo = null)
        {
            // With two arguments, C# prefers the overload that needs no omitted optional
            // parameters, so this call reaches the basic builder and not this method again.
            var issue = GetIssueCircle(centerPt, radius);
            // strokeColorNo wins over colorNo, and if both are null the default red stays. The
            // fill is replaced only when fillColorNo is given, so the default radius of 300 comes
            // with a violet fill.
            issue.Color = strokeColorNo ?? colorNo ?? issue.Color;
            issue.FilledColor = fillColorNo ?? issue.FilledColor;
            return issue;
        }

        /// <summary>
        /// 构造圆弧图元
        /// </summary>
        /// <param name="centerPt"></param>
        /// <param name="radius"></param>
        /// <param name="pointsOnArc"></param>
        /// <param name="type"></param>
        /// <param name="color"></param>
        /// <param name="lineWidth"></param>
        /// <param name="filledColor"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static IssueArc GetIssueArc(Point3d centerPt, double radius, IList<Point3d> pointsOnArc, ArcType type, AnnotationColor color, int lineWidth, AnnotationColor? filledColor, string desc = "")
        {
            // Unlike the other markers, the arc never calls SetDefaultStyle, so all of its style
            // comes from the arguments. desc defaults to an empty string.
            var controlPoints = pointsOnArc.Select(c => Point3dUtils.ToIssuePoint(c)).ToList();
            var issue = new IssueArc()
            {
                CenterPoint = Point3dUtils.ToIssuePoint(centerPt),
                Radius = radius,
                PointsOnArc = controlPoints,
            };

            issue.Type = (int)type;
            issue.Color = color;
            issue.LineWidth = lineWidth;
            issue.FilledColor = filledColor;
            issue.Description = desc;

            return issue;
        }

        public static IssueIcon GetIssueIcon(Point3d pt)
        {
            var icon = new IssueIcon()
            {
                Location = Point3dUtils.ToIssuePoint(pt)
            };
            // By default an icon has no colour, zero width, no fill and IconId None, so it shows
            // nothing specific until an icon id is set.
            icon.SetDefaultStyle();

            return icon;
        }

        public static IssueIcon GetIssueIcon(Point3d pt, IconId iconId)
        {
            var icon = GetIssueIcon(pt);
            icon.IconId = iconId;

            return icon;
        }

        public static IssueIcon GetSaftyExitIcon(this GraphicElement saftyExit)
        {
            // The location is read from the element's StrLocation text as a nullable point, and
            // its value is taken directly.
            var pt = JsonConverter.ToPoint3d(saftyExit.StrLocation).Value;
            Space space;
            // For an open evacuation stair, the icon moves to the midpoint of the staircase
            // entrance line found in the space graph. It keeps the original Z. If no line or
            // midpoint is found, the stored location stays.
            if (SpaceUtils.IsGivenSpace(saftyExit, SpaceCategory.OpenEvacStair, out space))
            {
                var spaceGraph = ModelGraph.GetSpaceGraph(space);
                var doorLine = spaceGraph.GetOpenStaircaseEntranceLine(space);
                if (doorLine != null)
                {
                    var midPt = doorLine.GetMidPoint();
                    if (midPt != null)
                    {
                        pt = midPt.Value.To3d(pt.Z);
                    }
                }
            }

            return GetIssueIcon(pt, IconId.SaftyExit);
        }

        public static IssueAngle GetIssueAngle(Point3d pt1, Point3d center, Point3d pt2, double angle, string description)
        {
            // The control points are ordered first arm point, vertex, second arm point, so the
            // center must sit in the middle of the list.
            var issue = new IssueAngle()
            {
                ControlPoints = new List<Point>()
                {
                    Point3dUtils.ToIssuePoint(pt1),
                    Point3dUtils.ToIssuePoint(center),
                    Point3dUtils.ToIssuePoint(pt2),
                },
                Angle = angle,
                Description = description,
            };
            issue.SetDefaultStyle();

            return issue;
        }

        public static IssueAngle GetIssueAngle(Point3d pt1, Point3d center, Point3d pt2, double angle, string description, int lineWidth, AnnotationColor color)
        {
            // Only width and colour are replaced; the default cyan fill stays.
            var issue = GetIssueAngle(pt1, center, pt2, angle, description);
            issue.LineWidth = lineWidth;
            issue.Color = color;
            return issue;
        }

        #region Issue注释默认值初始化

        /// <summary>
        /// Each SetDefaultStyle overwrites every style field it touches, so it belongs before any
        /// caller-specific styling, never after it.
        /// </summary>
        public static void SetDefaultStyle(this IssuePolyline issuePolyline)
        {
            issuePolyline.Color = AnnotationColor.Red;
            issuePolyline.LineWidth = 5;
        }

        public static void SetDefaultStyle(this IssueSegment issueSegment)
        {
            issueSegment.Color = AnnotationColor.Red;
            issueSegment.LineWidth = 5;
        }

        public static void SetDefaultStyle(this IssuePolygon issuePolygon)
        {
            issuePolygon.Color = AnnotationColor.White;
            issuePolygon.LineWidth = 1;
            issuePolygon.FilledColor = AnnotationColor.Brown;
        }

        public static void SetDefaultStyle(this IssueCircle issueCircle)
        {
            issueCircle.Color = AnnotationColor.Red;
            issueCircle.LineWidth = 3;
            issueCircle.FilledColor = AnnotationColor.Violet;
        }

        public static void SetDefaultStyle(this IssueIcon issueIcon)
        {
            issueIcon.Color = AnnotationColor.None;
            issueIcon.LineWidth = 0;
            issueIcon.FilledColor = null;
            issueIcon.IconId = IconId.None;
        }

        public static void SetDefaultStyle(this IssueAngle issueAngle)
        {
            issueAngle.Color = AnnotationColor.Red;
            issueAngle.LineWidth = 5;
            issueAngle.FilledColor = AnnotationColor.Cyan;
        }
        #endregion
    }
}
