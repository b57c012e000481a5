/*
 * Flattens a road's boundary JSON into 3D segments, and formats numbers as text. GetRoadBoundary
 * walks each loop's curves: lines become segments, Hermite splines are sampled into chords by
 * BreakIntoSegments, and other curves such as arcs are left out.
 */
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public class MunicipalUtils
    {
        /// <summary>
        /// Maps six symbols to fixed thickness numbers; a symbol that is not listed has no entry,
        /// so indexing with it throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<RoadMaterialSymbol, double> MinThicknessDic =
            new Dictionary<RoadMaterialSymbol, double>()
            {
                {RoadMaterialSymbol.Hf151, 15},
                {RoadMaterialSymbol.Hf201, 20},
                {RoadMaterialSymbol.Hf301, 35},
                {RoadMaterialSymbol.Hf401, 40},
                {RoadMaterialSymbol.Hf501, 50},
                {RoadMaterialSymbol.Hf701, 70}
            };
        public static List<Segment3d> GetRoadBoundary(Road road)
        {
            List<Segment3d> result = new List<Segment3d>();
            foreach (JToken loop in (JArray) JsonConvert.DeserializeObject(road.BoundaryLoops))
            {
                foreach (JToken token in (JArray) loop)
                {
                    // Curve conversion is tried first, and only a null result, which it gives for
                    // every type except lines and arcs, leads to the spline attempt.
                    FENBEVO.GeomAlgoWrapper.ICurve3d curve = JsonConverter.ConvertJTokenToCurve3d(token);
                    if (curve == null)
                    {
                        HermiteSpline hs = JsonConverter.ConvertJTokenToHermiteSpline(token);
                        if(hs!=null)result.AddRange(BreakIntoSegments(hs)) ;
                    }else if (curve is Segment3d s)
                        result.Add(s );
                    
                }
            }
            return result;
        }

        /// <summary>
        /// Samples the spline parameter from 0 to count − 1 in steps of 0.2 and joins consecutive
        /// samples. With three control points the range is 0 to 2, which gives ten segments; with
        /// one control point the loop never runs and the list is empty.
        /// </summary>
        public static List<Segment3d> BreakIntoSegments(HermiteSpline hs)
        {
            List<Segment3d> segments = new List<Segment3d>();
            double interval = 0.2;
            int count = hs.ControlPoints.Count;
            var sPoint = hs.Evaluate(0);
            // Floating-point steps can build up error, so the loop allows half a step of slack and
            // the last sample is clamped to count - 1, reaching the spline's end.
            for (double i = interval; i <= count-1 + interval/2; i+=interval)
            {
                var ePoint = hs.Evaluate(System.Math.Min(i, count-1));
                segments.Add(new Segment3d(sPoint,ePoint));
                sPoint = ePoint;
            }
            return segments;
        }
    }

    public static class NumberFormattingExtensions
    {
        public static string FormatMaxDigits(this int value, int maxDigits = 6)
        {
            return value.ToString();
        }

        public static string FormatMaxDigits(this double value, int maxDigits = 6)
        {
            // Non-positive digit counts cast to int, which truncates toward zero: 2.7 gives "2".
            if (maxDigits <= 0) return ((int)value).ToString();
            // The pattern "0." followed by '#' marks shows up to maxDigits decimals and drops
            // trailing zeros, so with 6, 1.5 gives "1.5" and 1.0 gives "1".
            var sb = new System.Text.StringBuilder("0.");
            AppendFormatDigits(sb, maxDigits, '#');
            return value.ToString(sb.ToString());
        }
        /// <summary>
        /// '0' placeholders force exactly that many decimals, so 3 with digits 2 gives "3.00".
        /// </summary>
        public static string FormatDigits(this int value, int digits = 6)
        {
            if (digits <= 0) return value.ToString();
            var sb = new System.Text.StringBuilder("0.");
            AppendFormatDigits(sb, digits, '0');
            return value.ToString(sb.ToString());
        }

        /// <summary>
        /// Same fixed-decimal pattern as for ints: 1.5 with digits 2 gives "1.50", and non-positive
        /// digits truncate to an integer.
        /// </summary>
        public static string FormatDigits(this double value, int digits = 6)
        {
            if (digits <= 0) return ((int)value).ToString();
            var sb = new System.Text.StringBuilder("0.");
            AppendFormatDigits(sb, digits, '0');
            return value.ToString(sb.ToString());
        }

        private static void AppendFormatDigits(System.Text.StringBuilder sb, int digits, char placeHolder)
        {
            for (int i = 0; i < digits; ++i) sb.Append(placeHolder);
        }
    }
}
