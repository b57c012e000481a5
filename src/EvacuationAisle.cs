/*
 * Derives geometric facts about one aisle space: a characteristic width and length from the gaps
 * between facing walls, the dead-end pocket parts that hold no safety door, and its short end
 * edges. The constructor runs each calculation once, in order: size first, because the pocket
 * split needs the width and length, then pockets, then ends. The getters and queries only read the
 * stored results. IsInPocketAislePath combines the stored pockets with the aisle graph's door
 * location to tell whether a door opens into a pocket.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public class EvacuationAisle
    {
        #region fields
        private readonly SpaceGraph _aisle;
        private readonly List<Door> _safetyDoors;
        /// <summary>
        /// This is the same list instance passed to CalculatePocketAisles, which may reverse it in
        /// place to counter-clockwise order. GetOuterVertices can therefore return that reversed
        /// order.
        /// </summary>
        private List<Point2d> _offsetVertices;
        /// <summary>
        /// Set from the second value returned by DefineAisleSize; stays 0 when that returns null.
        /// </summary>
        private double _minAisleLength;
        private double _maxAisleWidth;
        /// <summary>
        /// Replaced in the constructor; the empty list remains only when the boundary has holes and
        /// there is not exactly one safety door.
        /// </summary>
        private List<List<Point2d>> _pocketAisles = new List<List<Point2d>>();
        /// <summary>
        /// CalculateAisleEnds can overwrite this with null, which IsBesideAisleEnds checks for.
        /// </summary>
        private readonly List<ICurve2d> _aisleEnds = new List<ICurve2d>();
        #endregion

        public EvacuationAisle(SpaceGraph aisle, List<Door> safetyDoors)
        {
            _aisle = aisle;
            _safetyDoors = safetyDoors;
            var outerVertices = BoundarySurface2dUtils.GetVertices(aisle.Boundary, true);
            // A null result leaves both the width and the length at 0.
            var maxAndMinWidth = DefineAisleSize(outerVertices);
            if (maxAndMinWidth != null)
            {
                _maxAisleWidth = maxAndMinWidth.Item1;
                _minAisleLength = maxAndMinWidth.Item2;
            }

            var boundary = aisle.VerticesBoundary;
            _offsetVertices = BoundarySurface2dUtils.GetVertices(boundary, true);
            // With one safety door the whole outline is a pocket. The hole-free branch below
            // produces the same result for that case, so this assignment only decides the outcome
            // for outlines with holes.
            if (safetyDoors.Count == 1)
            {
                _pocketAisles = new List<List<Point2d>> { _offsetVertices };
            }

            if (boundary.NbHole() == 0)
            {
                // Door splitting is only done on outlines without holes.
                _pocketAisles = CalculatePocketAisles(_offsetVertices, _maxAisleWidth,_minAisleLength, _safetyDoors);
            }

            _aisleEnds = CalculateAisleEnds(boundary);
        }

        /// <summary>
        /// 外轮廓点组
        /// </summary>
        /// <returns>点组</returns>
        public List<Point2d> GetOuterVertices()
        {
            return _offsetVertices;
        }

        /// <summary>
        /// 得到走廊端部曲线
        /// </summary>
        public List<ICurve2d> GetAisleEndCurves()
        {
            return _aisleEnds;
        }

        public List<List<Point2d>> GetPocketAisles()
        {
            return _pocketAisles;
        }

        public bool IsOnPocketAisles(Point2d pt)
        {
            // A point on any stored pocket outline counts; an empty pocket list gives false.
            return _pocketAisles.Any(c => CurveUtils.IsPointOnPolygon(c, pt, false));
        }

        #region 计算走廊边长
        /// <summary>
        /// 计算走廊宽度和长度
        /// </summary>
        /// <param name="outerVertices">外轮廓顶点</param>
        /// <returns>最大宽度，最小长度</returns>
        public Tuple<double, double> DefineAisleSize(List<Point2d> outerVertices)
        {
            //1. 统计所有边到对面的最近距离
            var segments = new List<Segment2d>();
            for (int i = 0; i < outerVertices.Count - 1; i++)
            {
                segments.Add(new Segment2d(outerVertices[i], outerVertices[i + 1]));
            }
            // Closes the loop with the last-to-first edge, so n vertices give n segments.
            segments.Add(new Segment2d(outerVertices.Last(), outerVertices.First()));

            var distances = new List<double>();
            foreach (var segment in segments)
            {
                // MaxValue means no facing candidate was found for this edge, so the edge takes no
                // part in the width statistics.
                var dist = GetClosestOppositeDistance(segment, segments);
                if (dist != double.MaxValue)
                    distances.Add(dist);
            }

            //至少要有一对对面的墙，否则就不是走廊
            if (!distances.Any())
                return null;

            distances.Sort();

            //2. 最小均方差分类
            var index = GetMaxWidthIndex(distances);
            var maxWidth = distances[index];
            var minWidth = index < distances.Count - 1 ? distances[index + 1] : maxWidth;

            return new Tuple<double, double>(maxWidth, minWidth);
        }

        /// <summary>
        /// 求最小方差分布
        /// </summary>
        private int GetMaxWidthIndex(List<double> distances)
        {
            // Each cut splits the sorted list into a lower group [0..i] and an upper group. A cut
            // is scored by the sum of squared deviations from each group's mean, and an empty
            // group scores 0. The lowest score wins, and strict < keeps the earliest cut on ties.
            int? maxIndex = null;
            var oldVariance = double.MaxValue;
            for (int i = 0; i < distances.Count; i++)
            {
                var subDistsLeft = distances.GetRange(0, i + 1);
                var subDistsRight = distances.GetRange(i + 1, distances.Count - 1 - i);
                var leftVariance = subDistsLeft.Any() ? subDistsLeft.Select(x => Math.Pow(x - subDistsLeft.Average(), 2)).Sum() : 0;
                var rightVariance = subDistsRight.Any() ? subDistsRight.Select(x => Math.Pow(x - subDistsRight.Average(), 2)).Sum() : 0;
                if (leftVariance + rightVariance < oldVariance)
                {
                    maxIndex = i;
                    oldVariance = leftVariance + rightVariance;
                }
            }

            // maxIndex stays null only when no score falls below double.MaxValue, as with an empty
            // list.
            return maxIndex == null ? 0 : (int)maxIndex;
        }

        /// <summary>
        /// Finds the smallest gap from one edge to an edge facing it. Candidates whose direction
        /// vectors have a dot product of 1e-6 or more are skipped, which includes the edge itself;
        /// so are those the intersector reports as meeting the edge. For each remaining candidate,
        /// up to four projection distances are taken (its endpoints onto the edge, and the edge's
        /// endpoints onto it). The smallest per-candidate value is returned, or double.MaxValue
        /// when none qualifies.
        /// </summary>
        private double GetClosestOppositeDistance(Segment2d segment, List<Segment2d> segments)
        {
            var closestDistance = double.MaxValue;
            var geom2dIntCurve = new Geom2dIntCurve();
            // This projector only projects onto the fixed edge, so one instance serves every
            // candidate; the reverse projector below is built per candidate.
            var extrema2dPoint2Curve = new Extrema2dPoint2Curve(segment);
            var vec1 = new Vector2d(segment.StartPoint, segment.EndPoint);
            foreach (var candidate in segments)
            {
                var vec2 = new Vector2d(candidate.StartPoint, candidate.EndPoint);
                if (vec1.Dot(vec2) >= 1e-6)
                    continue;
                geom2dIntCurve.Perform(candidate, segment);
                if (geom2dIntCurve.NbPoints() > 0 || geom2dIntCurve.NbCurves() > 0)
                    continue;
                var distances = new List<double>();
                extrema2dPoint2Curve.Perform(candidate.StartPoint);
                if (extrema2dPoint2Curve.NbExt() > 0)
                    distances.Add(extrema2dPoint2Curve.Distance(0));
                extrema2dPoint2Curve.Perform(candidate.EndPoint);
                if (extrema2dPoint2Curve.NbExt() > 0)
                    distances.Add(extrema2dPoint2Curve.Distance(0));

                var extrema2dPoint2Curve1 = new Extrema2dPoint2Curve(candidate);
                extrema2dPoint2Curve1.Perform(segment.StartPoint);
                if (extrema2dPoint2Curve1.NbExt() > 0)
                    distances.Add(extrema2dPoint2Curve1.Distance(0));
                extrema2dPoint2Curve1.Perform(segment.EndPoint);
                if (extrema2dPoint2Curve1.NbExt() > 0)
                    distances.Add(extrema2dPoint2Curve1.Distance(0));

                //没有投影距离就不是面对面
                if (!distances.Any())
                    continue;
                // The largest of the projection distances is this candidate's gap.
                var min = distances.Max();
                if (min < closestDistance)
                {
                    closestDistance = min;
                }
            }

            return closestDistance;
        }

        #endregion

        public double MaxWidth()
        {
            return _maxAisleWidth;
        }

        public double MinLength()
        {
            return _minAisleLength;
        }

        /// <summary>
        /// 口袋走廊
        /// </summary>
        public List<List<Point2d>> CalculatePocketAisles(List<Point2d> outerVertices,double maxWidth,double minLength, List<Door> safetyDoors)
        {
            // No doors give no pockets, and one door makes the whole outline a pocket. Otherwise
            // each door cuts the outline, and the pieces without a safety door are kept.
            var resultPocketAisles = new List<List<Point2d>>();
            if (!safetyDoors.Any())
                return resultPocketAisles;

            if (safetyDoors.Count == 1)
            {
                resultPocketAisles.Add(outerVertices);
                return resultPocketAisles;
            }

            // Reverses the caller's list in place. When called from the constructor, this also
            // changes _offsetVertices.
            if (!CurveUtils.IsCounterClockwisePolygon(outerVertices))
            {
                outerVertices.Reverse();
            }
            
            foreach (var door in safetyDoors)
            {
                var segment = CurveUtils.GetSplitSegmentOfPolygonByDoor(door, outerVertices);
                // A door the helper cannot place on the outline gives no cut.
                if(null == segment)
                {
                    continue;
                }

                // A cut wider than the aisle width is replaced by a cut from its start to the
                // nearest concave vertex. This happens only if that vertex lies no farther than
                // minLength; otherwise the door is skipped.
                if(CheckUtils.CheckDimension(segment.GetLength(), maxWidth, RelationOption.GreaterThan, 1e-6))
                {
                    var converPoint = GetClosestConcavePoint(outerVertices, segment.StartPoint);
                    if (!converPoint.HasValue)
                        continue;
                    if (segment.StartPoint.Distance(converPoint.Value) > minLength)
                        continue;
                    segment = new Segment2d(segment.StartPoint, converPoint.Value);
                }

                var pockets =CurveUtils.SplitPolygonBySegment( segment, outerVertices);
                foreach (var pocket in pockets)
                {
                    //口袋走廊合并距离过近点
                    RemoveOverlapVertices(pocket);

                    //是否含有安全出口
                    if (!HasSafetyDoor(pocket, safetyDoors))
                    {
                        // A piece is a pocket only when no safety door lies on it, so a piece that
                        // leads to another exit is dropped.
                        resultPocketAisles.Add(pocket);
                    }
                }
            }

            return resultPocketAisles;
        }

        /// <summary>
        /// Returns true as soon as any door has a location on the loop that also tests as a point
        /// on the polygon. Doors without a location are ignored, and an empty door list gives
        /// false.
        /// </summary>
        public bool HasSafetyDoor(List<Point2d> segLoop, List<Door> safetyDoors)
        {
            foreach (var safetyDoor in safetyDoors)
            {
                var loction = CurveUtils.GetDoorLocationOnPolygon(safetyDoor, segLoop);
                if (!loction.HasValue)
                    continue;
                if(CurveUtils.IsPointOnPolygon(segLoop, loction.Value, false))
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Drops a vertex closer than 1e-6 to the next one. Stepping i back re-checks the new pair
        /// at the same position, so three coincident points in a row collapse to the last one.
        /// </summary>
        public void RemoveOverlapVertices(List<Point2d> vertices)
        {
            for (int i = 0; i < vertices.Count - 1; i++)
            {
                var pt1 = vertices[i];
                var pt2 = vertices[i + 1];
                if (pt1.Distance(pt2) < 1e-6)
                {
                    vertices.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// 拐角距离最近点
        /// </summary>
        public Point2d? GetClosestConcavePoint(List<Point2d> vertices,Point2d pt)
        {
            var concavePoints = CurveUtils.GetConcavePoints(vertices);
            // Returns null when the outline has no concave vertex; on equal distances the first
            // concave point found is kept.
            Point2d? result = null;
            var oldDist = double.MaxValue;
            foreach (var concavePoint in concavePoints)
            {
                var dist = concavePoint.Distance(pt);
                if (dist < oldDist)
                {
                    oldDist = dist;
                    result = concavePoint;
                }
            }
            return result;
        }

        /// <summary>
        /// 找出两端点
        /// </summary>
        public List<ICurve2d> CalculateAisleEnds(BoundarySurface2d boundary)
        {
            // Returns null for a missing or empty boundary, and for any curve other than a segment
            // or an arc, rather than a partial list.
            if (boundary == null || boundary.NbCurves() == 0)
                return null;
            var curveLengths = new List<double>();

            for (int i = 0; i < boundary.NbCurves(); i++)
            {
                var curve = boundary.Curve(i);
                if (curve is Segment2d segment)
                {
                    curveLengths.Add(segment.GetLength());
                }
                else if (curve is Arc2d arc)
                {
                    curveLengths.Add(arc.GetLength());
                }
                else
                {
                    //不支持的曲线类型
                    return null;
                }
            }

            var aisleEnd = new List<ICurve2d>();
            for (int i = 0; i < boundary.NbCurves(); i++)
            {
                var preIndex = (i - 1 + boundary.NbCurves()) % boundary.NbCurves();
                var aftIndex = (i + 1) % boundary.NbCurves();
                // An end is a curve strictly shorter than both cyclic neighbours. Example: lengths
                // [10000, 2000, 10000, 2000] give curves 1 and 3. A single-curve boundary compares
                // the curve with itself and yields none.
                if (curveLengths[i] < curveLengths[preIndex] && curveLengths[i] < curveLengths[aftIndex])
                {
                    aisleEnd.Add(boundary.Curve(i));
                }
            }

            return aisleEnd;
        }

        /// <summary>
        /// The tolerance defaults to 300 in the boundary's units; when there are no ends (null or
        /// empty), the result is false.
        /// </summary>
        public bool IsBesideAisleEnds(GraphicElement obj,double tolerance = 300)
        {
            if (_aisleEnds == null || !_aisleEnds.Any())
                return false;
            return CheckUtils.BesideBoundaryLoop2d(_aisleEnds, obj, tolerance);
        }

        public bool IsInPocketAislePath(Door startDoor)
        {
            // With exactly one safety door, every door counts as in a pocket, matching the
            // whole-outline pocket set by the constructor.
            if (_safetyDoors.Count == 1)
                return true;

            // Otherwise the door's location on the aisle graph must lie on a pocket outline; a
            // door the graph cannot locate is not in a pocket.
            var doorLocation = _aisle.GetDoorLocation(startDoor);
            if (!doorLocation.HasValue)
                return false;

            if (IsOnPocketAisles(doorLocation.Value))
                return true;

            return false;
        }
    }
}
