/*
 * Static helpers for parking and ramp checks: threshold tables map parking counts, widths, vehicle
 * types and lane kinds to required minimums or limits, and geometry routines read a ramp
 * entrance's BoundaryLoops JSON. Ramp boundaries are split three ways: horizontal segments give
 * the entrance width, the other loop curves form the straight part, and Hermite splines found in
 * the JSON form the curved part. Slopes and clear widths are measured from these parts.
 * GetMaxVehicleSize picks the vehicle type that the slope, width and clearance tables take as
 * input. No state is shared, and every method is static.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public class ParkingUtils
    {
        /// <summary>
        /// Thresholds are strict: 100 gives 1, 101 gives 2, 1000 gives 2 and 1001 gives 3. A
        /// fractional count, such as a CalculateParkingEquivalent total of 100.5, compares directly
        /// and gives 2.
        /// </summary>
        public static int GetMinNumParkingEntrances(double nParkings)
        {
            if (nParkings > 1000)
            {
                return 3;
            }
            if (nParkings > 100)
            {
                return 2;
            }
            return 1;
        }
        /// <summary>
        /// The lower bound of 25 is inclusive and the upper bounds are strict. For a non-residence,
        /// 24 gives 1, 25 gives 2, 300 gives 2, 301 gives 3 and 1001 gives 5. A residence stops at
        /// 3 lanes.
        /// </summary>
        public static int GetMinNumLanes(BuildingInformation bInfo, double nParkings)
        {
            if (BuildingInfoUtils.IsResidence(bInfo))
            {
                if (nParkings > 1000)
                {
                    return 3;
                }
                if (nParkings >= 25)
                {
                    return 2;
                }
                return 1;
            }
            if (nParkings > 1000)
            {
                return 5;
            }
            if (nParkings > 500)
            {
                return 4;
            }
            if (nParkings > 300)
            {
                return 3;
            }
            if (nParkings >= 25)
            {
                return 2;
            }
            return 1;
        }
        /// <summary>
        /// Both thresholds are inclusive: 7000 gives 2, 6999 gives 1, and anything below 4000 gives
        /// 0.
        /// </summary>
        public static int GetNumLanesByEntranceWidth(double width)
        {
            if (width >= 7000)
            {
                return 2;
            }
            if (width >= 4000)
            {
                return 1;
            }
            return 0;
        }
        public static double GetParkingMinClearance(ParkingSpaceType parkingSpaceType)
        {
            switch (parkingSpaceType)
            {
                case ParkingSpaceType.Mini: return 2200;
                case ParkingSpaceType.Small: return 2200;
                case ParkingSpaceType.Light: return 2950;
                case ParkingSpaceType.MediumBus: return 3700;
                case ParkingSpaceType.LargeBus: return 3700;
                case ParkingSpaceType.MediumTruck: return 4200;
                case ParkingSpaceType.LargeTruck: return 4200;
                // None and any unlisted type get the same value as Mini and Small.
                default: return 2200;
            }
        }

        /// <summary>
        /// Adds the per-space equivalents. For example, one LargeBus and two Mini spaces give 2.5 +
        /// 0.7 + 0.7 = 3.9. An empty list gives 0.
        /// </summary>
        public static double CalculateParkingEquivalent(List<Parking> parkings)
        {
            return parkings.Sum(x => GetParkingEquivalent(x));
        }

        public static double GetParkingEquivalent(Parking parking)
        {
            // 1.0表示5m车体，即这个车位在每个单向车道平行开门停车时，可以占用车道下的几个5m的格子
            switch (parking.ParkingType)
            {
                case ParkingSpaceType.LargeBus:
                case ParkingSpaceType.LargeTruck:
                    return 2.5;
                case ParkingSpaceType.MediumBus:
                case ParkingSpaceType.MediumTruck:
                    return 2.0;
                case ParkingSpaceType.Light:
                    return 1.5;
                case ParkingSpaceType.Small:
                    return 1.0;
                case ParkingSpaceType.Mini:
                    return 0.7;
                // None and any unlisted type count as one unit, the same as Small.
                default:
                    return 1;
            }
        }
        /// <summary>
        /// The width is the shortest horizontal Segment3d across all loops. Non-segment curves and
        /// sloped segments are ignored. Returns false, with width left at double.MaxValue, when no
        /// horizontal segment exists.
        /// </summary>
        public static bool GetRampEntranceWidth(RampEntrance re, out double width)
        {
            List<List<ICurve3d>> loopList = JsonConverter.ConvertJsonToBoundaryLoops3d(re.BoundaryLoops);
            width = double.MaxValue;
            foreach (List<ICurve3d> loop in loopList)
            {
                foreach (ICurve3d curve in loop)
                {
                    if (curve != null && curve is Segment3d)
                    {
                        Segment3d line = curve as Segment3d;
                        if (LineUtils.IsHorizontal(line))
                        {
                            width = Math.Min(width, line.GetLength());
                        }
                    }
                }
            }
            return width != double.MaxValue;
        }
        /// <summary>
        /// Each cutoff equals the two-way minimum from GetMinClearWidthStraight or
        /// GetMinClearWidthCurved, so a width below the two-way minimum is classed as one-way. Any
        /// type other than Straight, including None, uses the curved cutoffs. For example, Small,
        /// Straight and 5000 give one-way, and Light, curved and 9000 also give one-way.
        /// </summary>
        public static bool IsOneWayRampEntrance(RampEntranceType type, ParkingSpaceType spaceType, double width)
        {
            if (spaceType == ParkingSpaceType.Mini
                || spaceType == ParkingSpaceType.Small
                || spaceType == ParkingSpaceType.None)
            {
                if (type == RampEntranceType.Straight)
                {
                    return width < 5500;
                }
                return width < 7000;
            }
            if (type == RampEntranceType.Straight)
            {
                return width < 7000;
            }
            return width < 10000;
        }

        /// <summary>
        /// Mini, Small and None share the smaller pair of values. Every other vehicle type gets the
        /// larger pair.
        /// </summary>
        public static double GetMinClearWidthStraight(ParkingSpaceType spaceType, bool isOneway)
        {
            if (spaceType == ParkingSpaceType.Mini
                || spaceType == ParkingSpaceType.Small
                || spaceType == ParkingSpaceType.None)
            {
                return isOneway ? 3000 : 5500;
            }
            else
            {
                return isOneway ? 3500 : 7000;
            }
        }

        /// <summary>
        /// This is the curved counterpart of the straight table, with the same split by vehicle
        /// type and larger values on each side.
        /// </summary>
        public static double GetMinClearWidthCurved(ParkingSpaceType spaceType, bool isOneway)
        {
            if (spaceType == ParkingSpaceType.Mini
                || spaceType == ParkingSpaceType.Small
                || spaceType == ParkingSpaceType.None)
            {
                return isOneway ? 3800 : 7000;
            }
            else
            {
                return isOneway ? 5000 : 10000;
            }
        }

        /// <summary>
        /// Returns one of four fixed labels. Straight and None share the first pair, and any other
        /// type gets the second pair. Inside each pair, isOneWay picks the label.
        /// </summary>
        public static string GetRampTypeString(RampEntranceType type, bool isOneWay)
        {
            if (type == RampEntranceType.Straight || type == RampEntranceType.None)
            {
                if (isOneWay)
                {
                    return "直线单行";
                }
                else
                {
                    return "直线双行";
                }
            }
            else
            {
                if (isOneWay)
                {
                    return "曲线单行";
                }
                else
                {
                    return "曲线双行";
                }
            }
        }
        /// <summary>
        /// Forwards to the storey-based overload using the entrance's StoreyId.
        /// </summary>
        public static ParkingSpaceType GetMaxVehicleSize(List<Parking> parkingList, RampEntrance entrance)
        {
            return GetMaxVehicleSize(parkingList, entrance.StoreyId);
        }
        /// <summary>
        /// Returns the type with the highest enum value among spaces on the ramp's storey number,
        /// one storey above it, or any storey below it. Returns None when the storey cannot be
        /// found or no space qualifies.
        /// </summary>
        public static ParkingSpaceType GetMaxVehicleSize(List<Parking> parkingList, long? storeyId)
        {
            ParkingSpaceType ret = ParkingSpaceType.None;
            Storey storey = StoreyUtils.GetStorey(storeyId);
            if (storey == null)
            {
                return ret;
            }
            int rampStoreyNo = StoreyUtils.GetStoreyNo(storey);
            foreach (Parking parking in parkingList)
            {
                int? parkingStoreyNo = StoreyUtils.GetStoreyNo(parking);
                // A null storey number for a space makes this lifted comparison false, so that
                // space is counted rather than skipped. For example, with the ramp on storey -2,
                // spaces on -1 or lower count and a space on 0 is skipped.
                if (parkingStoreyNo > rampStoreyNo + 1)
                {
                    continue;
                }
                if (parking.ParkingType > ret)
                {
                    ret = parking.ParkingType;
                }
            }
            return ret;
        }
        /// <summary>
        /// Collects every non-null curve except horizontal Segment3d pieces, which
        /// GetRampEntranceWidth measures. Sloped segments and any non-segment curve are kept.
        /// </summary>
        public static List<ICurve3d> GetRampStraightPart(RampEntrance re)
        {
            List<ICurve3d> ret = new List<ICurve3d>();
            string boundaryLoops = re.BoundaryLoops;
            List<List<ICurve3d>> loopList = JsonConverter.ConvertJsonToBoundaryLoops3d(boundaryLoops);
            foreach (List<ICurve3d> loop in loopList)
            {
                foreach (ICurve3d curve in loop)
                {
                    if (curve == null)
                    {
                        continue;
                    }
                    Segment3d line = curve as Segment3d;
                    if (line == null)
                    {
                        ret.Add(curve);
                        continue;
                    }
                    if (!LineUtils.IsHorizontal(line))
                    {
                        ret.Add(curve);
                        continue;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// The spline list comes from a separate scan of the same JSON, not from the loops parsed
        /// by GetRampStraightPart.
        /// </summary>
        public static List<HermiteSpline> GetRampCurvedPart(RampEntrance re)
        {
            return JsonConverter.FindHermiteSplinesInJson(re.BoundaryLoops);
        }
        /// <summary>
        /// Projects pt to 2D and records the distance of extremum 0 against each curve. The largest
        /// of these distances is the candidate clear width and is accepted only within [width/2,
        /// width). On acceptance, dWidth is set and the foot point returned; otherwise the result
        /// is null and dWidth stays at width. For example, with width 4000, distances 1200 and 3000
        /// accept 3000, while a largest distance of 4500 gives null.
        /// </summary>
        public static Point2d? GetRampClearWidth(List<ICurve3d> curveList, double width, Point3d pt, out double dWidth)
        {
            dWidth = width;
            Dictionary<double, Point2d> distanceDic = new Dictionary<double, Point2d>();
            foreach (ICurve3d c3d in curveList)
            {
                ICurve2d c2d = CurveUtils.To2d(c3d);
                if (c2d == null)
                {
                    continue;
                }
                Extrema2dPoint2Curve extrema = new Extrema2dPoint2Curve(c2d);
                extrema.Perform(Point3dUtils.To2d(pt));
                if (extrema.NbExt() == 0)
                {
                    continue;
                }
                // Equal distances share a key, so the later curve's foot point replaces the
                // earlier one.
                distanceDic[extrema.Distance(0)] = extrema.Point(0);
            }
            if (!distanceDic.Any())
            {
                return null;
            }
            double maxDistance = distanceDic.Keys.Max();
            if (maxDistance >= width || maxDistance < width / 2)
            {
                return null;
            }
            dWidth = maxDistance;
            return distanceDic[maxDistance];
        }
        /// <summary>
        /// Runs the point overload for each vertex of obj and keeps the vertex with the smallest
        /// accepted width. It then lifts the 2D foot point back to 3D and builds a segment from the
        /// vertex to the foot. dWidth keeps that smallest width even when a later step returns
        /// null.
        /// </summary>
        public static Segment3d GetRampClearWidth(List<ICurve3d> curveList, double width, GraphicElement obj, out double dWidth)
        {
            Point2d? retIn = null;
            Point3d? ptIn = null;
            dWidth = width;
            List<Point3d> ptList = IDBGeometryUtils.GetVertices(obj);
            if (!ptList.Any())
            {
                return null;
            }
            foreach (Point3d pt in ptList)
            {
                double dDis;
                Point2d? tempRet = GetRampClearWidth(curveList, width, pt, out dDis);
                if (!tempRet.HasValue)
                {
                    continue;
                }
                // dWidth starts at width, and every accepted width is below width, so the first
                // accepted vertex always passes this test. Later vertices must be strictly smaller
                // to replace it.
                if (dDis >= dWidth)
                {
                    continue;
                }
                retIn = tempRet;
                ptIn = pt;
                dWidth = dDis;
            }
            if (!retIn.HasValue)
            {
                return null;
            }
            Point3d? retOut = null;
            Point2d ret = retIn.Value;
            foreach (ICurve3d c in curveList)
            {
                // Curves are tried in order, and the first one that yields a point supplies the
                // foot, including its Z value.
                Point3d? pointOnCurve = CurveUtils.GetPointOnCurve(c, ret);
                if (pointOnCurve.HasValue)
                {
                    retOut = pointOnCurve;
                    break;
                }
            }
            if (!ptIn.HasValue || !retOut.HasValue)
            {
                return null;
            }
            BoundingBox3d bbox = IDBGeometryUtils.GetBoundingBox(obj);
            // The bounds are strict, so a foot lying exactly at the box's lowest or highest Z
            // gives null.
            if (retOut.Value.Z > bbox.Min.Z && retOut.Value.Z < bbox.Max.Z)
            {
                // The start takes the vertex's X and Y with the foot's Z, so both ends share one
                // Z.
                return new Segment3d(new Point3d(ptIn.Value.X, ptIn.Value.Y, retOut.Value.Z), retOut.Value);
            }
            return null;
        }
        /// <summary>
        /// Samples each spline in steps of 0.1 over the parameter range [0, controlPoints-1].
        /// Floating-point accumulation is allowed half a step of slack and the last sample is
        /// clamped to controlPoints-1, reaching the spline's end. For example, 3 control points
        /// give 20 segments.
        /// </summary>
        public static List<ICurve3d> BreakIntoSegments(List<HermiteSpline> hsList)
        {
            List<ICurve3d> ret = new List<ICurve3d>();
            double delta = 0.1;
            foreach (HermiteSpline hs in hsList)
            {
                int n = hs.ControlPoints.Count;
                Point3d oldPt = hs.Evaluate(0);
                // With a single control point, the bound is 0.05 and the first parameter is 0.1,
                // so no segment is produced.
                for (double pram = delta; pram <= n - 1 + delta / 2; pram += delta)
                {
                    Point3d newPt = hs.Evaluate(Math.Min(pram, n - 1));
                    ret.Add(new Segment3d(oldPt, newPt));
                    oldPt = newPt;
                }
            }
            return ret;
        }
        /// <summary>
        /// A Straight entrance gets the higher limit, and any other EntranceType gets the lower
        /// one. None and unlisted vehicle types get 0.120 whatever the shape. For example, Light on
        /// a curved ramp gives 0.100.
        /// </summary>
        public static double GetSlopeLimit(RampEntrance re, ParkingSpaceType type)
        {
            bool straighLaneFlag = re.EntranceType == RampEntranceType.Straight;
            switch (type)
            {
                case ParkingSpaceType.Mini:
                case ParkingSpaceType.Small:
                    return straighLaneFlag ? 0.150 : 0.120;
                case ParkingSpaceType.Light:
                    return straighLaneFlag ? 0.133 : 0.100;
                case ParkingSpaceType.MediumBus:
                case ParkingSpaceType.MediumTruck:
                    return straighLaneFlag ? 0.120 : 0.100;
                case ParkingSpaceType.LargeBus:
                case ParkingSpaceType.LargeTruck:
                    return straighLaneFlag ? 0.100 : 0.080;
                default:
                    return 0.120;
            }
        }
        /// <summary>
        /// Returns the steepest grade found. The outputs curve, midPoint and dir describe where it
        /// occurs; they stay null or zero, and the result stays 0, if nothing exceeds 0. Straight
        /// segments are checked first, and then spline pairs replace the result only when steeper.
        /// </summary>
        public static double ComputeMaxSlope(RampEntrance re, out List<Point3d> curve, out Point3d midPoint, out Vector3d dir)
        {
            double ret = 0;
            curve = null;
            midPoint = new Point3d();
            dir = new Vector3d();
            List<ICurve3d> straighParts = GetRampStraightPart(re);
            if (straighParts.Any())
            {
                // Only straight parts that are Segment3d are measured here; other curves are
                // skipped.
                List<Segment3d> lines = straighParts.OfType<Segment3d>().ToList();
                foreach (Segment3d line in lines)
                {
                    // Slope is the absolute rise divided by the horizontal run between the
                    // endpoints.
                    double tempSlope = Math.Abs(line.StartPoint.Z - line.EndPoint.Z) / Point3dUtils.To2d(line.StartPoint).Distance(Point3dUtils.To2d(line.EndPoint));
                    if (tempSlope > ret)
                    {
                        ret = tempSlope;
                        curve = new List<Point3d>() { line.StartPoint, line.EndPoint };
                        dir = CurveUtils.CurveVector(line);
                        // Flipping to non-positive Z makes dir point downhill whichever way the
                        // segment was drawn.
                        if (dir.Z > 0)
                        {
                            dir *= -1;
                        }
                        dir.Normalize();
                        midPoint = line.StartPoint.Mid(line.EndPoint);
                    }
                }
            }
            List<HermiteSpline> curvedParts = GetRampCurvedPart(re);
            if (curvedParts.Any())
            {
                int index = 0;
                // Splines are paired outside in: first with last, then second with second-last.
                // With an odd count, the middle spline is never paired, and a single spline gives
                // no curved result.
                int length = curvedParts.Count - 1;
                double param = 0.5;
                while (index < length)
                {
                    HermiteSpline hsLeft = curvedParts[index++];
                    HermiteSpline hsRight = curvedParts[length--];
                    double slopeLeft = hsLeft.ComputeSlope(param);
                    double slopeRight = hsRight.ComputeSlope(param);
                    HermiteSpline hsNormal = hsLeft;
                    HermiteSpline hsReverse = hsRight;
                    // On a tie, the left spline is treated as the steeper side.
                    if (slopeLeft < slopeRight)
                    {
                        hsNormal = hsRight;
                        hsReverse = hsLeft;
                    }
                    // This weighs the pair 75/25 toward the steeper slope. For example, slopes
                    // 0.10 and 0.14 give 0.10 + 0.75 × 0.04 = 0.13.
                    double tempSlope = Math.Min(slopeLeft, slopeRight) + 0.75 * Math.Abs(slopeLeft - slopeRight);
                    if (tempSlope > ret)
                    {
                        ret = tempSlope;
                        // midPoint interpolates from the steeper spline toward the other with
                        // factor 0.25 at the mid parameter, matching the weighting used for the
                        // slope.
                        midPoint = hsNormal.EvaluateNorm(param).Interpolate(hsReverse.EvaluateNorm(param), 0.25);
                        Vector3d vecLeft = hsNormal.ComputeDerivative(param);
                        vecLeft.Normalize();
                        if (vecLeft.Z > 0)
                        {
                            vecLeft *= -1;
                        }
                        // Each tangent is turned downhill before mixing, so splines drawn in
                        // opposite directions do not cancel each other.
                        Vector3d vecRight = hsReverse.ComputeDerivative(param);
                        vecRight.Normalize();
                        if (vecRight.Z > 0)
                        {
                            vecRight *= -1;
                        }
                        dir = vecLeft * 0.75 + vecRight * 0.25;
                        if (dir.Z > 0)
                        {
                            dir *= -1;
                        }
                        // The reported path samples both splines from normalised parameter 0 in
                        // steps of 0.05, interpolated with the same 0.25 factor.
                        curve = new List<Point3d>();
                        for (double i = 0; i <= 1.0; i += 0.05)
                        {
                            Point3d ptLeft = hsNormal.EvaluateNorm(i);
                            Point3d ptRight = hsReverse.EvaluateNorm(i);
                            curve.Add(ptLeft.Interpolate(ptRight, 0.25));
                        }
                    }
                }
            }
            return ret.RoundAwayFromZero(4);
        }
        /// <summary>
        /// Judges the angle against π/2 and π. Up to a right angle gives 4000, below π gives 5000,
        /// and π or more gives 6000.
        /// </summary>
        public static double GetMinRadiusOfRamp(double angle)
        {
            if (angle <= Math.PI / 2)
            {
                return 4000;
            }
            else if (angle < Math.PI)
            {
                return 5000;
            }
            else
            {
                return 6000;
            }
        }
        /// <summary>
        /// Rotates the single loop to start at a horizontal segment, then reports each piece's
        /// slope in order, with its horizontal length in hLengthDic under the same index. Segments
        /// give rise over run. A spline at position index is paired with the spline at n - index,
        /// so each such pair is reported once from each side. Returns empty lists when the JSON is
        /// empty or holds other than exactly one loop.
        /// </summary>
        public static List<double> GetRampSlopeList(RampEntrance re, out Dictionary<int, double> hLengthDic)
        {
            List<double> ret = new List<double>();
            string boundaryLoops = re.BoundaryLoops;
            hLengthDic = new Dictionary<int, double>();
            if (JsonConverter.IsEmpty(boundaryLoops))
            {
                return ret;
            }
            Newtonsoft.Json.Linq.JArray array = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(boundaryLoops);
            if (array.Count != 1)
            {
                return ret;
            }
            Newtonsoft.Json.Linq.JArray loop = (Newtonsoft.Json.Linq.JArray)array[0];
            List<Newtonsoft.Json.Linq.JToken> edgeList = ReorderBoundary(loop);
            // ReorderBoundary keeps the piece count, so n also indexes edgeList.
            int n = loop.Count;
            int hSlopeIndex = 0;
            for (int index = 0; index < n; index++)
            {
                Newtonsoft.Json.Linq.JToken piece = edgeList[index];
                if (JsonConverter.IsHermiteSpline(piece))
                {
                    HermiteSpline lSpline = JsonConverter.ConvertJTokenToHermiteSpline(piece);
                    Newtonsoft.Json.Linq.JToken temp = edgeList[n - index];
                    if (JsonConverter.IsHermiteSpline(temp))
                    {
                        HermiteSpline rSpline = JsonConverter.ConvertJTokenToHermiteSpline(temp);
                        double lLength = lSpline.ComputeLength2d();
                        double lSlope = lSpline.ComputeSlope(0.5);
                        double rLength = rSpline.ComputeLength2d();
                        double rSlope = rSpline.ComputeSlope(0.5);
                        // Slope leans 75% toward the larger value and length 75% toward the
                        // shorter one. For example, slopes 0.12 and 0.08 give 0.11, and lengths
                        // 8000 and 12000 give 9000.
                        double maxSlope2d = Math.Max(lSlope, rSlope) * 0.75 + Math.Min(lSlope, rSlope) * 0.25;
                        double minLength = Math.Min(lLength, rLength) * 0.75 + Math.Max(lLength, rLength) * 0.25;
                        ret.Add(maxSlope2d);
                        hLengthDic[hSlopeIndex++] = minLength;
                    }
                }
                else
                {
                    // A piece that is neither a spline nor a Segment3d is skipped and uses no
                    // index.
                    Segment3d line = JsonConverter.ConvertJTokenToCurve3d(piece) as Segment3d;
                    if (line != null)
                    {
                        double length = Point3dUtils.To2d(line.StartPoint).Distance(Point3dUtils.To2d(line.EndPoint));
                        double slope2d = Math.Abs(line.StartPoint.Z - line.EndPoint.Z) / length;
                        ret.Add(slope2d);
                        hLengthDic[hSlopeIndex++] = length;
                    }

                }
            }
            return ret;
        }
        /// <summary>
        /// Rotates the list so it begins at the first horizontal Segment3d and keeps the cyclic
        /// order. For example, [A, B, H, C] with H horizontal becomes [H, C, A, B]. With no
        /// horizontal segment, the order is unchanged.
        /// </summary>
        private static List<Newtonsoft.Json.Linq.JToken> ReorderBoundary(Newtonsoft.Json.Linq.JArray array)
        {
            List<Newtonsoft.Json.Linq.JToken> ret = array.ToList();
            int retCount = ret.Count;
            int startIndex = 0;
            for (int i = 0; i < retCount; i++)
            {
                Newtonsoft.Json.Linq.JToken piece = ret[i];
                if (JsonConverter.IsHermiteSpline(piece))
                {
                    continue;
                }
                Segment3d line = JsonConverter.ConvertJTokenToCurve3d(piece) as Segment3d;
                if (line != null && LineUtils.IsHorizontal(line))
                {
                    startIndex = i;
                    break;
                }
            }
            ret.AddRange(ret.GetRange(0, startIndex));
            ret.RemoveRange(0, startIndex);
            return ret;
        }
        /// <summary>
        /// For each slope that is not above 1e-6, including NaN because of the negated test, emits
        /// a value from its cyclic neighbours after RoundAwayFromZero(4). That value is their
        /// shared slope when equal and their mean otherwise. For example, [0, 0.1, 0, 0.2] gives
        /// [0.15, 0.15]. A one-element list uses itself as both neighbours.
        /// </summary>
        public static List<double> FindEndSlope(List<double> slopeList)
        {
            List<double> ret = new List<double>();
            int n = slopeList.Count;
            for (int i = 0; i < n; i++)
            {
                double slope = slopeList[i];
                if (!(slope > 1e-6))
                {
                    int l_index = i == 0 ? n - 1 : i - 1;
                    int r_index = i == n - 1 ? 0 : i + 1;
                    double tempL = slopeList[l_index].RoundAwayFromZero(4);
                    double tempR = slopeList[r_index].RoundAwayFromZero(4);
                    if (tempL == tempR)
                    {
                        ret.Add(tempL);
                    }
                    else
                    {
                        ret.Add((tempL + tempR) / 2);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// A Car lane gets 4000 one-way; two-way, it gets 6000 when maxType's enum value is at most
        /// Light and 7000 otherwise. Any other LaneType gets 1500 one-way or 3500 two-way.
        /// </summary>
        public static double GetWidthLimitOfLane(TrafficLane lane, ParkingSpaceType maxType)
        {
            if (lane.LaneType == TrafficLaneType.Car)
            {
                if (lane.IsOneWay)
                {
                    return 4000;
                }
                else
                {
                    if (maxType <= ParkingSpaceType.Light)
                    {
                        return 6000;
                    }
                    else
                    {
                        return 7000;
                    }
                }
            }
            if (lane.IsOneWay)
            {
                return 1500;
            }
            else
            {
                return 3500;
            }
        }
        /// <summary>
        /// Returns one of four fixed labels, chosen by whether LaneType is Car and by IsOneWay.
        /// </summary>
        public static string GetLaneTypeString(TrafficLane lane)
        {
            if (lane.LaneType == TrafficLaneType.Car)
            {
                if (lane.IsOneWay)
                {
                    return "单向行驶的机动车道";
                }
                return "双向行驶的机动车道";
            }
            else
            {
                if (lane.IsOneWay)
                {
                    return "单向行驶的非机动车道";
                }
                return "双向行驶的非机动车道";
            }
        }
    }

}
