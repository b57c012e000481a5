/*
 * Checks the 2D geometry helpers against hand-worked figures: distance between curves,
 * direction-only vector comparison, the oriented minimal bounding box, point-in-surface with a
 * hole and a tolerance, reading boundary loops from JSON, and a shortest path round an obstacle.
 * Each test builds its own shapes. The Square helper gives the hole test its closed outer and
 * inner boundaries.
 */
using System;
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using Xunit;

namespace FENBEVO.IDBAlgorithm.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Builds a closed axis-aligned square from four segments, starting at (min,min) and going
        /// counter-clockwise. The index (i + 1) % 4 takes the fourth edge back to the first corner,
        /// so the loop closes.
        /// </summary>
        private static BoundarySurface2d Square(double min, double max)
        {
            var s = new BoundarySurface2d();
            var p = new[] { new Point2d(min, min), new Point2d(max, min), new Point2d(max, max), new Point2d(min, max) };
            for (int i = 0; i < 4; i++)
            {
                s.AppendBoundary(new Segment2d(p[i], p[(i + 1) % 4]));
            }
            return s;
        }

        [Fact]
        public void DistanceBetweenCurvesIsTheLeastGapNotTheNearestEnds()
        {
            var floor = new Segment2d(new Point2d(0, 0), new Point2d(10, 0));

            // The segment runs parallel to the floor, 4 above it. Its nearest endpoint gaps are
            // about 4.47 ((10,0) to (8,4)) and 5 ((0,0) to (3,4)), yet the expected value is the
            // perpendicular gap of 4.
            Assert.Equal(4, CurveUtils.GetDistance(floor, new Segment2d(new Point2d(3, 4), new Point2d(8, 4)), out _, out _), 6);
            // The vertical segment crosses the floor at (5,0), so the distance is 0.
            Assert.Equal(0, CurveUtils.GetDistance(floor, new Segment2d(new Point2d(5, -1), new Point2d(5, 1)), out _, out _), 6);
            // the lower half of the circle about (5,10) with radius 5 comes down to (5,5)
            var arc = new Arc2d(new Point2d(0, 10), new Point2d(10, 10), new Point2d(5, 5));
            // The arc's endpoints sit 10 above the floor, but its lowest point (5,5) is only 5
            // above it, so the distance has to come from the curve's interior.
            Assert.Equal(5, CurveUtils.GetDistance(floor, arc, out _, out _), 6);
        }

        [Fact]
        public void VectorsCompareByDirectionWhateverTheirLength()
        {
            var comparer = new Vector2dComparer();
            // (2,0) and (1,1) point in different directions, so they differ even though both are
            // non-zero.
            Assert.False(comparer.Equals(new Vector2d(2, 0), new Vector2d(1, 1)));
            // (2,0) and (-3,0) lie on the same line, so they compare equal despite opposite sense
            // and different length.
            Assert.True(comparer.Equals(new Vector2d(2, 0), new Vector2d(-3, 0)));
            // Equal vectors must hash alike, or hash-based sets and dictionaries using this
            // comparer would keep them apart.
            Assert.Equal(comparer.GetHashCode(new Vector2d(2, 0)), comparer.GetHashCode(new Vector2d(-3, 0)));
        }

        [Fact]
        public void MinimalBoxOfARotatedRectangleFollowsItsSides()
        {
            // a 40 x 10 rectangle turned by 30 degrees, and its centre
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            var corners = new List<Point2d>();
            // The fifth pair is the centre. It lies inside the hull, so the box must match the one
            // built from the four corners alone.
            foreach (var (u, v) in new[] { (-20.0, -5.0), (20.0, -5.0), (20.0, 5.0), (-20.0, 5.0), (0.0, 0.0) })
            {
                // Rotates each local (u,v) by 30 degrees, then shifts it to centre (100,50). For
                // example, corner (20,-5) goes to (100 + 20c + 5s, 50 + 20s - 5c).
                corners.Add(new Point2d(100 + u * c - v * s, 50 + u * s + v * c));
            }

            var box = corners.ComputeOMBB();

            // Length is the long side (40) and Width the short side (10), whatever the rotation.
            Assert.Equal(40, box.Length(), 6);
            Assert.Equal(10, box.Width(), 6);
            Assert.Equal(100, box.Center.X, 6);
            Assert.Equal(50, box.Center.Y, 6);
        }

        [Fact]
        public void PointInsideABoundaryWithAHole()
        {
            var room = Square(0, 10);
            // The 4..6 square lies wholly inside 0..10, so it cuts a hole out of the room.
            room.AddHole(Square(4, 6));

            Assert.True(BoundarySurface2dUtils.IsPointInsideSurface(new Point2d(2, 2), room));
            // (5,5) is within the outer square but inside the hole, so it does not count as inside
            // the surface.
            Assert.False(BoundarySurface2dUtils.IsPointInsideSurface(new Point2d(5, 5), room));
            Assert.False(BoundarySurface2dUtils.IsPointInsideSurface(new Point2d(12, 5), room));
            // within 0.5 of the outer edge counts once the tolerance widens the room
            Assert.True(BoundarySurface2dUtils.IsPointInsideSurface(new Point2d(10.3, 5), room, 0.5));
        }

        [Fact]
        public void ReadsAnArcFromIdbArcJson()
        {
            const string json = "[[{\"CurveType\":\"IDBArc\",\"StartPoint\":{\"X\":10,\"Y\":0,\"Z\":0},"
                + "\"EndPoint\":{\"X\":-10,\"Y\":0,\"Z\":0},\"OnArcPoint\":{\"X\":0,\"Y\":10,\"Z\":0}},"
                + "{\"CurveType\":\"IDBLine\",\"StartPoint\":{\"X\":-10,\"Y\":0,\"Z\":0},\"EndPoint\":{\"X\":10,\"Y\":0,\"Z\":0}}]]";

            // The JSON is an array of loops, and each loop is an array of curves tagged by
            // CurveType; [0] takes the first and only loop.
            var loop = json.ConvertJsonToBoundaryLoops2d()[0];

            // The three points (10,0), (-10,0) and (0,10) lie on the circle of radius 10 about the
            // origin. The following line closes the loop along the x axis.
            Assert.IsType<Arc2d>(loop[0]);
            // the arc bulges up through (0,10): the upper half-disc is inside, the lower is not
            Assert.True(new Point2d(3, 4).IsPointInPolygon2d(loop));
            Assert.False(new Point2d(3, -4).IsPointInPolygon2d(loop));
        }

        [Fact]
        public void ShortestPathGoesRoundAWall()
        {
            // The wall lies across the straight line from (0,0) to (10,0), so the direct route is
            // blocked.
            var wall = new Segment2d(new Point2d(5, -3), new Point2d(5, 3));
            // The two listed points are the only ways round the wall: (5,-4) is just below it and
            // (5,6) is above it.
            var graph = new Graph(new List<Point2d> { new Point2d(5, -4), new Point2d(5, 6) }, new List<Segment2d> { wall });
            // Adds the start and end as graph nodes and returns their node indexes for the search.
            graph.AddPoints(new Point2d(0, 0), new Point2d(10, 0), out int start, out int end);

            // The returned bool reports whether a path was found; the node indexes come back in
            // indexes.
            Assert.True(ShortestPath.Dijkstra(graph.GetMatirx(), start, end, out var indexes));
            var path = graph.GetPath(indexes);

            // Three points are start, detour and end. Going via (5,-4) is 2 × √41 ≈ 12.81, which
            // is shorter than 2 × √61 ≈ 15.62 via (5,6).
            Assert.Equal(3, path.Count);
            Assert.Equal(new Point2d(5, -4), path[1]);
        }
    }
}
