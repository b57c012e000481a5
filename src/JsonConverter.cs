/*
 * Turns JSON text and comma-separated coordinate strings into GeomAlgoWrapper geometry. JSON
 * boundary data is an array of loops, and each loop is an array of curve objects tagged by
 * "CurveType". The loop methods walk this nesting and hand each element to ConvertJTokenToCurve2d,
 * ConvertJTokenToCurve3d or ConvertJTokenToHermiteSpline. Those read coordinates through the
 * shared point and vector helpers and GetDouble. Coordinate strings go through ParseString, which
 * flattens them into doubles that the ToPoint, ToSegment and ToVector methods regroup in threes.
 * The class holds no state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;


namespace FENBEVO.IDBAlgorithm
{
    public static class JsonConverter
    {
        /// <summary>
        /// Any exception thrown while deserializing, such as malformed JSON or a type mismatch, is
        /// caught; output is set to default(T) and false is returned, so callers test the bool
        /// instead of catching.
        /// </summary>
        public static bool ConvertFromJsonString<T>(string jsonString, out T output)
        {
            try
            {
                output = JsonConvert.DeserializeObject<T>(jsonString);
                return true;
            }
            catch (Exception)
            {
                output = default(T);
                return false;
            }
        }
        
        /// <summary>
        /// A whitespace-only string is not treated as empty here, so it still reaches the JSON
        /// parser.
        /// </summary>
        public static bool IsEmpty(string jsonStr)
        {
            return string.IsNullOrEmpty(jsonStr);
        }

        /// <summary>
        /// Expects an array of loops, each an array of curve objects, so [[{…},{…}],[{…}]] gives
        /// two inner lists. Null or empty input gives an empty list, and any other top-level shape
        /// fails the JArray casts with InvalidCastException. Elements that convert to null, such as
        /// degenerate lines or unsupported types, are skipped, so a loop's list can be shorter than
        /// its JSON array or empty.
        /// </summary>
        public static List<List<ICurve2d>> ConvertJsonToBoundaryLoops2d(this string json)
        {
            var resultListList = new List<List<ICurve2d>>();
            if (IsEmpty(json)) return resultListList;
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(json);
            for (int i = 0; i < jsonArray.Count; i++)
            {
                List<ICurve2d> edges = new List<ICurve2d>();
                JArray loopArray = (JArray)jsonArray[i];
                for (int j = 0; j < loopArray.Count; j++)
                {
                    var curve = ConvertJTokenToCurve2d(loopArray[j]);
                    if (curve != null) edges.Add(curve);
                }
                resultListList.Add(edges);
            }
            return resultListList;
        }
        /// <summary>
        /// Walks the same nesting as the 2d version, but every converted element is added, nulls
        /// included. Each inner list therefore keeps one entry per JSON element, and callers must
        /// expect null curves.
        /// </summary>
        public static List<List<ICurve3d>> ConvertJsonToBoundaryLoops3d(this string json)
        {
            var resultListList = new List<List<ICurve3d>>();
            if (IsEmpty(json)) return resultListList;
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(json);
            for (int i = 0; i < jsonArray.Count; i++)
            {
                List<ICurve3d> edges = new List<ICurve3d>();
                JArray loopArray = (JArray)jsonArray[i];
                for (int j = 0; j < loopArray.Count; j++)
                {
                    var curve = ConvertJTokenToCurve3d(loopArray[j]);
                    edges.Add(curve);
                }
                resultListList.Add(edges);
            }
            return resultListList;
        }

        /// <summary>
        /// Dispatches on the "CurveType" string, and unknown or unsupported types return null
        /// rather than throwing. Coordinate keys that are missing read as 0 through GetDouble.
        /// </summary>
        public static ICurve2d ConvertJTokenToCurve2d(JToken curveJToken)
        {
            var curveTypeString = curveJToken["CurveType"].ToString();
            switch (curveTypeString)
            {
                case "IDBLine":
                    Point2d sPoint = ParseJsonStringToPoint2d(curveJToken["StartPoint"]);
                    Point2d ePoint = ParseJsonStringToPoint2d(curveJToken["EndPoint"]);
                    // A line whose endpoints lie within 1E-6 of each other has zero length and
                    // yields null.
                    if(Point2dUtils.IsAlmostEqualTo(sPoint,ePoint,1E-6)) return null;
                    return new Segment2d(sPoint, ePoint);
                case "IDBArc":
                    sPoint = ParseJsonStringToPoint2d(curveJToken["StartPoint"]);
                    ePoint = ParseJsonStringToPoint2d(curveJToken["EndPoint"]);
                    var onArcPoint = ParseJsonStringToPoint2d(curveJToken["OnArcPoint"]);
                    return new Arc2d(sPoint, ePoint, onArcPoint);
                case "XDBArc":
                    // An XDBArc is stored as a local frame: two axes, a center, a radius, and
                    // start and end angles that Math.Cos and Math.Sin take as radians.
                    var xDir = ParseJsonStringToVector2d(curveJToken["xDirection"]);
                    // Normalizing keeps the computed endpoints exactly radius away from center
                    // even when the stored axes are not unit length.
                    xDir.Normalize();
                    var yDir = ParseJsonStringToVector2d(curveJToken["yDirection"]);
                    yDir.Normalize();
                    var center = ParseJsonStringToPoint2d(curveJToken["center"]);
                    double radius = Convert.ToDouble(curveJToken["radius"]);
                    double startAngle = Convert.ToDouble(curveJToken["startAngle"]);
                    double endAngle = Convert.ToDouble(curveJToken["endAngle"]);
                    // Each endpoint is center + radius·(cos a·xDir + sin a·yDir). With center
                    // (0,0), radius 2, xDir (1,0), yDir (0,1), startAngle 0 and endAngle π/2, the
                    // start is (2,0) and the end is (0,2); the cross product is 1, so
                    // isClockwiseArc is false.
                    sPoint = center.Translated((xDir* Math.Cos(startAngle) + yDir * Math.Sin(startAngle)) * radius);
                    ePoint = center.Translated((xDir * Math.Cos(endAngle) + yDir * Math.Sin(endAngle)) * radius);
                    // The arc's direction comes from the handedness of its frame, and a negative
                    // cross product of xDir and yDir sets isClockwiseArc.
                    var isClockwiseArc = xDir.Crossed(yDir) < 0;
                    return new Arc2d(center, sPoint, ePoint, isClockwiseArc);
                case "XDBEllipse":
                    //椭圆类型可能会被某些内部算法处理过，XDB格式中记录的是斜对角线X,Y,Z坐标来反算椭圆，
                    //是有误差的，无法修复.因此，不处理椭圆
                    return null;
                case "XDB2DPolyLine":
                    return null;
                case "XDB3DPolyLine":
                    return null;
                default:
                    return null;
            }
        }
        /// <summary>
        /// This is a substring test, so "XDBHermiteSpline", "IDBHermiteSpline" and any other type
        /// name containing that text all match.
        /// </summary>
        public static bool IsHermiteSpline(JToken curveJToken)
        {
            return curveJToken["CurveType"].ToString().Contains("HermiteSpline");
        }
        /// <summary>
        /// Only the two listed type names produce a spline; every other type returns null.
        /// </summary>
        public static HermiteSpline ConvertJTokenToHermiteSpline(JToken curveJToken)
        {
            var curveTypeString = curveJToken["CurveType"].ToString();
            string controlPointsKey;
            string tangentsKey;
            string parametersKey;
            switch (curveTypeString)
            {
                case "XDBHermiteSpline":
                    controlPointsKey = "ControlPoints";
                    tangentsKey = "Tangents";
                    parametersKey = "Parameters";
                    break;
                case "IDBHermiteSpline":
                    // 现阶段，json中的实际输出为field名
                    controlPointsKey = "ControlPoints";
                    tangentsKey = "Tangents";
                    parametersKey = "Parameters";
                    break;
                default:
                    return null;
            }
            // Each field is turned into text and parsed again, so it works whether the field holds
            // a JSON array or a string containing array text. A JArray's ToString yields its JSON,
            // and a string value yields its contents.
            var controlPoints = ((JArray)JsonConvert.DeserializeObject(curveJToken[controlPointsKey].ToString()))
                .Select(p => ParseJsonStringToPoint3d(p)).ToList();
            var tangents = ((JArray)JsonConvert.DeserializeObject(curveJToken[tangentsKey].ToString()))
                .Select(v => ParseJsonStringToVector3d(v)).ToList();
            var parameters = ((JArray)JsonConvert.DeserializeObject(curveJToken[parametersKey].ToString()))
                .Select(c => GetDouble(c)).ToList();
            return new HermiteSpline(controlPoints,tangents,parameters);
        }
        /// <summary>
        /// Walks the same loops-of-curves nesting as ConvertJsonToBoundaryLoops3d but flattens it,
        /// returning every Hermite spline across all loops in order and ignoring other curves. Null
        /// or empty input gives an empty list.
        /// </summary>
        public static List<HermiteSpline> FindHermiteSplinesInJson(string json)
        {
            var resultListList = new List<HermiteSpline>();
            if (IsEmpty(json)) return resultListList;
            JArray jsonArray = (JArray)JsonConvert.DeserializeObject(json);
            for (int i = 0; i < jsonArray.Count; i++)
            {
                JArray loopArray = (JArray)jsonArray[i];
                for (int j = 0; j < loopArray.Count; j++)
                {
                    var curve = ConvertJTokenToHermiteSpline(loopArray[j]);
                    if (curve != null)
                        resultListList.Add(curve);
                }
            }
            return resultListList;
        }

        /// <summary>
        /// Handles the same type names as ConvertJTokenToCurve2d, but zero-length lines are not
        /// filtered and still produce a Segment3d.
        /// </summary>
        public static ICurve3d ConvertJTokenToCurve3d(JToken curveJToken)
        {
            var curveTypeString = curveJToken["CurveType"].ToString();
            switch (curveTypeString)
            {
                case "IDBLine":
                    Point3d sPoint = ParseJsonStringToPoint3d(curveJToken["StartPoint"]);
                    Point3d ePoint = ParseJsonStringToPoint3d(curveJToken["EndPoint"]);
                    return new Segment3d(sPoint, ePoint);
                case "IDBArc":
                    sPoint = ParseJsonStringToPoint3d(curveJToken["StartPoint"]);
                    ePoint = ParseJsonStringToPoint3d(curveJToken["EndPoint"]);
                    var onArcPoint = ParseJsonStringToPoint3d(curveJToken["OnArcPoint"]);
                    return new Arc3d(sPoint, ePoint, onArcPoint);
                case "XDBArc":
                    var xDir = ParseJsonStringToVector3d(curveJToken["xDirection"]);
                    xDir.Normalize();
                    var yDir = ParseJsonStringToVector3d(curveJToken["yDirection"]);
                    yDir.Normalize();
                    var center = ParseJsonStringToPoint3d(curveJToken["center"]);
                    double radius = Convert.ToDouble(curveJToken["radius"]);
                    double startAngle = Convert.ToDouble(curveJToken["startAngle"]);
                    double endAngle = Convert.ToDouble(curveJToken["endAngle"]);
                    sPoint = center.Translated((xDir * Math.Cos(startAngle) + yDir * Math.Sin(startAngle)) * radius);
                    ePoint = center.Translated((xDir * Math.Cos(endAngle) + yDir * Math.Sin(endAngle)) * radius);
                    // The cross product of the unit axes is passed as the first argument, carrying
                    // the frame orientation that the 2d version turns into a clockwise flag.
                    return new Arc3d(xDir.Crossed(yDir),center, sPoint, ePoint);
                case "XDBEllipse":
                    //椭圆类型可能会被某些内部算法处理过，XDB格式中记录的是斜对角线X,Y,Z坐标来反算椭圆，
                    //是有误差的，无法修复.因此，不处理椭圆
                    return null;
                case "XDB2DPolyLine":
                    return null;
                case "XDB3DPolyLine":
                    return null;
                default:
                    return null;
            }
        }

        private static Point2d ParseJsonStringToPoint2d(JToken token)
        {
            return new Point2d(GetDouble(token["X"]), GetDouble(token["Y"]));
        }
        private static Point3d ParseJsonStringToPoint3d(JToken token)
        {
            return new Point3d(GetDouble(token["X"]), GetDouble(token["Y"]), GetDouble(token["Z"]));
        }
        private static Vector2d ParseJsonStringToVector2d(JToken token)
        {
            return new Vector2d(GetDouble(token["X"]), GetDouble(token["Y"]));
        }
        private static Vector3d ParseJsonStringToVector3d(JToken token)
        {
            return new Vector3d(GetDouble(token["X"]), GetDouble(token["Y"]), GetDouble(token["Z"]));
        }
        private static double GetDouble(JToken v)
        {
            JValue jValue = v as JValue;
            if (jValue != null) return Convert.ToDouble(jValue.Value);
            if (v == null) return 0;
            return Convert.ToDouble(v.ToString());
        }

        /// <summary>
        /// Succeeds only when the string holds exactly one triple: "(1,2,3)" gives a point, while
        /// "(1,2,3),(4,5,6)" or "(1,2)" gives null.
        /// </summary>
        public static Point3d? ToPoint3d(this string xyzString)
        {
            var xyzList = ToPoint3ds(xyzString);
            if (xyzList == null || xyzList.Length != 1) return null;
            return xyzList[0];
        }

        /// <summary>
        /// Uses the triple layout of ToPoint2ds, so "(1,2,0)" gives (1,2) and "(1,2)" gives null.
        /// </summary>
        public static Point2d? ToPoint2d(this string xyzString)
        {
            var xyzList = ToPoint2ds(xyzString);
            if (xyzList == null || xyzList.Length != 1) return null;
            return xyzList[0];
        }

        /// <summary>
        /// Regroups the flat numbers in threes: "(1,2,3),(4,5,6)" becomes [1,2,3,4,5,6] and then
        /// the points (1,2,3) and (4,5,6). A count that is not a nonzero multiple of three gives
        /// null.
        /// </summary>
        public static Point3d[] ToPoint3ds(this string xyzString)
        {
            double[] xyzs = ParseString(xyzString);
            if (xyzs == null) return null;
            if (xyzs.Length == 0 || xyzs.Length % 3 != 0) return null;
            int pCount = xyzs.Length / 3;
            var points = new Point3d[pCount];
            for (int i = 0; i < pCount; i++)
            {
                points[i] = new Point3d(xyzs[3*i],xyzs[3*i+1],xyzs[3*i+2]);
            }
            return points;
        }
        /// <summary>
        /// Reads the same XYZ triples as ToPoint3ds and keeps only X and Y, dropping each third
        /// value, so the input must still hold a multiple of three numbers.
        /// </summary>
        public static Point2d[] ToPoint2ds(this string xyzString)
        {
            double[] xyzs = ParseString(xyzString);
            if (xyzs == null) return null;
            if (xyzs.Length == 0 || xyzs.Length % 3 != 0) return null;
            int pCount = xyzs.Length / 3;
            var points = new Point2d[pCount];
            for (int i = 0; i < pCount; i++)
            {
                points[i] = new Point2d(xyzs[3 * i], xyzs[3 * i + 1]);
            }
            return points;
        }
        /// <summary>
        /// Exactly one triple is turned into a vector through Point2dUtils.ToVector; any other
        /// count gives null.
        /// </summary>
        public static Vector2d? ToVector2d(this string xyzString)
        {
            var p = ToPoint2ds(xyzString);
            if (p == null || p.Length!=1) return null;
            return Point2dUtils.ToVector(p[0]);
        }
        public static Vector3d? ToVector3d(string xyzString)
        {
            var p = ToPoint3ds(xyzString);
            if (p == null || p.Length!=1) return null;
            return Point3dUtils.ToVector(p[0]);
        }
        /// <summary>
        /// Needs exactly two triples, as in "(0,0,0),(1,0,0)", and otherwise returns null.
        /// Zero-length segments are not filtered here.
        /// </summary>
        public static Segment3d ToSegment3d(this string xyzString)
        {
            Point3d[] points = ToPoint3ds(xyzString);
            if (points == null || points.Length!=2) return null;
            return new Segment3d(points[0],points[1]);
        }
        public static Segment2d ToSegment2d(this string xyzString)
        {
            Point2d[] points = ToPoint2ds(xyzString);
            // Endpoints within 1E-6 of each other give null, the same degenerate-line rule that
            // ConvertJTokenToCurve2d applies.
            if (points == null || points.Length != 2 || Point2dUtils.IsAlmostEqualTo(points[0], points[1], 1E-6))
                return null;
            return new Segment2d(points[0], points[1]);
        }

        private static double[] ParseString(string xyzString)
        {
            if(string.IsNullOrEmpty(xyzString)) return null;
            char[] separators = new char[] {',','(',')'};
            string[] xyzArray = xyzString.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int xyzCount = xyzArray.Length;
            if (xyzCount == 0) return null;
            double[] xyzs = new double[xyzCount];
            for (int i = 0; i < xyzCount; i++)
            {
                xyzs[i] = Convert.ToDouble(xyzArray[i]);
            }
            return xyzs;
        }

        /// <summary>
        /// Splits on commas and square brackets, so "[1.5,2,3]" gives {1.5, 2, 3}. Null, empty or
        /// bracket-only input gives null.
        /// </summary>
        public static double[] ParseDoubleListString(this string doubeListString)
        {
            if (string.IsNullOrEmpty(doubeListString)) return null;
            char[] separators = new char[] { ',', '[', ']' };
            string[] xyzArray = doubeListString.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int xyzCount = xyzArray.Length;
            if (xyzCount == 0) return null;
            double[] xyzs = new double[xyzCount];
            for (int i = 0; i < xyzCount; i++)
            {
                xyzs[i] = Convert.ToDouble(xyzArray[i]);
            }
            return xyzs;
        }
    }
}
