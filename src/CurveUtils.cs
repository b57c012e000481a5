/*
 * Static geometry helpers for planar and spatial boundaries. They turn parsed boundary data into
 * segment lists and chain unordered segments into closed vertex loops. On those loops they
 * classify vertices, test points, split a polygon along a line through a door, and estimate how
 * much two areas overlap by grid sampling. They also compute intersections, overlaps and distances
 * between segments and arcs, many through the geometry wrapper's intersection, projection and
 * extrema classes. No static state is shared; MergeCollinearSegments rotates its input list, and
 * the arc-cutting and arc-breaking methods call Reverse on clockwise arcs they are given.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
  public static class CurveUtils
  {
    /// <summary>
    /// Returns the unit direction from the segment's start point to its end point.
    /// </summary>
    public static Vector3d CurveVector(Segment3d l)
    {
      Vector3d v = new(l.StartPoint, l.EndPoint);
      v.Normalize();
      return v;
    }

    /// <summary>
    /// Parses a JSON boundary string into 3D loops and flattens every loop into one segment list,
    /// so which segment belonged to which loop is lost.
    /// </summary>
    public static List<Segment3d> GetSegment3d(this string input)
    {
      List<Segment3d> retSegments = new List<Segment3d>();

      // If any curve in any loop is not a Segment3d, the whole input yields an empty list rather
      // than the segments parsed so far.
      if (!ParseBoundLine(JsonConverter.ConvertJsonToBoundaryLoops3d(input),
        out List<List<Segment3d>> boundLinesList))
      {
        return retSegments;
      }

      foreach (List<Segment3d> boundList in boundLinesList)
      {
        retSegments.AddRange(boundList);
      }

      return retSegments;
    }

    /// <summary>
    /// Copies curves into a segment list, stopping at the first curve that is not a Segment3d (a
    /// null element counts as one); on false, boundLines holds only the segments before it.
    /// </summary>
    public static bool ParseBoundLine(this List<ICurve3d> boundary, out List<Segment3d> boundLines)
    {
      boundLines = [];
      foreach (var b in boundary)
      {
        if (b is not Segment3d)
        {
          return false;
        }
        boundLines.Add(b as Segment3d);
      }
      return true;
    }

    /// <summary>
    /// Applies the single-loop overload to each loop in order; on false, boundLinesList holds just
    /// the loops that converted fully before the failing one.
    /// </summary>
    public static bool ParseBoundLine(this List<List<ICurve3d>> boundaries, out List<List<Segment3d>> boundLinesList)
    {
      boundLinesList = new List<List<Segment3d>>();
      foreach (var boundary in boundaries)
      {
        if (!ParseBoundLine(boundary, out List<Segment3d> boundLines))
        {
          return false;
        }

        boundLinesList.Add(boundLines);
      }
      return true;
    }

    /// <summary>
    /// Chains unordered segments into closed loops with GetClockWisePoint3d and rebuilds each
    /// vertex loop as new segments joining consecutive vertices. Winding follows the order in which
    /// the chaining met the segments, since no winding check is made here; if chaining fails the
    /// result is empty.
    /// </summary>
    public static List<List<Segment3d>> SortSegment3d(this List<Segment3d> unsortedLines)
    {
      var retSegments = new List<List<Segment3d>>();

      var ptLoops = GetClockWisePoint3d(unsortedLines);
      if (!ptLoops.Any())
      {
        return retSegments;
      }

      foreach (var ptList in ptLoops)
      {
        retSegments.Add(new List<Segment3d>());
        // Vertices A, B, C, D give AB, BC, CD here and the closing DA below, so each loop gets as
        // many segments as it has vertices.
        for (int i = 0; i < ptList.Count - 1; i++)
        {
          retSegments.Last().Add(new Segment3d(ptList[i], ptList[i + 1]));
        }

        retSegments.Last().Add(new Segment3d(ptList.Last(), ptList.First()));
      }

      return retSegments;
    }

    /// <summary>
    /// 2D twin of SortSegment3d with the same chaining rules, built on GetClockWisePoint2d.
    /// </summary>
    public static List<List<Segment2d>> SortSegment2d(List<Segment2d> unsortedLines)
    {
      var retSegments = new List<List<Segment2d>>();

      var ptLoops = GetClockWisePoint2d(unsortedLines);
      if (!ptLoops.Any())
      {
        return retSegments;
      }

      foreach (var ptList in ptLoops)
      {
        retSegments.Add(new List<Segment2d>());
        for (int i = 0; i < ptList.Count - 1; i++)
        {
          retSegments.Last().Add(new Segment2d(ptList[i], ptList[i + 1]));
        }

        retSegments.Last().Add(new Segment2d(ptList.Last(), ptList.First()));
      }

      return retSegments;
    }

    // 处理3d LineSegment，获得所有环的顶点。
    public static List<List<Point3d>> GetClockWisePoint3d(this List<Segment3d> segments)
    {
      // Walks segments end to end, matching endpoints with IsAlmostEqualTo in either direction,
      // and records one vertex per segment without repeating the closing vertex. Example: AB, BC,
      // CD, DA gives the loop A, B, C, D with the open end back at A. Every failure returns the
      // empty retValue, never a partial result.
      List<List<Point3d>> retValue = new();
      // Fewer than three segments return empty before any matching.
      if (segments.Count < 3)
      {
        return retValue;
      }

      // The first loop starts at the first segment's start point; endPoint is the open end that
      // the next segment must touch.
      List<List<Point3d>> loops = new()
      {
        new List<Point3d> { segments.First().StartPoint }
      };

      // Marks segments already placed in a loop; segment 0 is placed up front.
      bool[] BoolValue = new bool[segments.Count];
      BoolValue[0] = true;

      var startPoint = segments.First().StartPoint;
      var endPoint = segments.First().EndPoint;

      int lasFailedIndex = -1;
      while (true)
      {
        bool noChange = true;

        // One pass scans unused segments in index order and can take several in a row when they
        // happen to be listed in chain order; segments listed out of order are picked up by later
        // passes. Every pass either consumes a segment or opens a new loop with one, so the outer
        // loop ends after at most as many passes as there are segments.
        for (int i = 1; i < segments.Count; i++)
        {
          if (BoolValue[i])
          {
            continue;
          }
          // Matching at the segment's end means it is walked backwards: its end point is the
          // shared vertex and its start becomes the new open end.
          if (Point3dUtils.IsAlmostEqualTo(endPoint, segments[i].EndPoint))
          {
            loops.Last().Add(segments[i].EndPoint);
            endPoint = segments[i].StartPoint;
            BoolValue[i] = true;
            noChange = false;
          }
          else if (Point3dUtils.IsAlmostEqualTo(endPoint, segments[i].StartPoint))
          {
            // Forward match: the shared start point is recorded and the open end moves to the
            // segment's end point.
            loops.Last().Add(segments[i].StartPoint);
            endPoint = segments[i].EndPoint;
            BoolValue[i] = true;
            noChange = false;
          }
        }
        if (!BoolValue.Contains(false))
        {
          break;
        }

        // No segment touched the open end during a whole pass, so the current loop is left as it
        // is and a new loop is opened from the lowest-index unused segment.
        if (noChange)
        {
          int failedIndex = Array.IndexOf(BoolValue, false);
          if (failedIndex == lasFailedIndex)
          {
            return retValue; // 防止死循环，到这一步的话已经是最大一圈周围环绕的都是重合线了。
          }
          lasFailedIndex = failedIndex;

          loops.Add(new List<Point3d> { segments[failedIndex].StartPoint });
          startPoint = segments[failedIndex].StartPoint;
          endPoint = segments[failedIndex].EndPoint;
          BoolValue[failedIndex] = true;
        }
      }

      // startPoint and endPoint are reset whenever a loop is opened, so this compares the start
      // and open end of the most recently opened loop; if they differ, all loops are discarded.
      if (!Point3dUtils.IsAlmostEqualTo(startPoint, endPoint))
      {
        return retValue;
      }

      return loops;
    }

    // 处理2d LineSegment，获得所有环的顶点。
    public static List<List<Point2d>> GetClockWisePoint2d(List<Segment2d> segments)
    {
      // 2D version of GetClockWisePoint3d with identical steps, comparing points with
      // Point2dUtils.IsAlmostEqualTo.
      List<List<Point2d>> retValue = new();
      if (segments.Count < 3)
      {
        return retValue;
      }

      List<List<Point2d>> loops = new()
      {
        new List<Point2d> { segments.First().StartPoint }
      };

      bool[] BoolValue = new bool[segments.Count];
      BoolValue[0] = true;

      var startPoint = segments.First().StartPoint;
      var endPoint = segments.First().EndPoint;

      int lasFailedIndex = -1;
      while (true)
      {
        bool noChange = true;

        for (int i = 1; i < segments.Count; i++)
        {
          if (BoolValue[i])
          {
            continue;
          }
          if (Point2dUtils.IsAlmostEqualTo(endPoint, segments[i].EndPoint))
          {
            loops.Last().Add(segments[i].EndPoint);
            endPoint = segments[i].StartPoint;
            BoolValue[i] = true;
            noChange = false;
          }
          else if (Point2dUtils.IsAlmostEqualTo(endPoint, segments[i].StartPoint))
          {
            loops.Last().Add(segments[i].StartPoint);
            endPoint = segments[i].EndPoint;
            BoolValue[i] = true;
            noChange = false;
          }
        }
        if (!BoolValue.Contains(false))
        {
          break;
        }

        if (noChange)
        {
          int failedIndex = Array.IndexOf(BoolValue, false);
          if (failedIndex == lasFailedIndex)
          {
            return retValue; // 防止死循环，到这一步的话已经是最大一圈周围环绕的都是重合线了。
          }
          lasFailedIndex = failedIndex;

          loops.Add(new List<Point2d> { segments[failedIndex].StartPoint });
          startPoint = segments[failedIndex].StartPoint;
          endPoint = segments[failedIndex].EndPoint;
          BoolValue[failedIndex] = true;
        }
      }

      if (!Point2dUtils.IsAlmostEqualTo(startPoint, endPoint))
      {
        return retValue;
      }

      return loops;
    }

    /// <summary>
    /// Decides winding from a vertex with the smallest X: such an extreme vertex is convex, so the
    /// turn between its incoming and outgoing edges has the sign of the polygon's winding. A zero
    /// cross product (collinear neighbours) counts as counterclockwise, and an empty list throws
    /// InvalidOperationException from First.
    /// </summary>
    public static bool IsCounterClockwisePolygon(List<Point2d> vertices)
    {
      // Takes the first vertex whose X equals the minimum X of the list.
      var rightMost =
        vertices.
        Where(v => v.X == vertices.Min(x => x.X)).
        First();

      // Looks the vertex up again with a tolerance match, so an earlier vertex almost equal to it
      // yields that earlier index.
      int rightMostIndex = vertices.FindIndex(v =>
      {
        return Point2dUtils.IsAlmostEqualTo(v, rightMost);
      });

      // Neighbours wrap around, so index 0 takes the last vertex as predecessor; a list that
      // repeats its first vertex at the end gives a zero incoming edge when that vertex is the one
      // chosen.
      Point2d preVertex = rightMostIndex == 0 ?
        vertices[vertices.Count - 1] : vertices[rightMostIndex - 1];

      Point2d nextVertex = rightMostIndex == vertices.Count - 1 ?
        vertices[0] : vertices[rightMostIndex + 1];

      // Example with Crossed as x1*y2 − y1*x2: square (0,0), (1,0), (1,1), (0,1) picks (0,0) with
      // previous (0,1) and next (1,0); incoming (0,−1), outgoing (1,0), cross 1 ≥ 0, so true, and
      // this order runs counterclockwise with Y up.
      return (new Vector2d(preVertex, rightMost).Crossed(
        new Vector2d(rightMost, nextVertex))) >= 0.0;
    }

    /// <summary>
    /// Returns vertices where the boundary turns against the polygon's winding. Fewer than three
    /// vertices return empty, and collinear vertices (zero cross) appear neither here nor in
    /// GetConvexPoints.
    /// </summary>
    public static List<Point2d> GetConcavePoints(List<Point2d> vertices)
    {
      var ret = new List<Point2d>();
      if (vertices.Count < 3)
      {
        return ret;
      }
      // order flips the sign for clockwise input, so a negative product marks a reflex turn for
      // both windings.
      int order = IsCounterClockwisePolygon(vertices) ? 1 : -1;
      for (int i = 0; i < vertices.Count; i++)
      {
        Point2d preVertex = i == 0 ?
          vertices[vertices.Count - 1] : vertices[i - 1];

        Point2d currVertex = vertices[i];

        Point2d nextVertex = i == vertices.Count - 1 ?
          vertices[0] : vertices[i + 1];

        var v1 = new Vector2d(preVertex, currVertex);
        var v2 = new Vector2d(currVertex, nextVertex);
        // Example, counterclockwise L (0,0), (2,0), (2,1), (1,1), (1,2), (0,2): at (1,1) the
        // incoming edge is (−1,0) and the outgoing (0,1), cross −1, so (1,1) is the only concave
        // vertex.
        if (order * v1.Crossed(v2) < 0.0)
        {
          ret.Add(currVertex);
        }
      }
      return ret;
    }

    /// <summary>
    /// Same walk as GetConcavePoints with the opposite sign test, keeping vertices that turn with
    /// the winding.
    /// </summary>
    public static List<Point2d> GetConvexPoints(List<Point2d> vertices)
    {
      var ret = new List<Point2d>();
      if (vertices.Count < 3)
      {
        return ret;
      }
      int order = IsCounterClockwisePolygon(vertices) ? 1 : -1;
      for (int i = 0; i < vertices.Count; i++)
      {
        Point2d preVertex = i == 0 ?
          vertices[vertices.Count - 1] : vertices[i - 1];

        Point2d currVertex = vertices[i];

        Point2d nextVertex = i == vertices.Count - 1 ?
          vertices[0] : vertices[i + 1];

        var v1 = new Vector2d(preVertex, currVertex);
        var v2 = new Vector2d(currVertex, nextVertex);
        if (order * v1.Crossed(v2) > 0.0)
        {
          ret.Add(currVertex);
        }
      }
      return ret;
    }

    /// <summary>
    /// Tests each edge, including the closing edge from the last vertex to the first, with
    /// IsPointOnSegment. With isIncludeVertex false, any edge having an endpoint at pt is skipped,
    /// so a point on a vertex gives false unless some other edge passes through it. An empty list
    /// gives false.
    /// </summary>
    public static bool IsPointOnPolygon(this List<Point2d> vertices, Point2d pt, bool isIncludeVertex = false)
    {
      int n = vertices.Count;
      for (int i = 0; i < n; i++)
      {
        Point2d point = vertices[i];
        if (!isIncludeVertex && Point2dUtils.IsAlmostEqualTo(pt, point))
        {
          continue;
        }

        Point2d nextPoint = i == n - 1 ? vertices[0] : vertices[i + 1];
        if (!isIncludeVertex && Point2dUtils.IsAlmostEqualTo(pt, nextPoint))
        {
          continue;
        }

        if (Point2dUtils.IsPointOnSegment(pt, point, nextPoint))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Drops the point and every vertex to 2D with To2d, then runs the 2D test with isIncludeVertex
    /// left false, so vertex hits are not counted.
    /// </summary>
    public static bool IsPointOnPolygon(this Point3d pnt, List<Point3d> polygonPnts)
    {
      var pt2d = pnt.To2d();
      return IsPointOnPolygon(polygonPnts.Select(x => x.To2d()).ToList(), pt2d);
    }

    /// <summary>
    /// Returns the index of the vertex pt matches, i when pt lies inside edge i→i+1, or −1 for a
    /// null or off-polygon point. Example: for A, B, C, D, A, a point on B gives 1 (matched as the
    /// end of edge 0) and a point inside CD gives 2. Each iteration tests the start first, so a
    /// point equal to vertex i gets i.
    /// </summary>
    public static int GetIndexOfPointOnPolygon(List<Point2d> vertices, Point2d? ptV)
    {
      if (ptV is null)
      {
        return -1;
      }

      Point2d pt = (Point2d)ptV;
      int n = vertices.Count - 1; // The last vertex is the same as the first

      for (int i = 0; i < n; i++)
      {
        Point2d start = vertices[i];
        if (Point2dUtils.IsAlmostEqualTo(start, pt))
        {
          return i;
        }

        Point2d end = vertices[i + 1];
        if (Point2dUtils.IsAlmostEqualTo(end, pt))
        {
          return i + 1;
        }

        if (Point2dUtils.IsPointOnSegment(pt, start, end))
        {
          return i;
        }
      }

      // Edge from the last vertex back to the first: zero length for a closed list, the real
      // closing edge for an open one, whose hits return n.
      if (Point2dUtils.IsPointOnSegment(pt, vertices[n], vertices[0]))
      {
        return n;
      }

      // The point is not on the polygon
      return -1;
    }

    /// <summary>
    /// Casts a line through the door location along its facing direction and returns the boundary
    /// crossing nearest the door. Null comes back for fewer than three vertices, an unconverted
    /// location, no usable crossing, or a nearest crossing farther than half the door width plus
    /// 300; for a door 900 wide that limit is 750.
    /// </summary>
    public static Point2d? GetDoorLocationOnPolygon(Door door, List<Point2d> vertices)
    {
      if (vertices.Count < 3)
      {
        return null;
      }

      // If FacingOrientation does not convert, doorOrient.Value below throws
      // InvalidOperationException instead of returning null.
      Vector2d? doorOrient = JsonConverter.ToVector2d(door.FacingOrientation);
      Point3d? doorLoc = JsonConverter.ToPoint3d(door.StrLocation);
      if (doorLoc == null)
      {
        return null;
      }
      // The line extends one bounding-box diagonal each way, so from a location inside or on the
      // box it reaches past every edge.
      var bdBox = new BoundingBox2d(vertices);
      double length = bdBox.Min.Distance(bdBox.Max);
      Point2d ptLoc = doorLoc.Value.To2d();
      Segment2d line = new Segment2d(ptLoc.Translated(doorOrient.Value * -length),
        ptLoc.Translated(doorOrient.Value * length));
      // Crossings are keyed by their distance from the door, so two edges hit at the same
      // distance, as when the line passes through a shared vertex, keep a single entry.
      Dictionary<double, Point2d> ptkeyVal = new();
      for (int i = 0; i < vertices.Count; i++)
      {
        Point2d cur = vertices[i];
        Point2d nex = i == vertices.Count - 1 ? vertices[0] : vertices[i + 1];

        var segline2d = new Segment2d(cur, nex);
        Geom2dIntCurve intCurve = new Geom2dIntCurve();
        intCurve.Perform(line, segline2d);

        // Only edges giving exactly one intersection point are recorded.
        if (intCurve.NbPoints() == 1)
        {
          ptkeyVal[intCurve.Point(0).Distance(ptLoc)] = intCurve.Point(0);
        }
      }

      if (!ptkeyVal.Any())
      {
        return null;
      }

      double minDis = ptkeyVal.Keys.Min();

      if (minDis > (door.Width / 2.0 + 300.0))
      {
        return null;
      }

      var pt = ptkeyVal[minDis];

      return new Point2d(pt.X, pt.Y);
    }

    /// <summary>
    /// Finds a chord through the door location: the nearest boundary crossing on its facing line
    /// and the next crossing beyond it in the same direction. Example: square x and y 0..10, door
    /// at (5,−1) facing (0,1): crossings (5,0) at 1 and (5,10) at 11 lie the same way, so the chord
    /// is (5,0)–(5,10); a door at (5,1) has (5,0) below and (5,10) above, so null. There is no
    /// distance limit, and the line spans twice the diagonal each way.
    /// </summary>
    public static Segment2d GetSplitSegmentOfPolygonByDoor(Door door, List<Point2d> vertices)
    {
      if (vertices.Count < 3)
      {
        return null;
      }

      Vector2d? doorOrient = JsonConverter.ToVector2d(door.FacingOrientation);
      Point3d? doorLoc = JsonConverter.ToPoint3d(door.StrLocation);
      // Neither conversion result is checked here, so a location or orientation that fails to
      // convert throws at Value.
      Point2d ptLoc = doorLoc.Value.To2d();
      var bdBox = new BoundingBox2d(vertices);
      double length = bdBox.Min.Distance(bdBox.Max);
      Segment2d line = new Segment2d(ptLoc.Translated(doorOrient.Value * 2 * -length),
        ptLoc.Translated(doorOrient.Value * 2 * length));

      Dictionary<double, Point2d> ptkeyVal = new();
      for (int i = 0; i < vertices.Count; i++)
      {
        Point2d cur = vertices[i];
        Point2d nex = i == vertices.Count - 1 ? vertices[0] : vertices[i + 1];

        var segline2d = new Segment2d(cur, nex);
        Geom2dIntCurve intCurve = new Geom2dIntCurve();
        intCurve.Perform(line, segline2d);

        if (intCurve.NbPoints() == 1)
        {
          ptkeyVal[intCurve.Point(0).Distance(ptLoc)] = intCurve.Point(0);
        }
      }

      if (!ptkeyVal.Any())
      {
        return null;
      }

      double minDis = ptkeyVal.Keys.Min();
      var pt = ptkeyVal[minDis];
      // Direction from the door to the nearest crossing; later crossings count only on that same
      // side of the door (positive dot product).
      var vecStart = new Vector2d(ptLoc, pt);
      ptkeyVal.Remove(minDis);

      Point2d? pt2 = null;
      // Crossings are taken nearest first, so pt2 is the closest crossing beyond pt in that
      // direction.
      while (ptkeyVal.Any())
      {
        var minKey = ptkeyVal.Keys.Min();
        var curPt = ptkeyVal[minKey];
        var vecCur = new Vector2d(ptLoc, curPt);
        if (vecStart.Dot(vecCur) > 0)
        {
          pt2 = curPt;
          break;
        }
        ptkeyVal.Remove(minKey);
      }

      if (pt2 == null)
      {
        return null;
      }
      return new Segment2d(pt, (Point2d)pt2);
    }

    /// <summary>
    /// Cuts a polygon along splitSeg, whose ends must lie on the boundary, into two point loops
    /// using GetIndexOfPointOnPolygon for each end. Both loops keep the input's order: the first
    /// runs from the split start forward along the boundary to the split end, the second from the
    /// split end forward around to the start. An end off the polygon, or both ends at the same
    /// index, gives an empty list.
    /// </summary>
    public static List<List<Point2d>> SplitPolygonBySegment(Segment2d splitSeg, List<Point2d> vertices)
    {
      var retValue = new List<List<Point2d>>();
      int v1 = GetIndexOfPointOnPolygon(vertices, splitSeg.StartPoint);
      int v2 = GetIndexOfPointOnPolygon(vertices, splitSeg.EndPoint);

      if (v1 == -1)
      {
        return retValue;
      }

      if (v2 == -1)
      {
        return retValue;
      }

      if (v1 == v2)
      {
        return retValue;
      }

      var loop1 = new List<Point2d>();
      var loop2 = new List<Point2d>();
      loop1.Add(splitSeg.StartPoint);
      loop2.Add(splitSeg.StartPoint);
      // Example: square A(0,0), B(4,0), C(4,4), D(0,4) split by (2,0)–(2,4): v1 = 0 and v2 = 2, so
      // loop1 is (2,0), B, C, (2,4) and loop2 is (2,0), (2,4), D, A. If a split end sits exactly
      // on a vertex, that vertex is also taken from the list and appears twice in one loop.
      if (v1 < v2)
      {
        for (int i = v1 + 1; i <= v2; i++)
        {
          loop1.Add(vertices[i]);
        }
        loop1.Add(splitSeg.EndPoint);
        loop2.Add(splitSeg.EndPoint);
        if (v2 < vertices.Count - 1)
        {
          for (int i = v2 + 1; i < vertices.Count; i++)
          {
            loop2.Add(vertices[i]);
          }
        }
        for (int i = 0; i <= v1; i++)
        {
          loop2.Add(vertices[i]);
        }
      }
      else
      {
        // Here v1 > v2: loop1 wraps past the last vertex round to index v2, and loop2 takes the
        // vertices from v2 + 1 through v1 directly.
        if (v1 < vertices.Count - 1)
        {
          for (int i = v1 + 1; i < vertices.Count; i++)
          {
            loop1.Add(vertices[i]);
          }
        }
        for (int i = 0; i <= v2; i++)
        {
          loop1.Add(vertices[i]);
        }
        loop1.Add(splitSeg.EndPoint);
        loop2.Add(splitSeg.EndPoint);
        for (int i = v2 + 1; i <= v1; i++)
        {
          loop2.Add(vertices[i]);
        }
      }
      return new List<List<Point2d>>() { loop1, loop2 };
    }

    /// <summary>
    /// Projects the point and the boundary to 2D and delegates to IsPointInPolygon2d.
    /// </summary>
    public static bool IsPointInPolygon(this Point3d pnt, List<Point3d> bndPnts)
    {
      List<Point2d> bPts = bndPnts.Select(x => x.To2d()).ToList();
      return IsPointInPolygon2d(pnt.To2d(), bPts);
    }

    /// <summary>
    /// Builds a boundary surface from the points; a surface BoundarySurface2dUtils.IsValid rejects
    /// gives false.
    /// </summary>
    public static bool IsPointInPolygon2d(this Point2d pnt, List<Point2d> bndPnts)
    {
      BoundarySurface2d boundarySurface2D = BoundarySurface2dUtils.SetBoundarySurface2d(bndPnts);
      if (!BoundarySurface2dUtils.IsValid(boundarySurface2D))
      {
        return false;
      }
      return BoundarySurface2dUtils.IsPointInsideSurface(pnt, boundarySurface2D);
    }

    /// <summary>
    /// Fewer than two curves give false; the curves are appended in order and the inside test runs
    /// without a validity check.
    /// </summary>
    public static bool IsPointInPolygon2d(this Point2d pnt, IEnumerable<ICurve2d> bndCurves)
    {
      int count = bndCurves.Count();
      if (count < 2)
      {
        return false;
      }
      var boundarySurface2D = new BoundarySurface2d();
      for (int i = 0; i < count; i++)
      {
        boundarySurface2D.AppendBoundary(bndCurves.ElementAt(i));
      }
      return BoundarySurface2dUtils.IsPointInsideSurface(pnt, boundarySurface2D);
    }

    // 叉乘计算面积
    public static double AreaOfTriangle(Point3d pt1, Point3d pt2, Point3d pt3)
    {
      // Shoelace formula on X and Y only, so Z is ignored and the result is the area of the
      // triangle's XY projection. Example: (0,0), (1,0), (0,1) gives 0.5 × |1| = 0.5.
      return Math.Abs(0.5 * ((pt1.X * pt2.Y) + (pt2.X * pt3.Y) + (pt3.X * pt1.Y) - (pt1.X * pt3.Y) - (pt2.X * pt1.Y) - (pt3.X * pt2.Y)));
    }

    // 叉乘计算面积
    public static double AreaOfTriangle(Segment3d line, Point3d pt)
    {
      return AreaOfTriangle(line.StartPoint, line.EndPoint, pt);
    }

    // 多段线转多边形，并且计算多边形面积
    public static double AreaOfSortedPolygon3d(List<Segment3d> loop)
    {
      // Fans triangles from the first start point over the segments between the first and the
      // last, which both touch that point; n chained segments give n − 2 triangles. Each area is
      // absolute, so the sum equals the loop's XY area when every triangle has the same winding,
      // as for a convex loop, and the segments must be in chain order.
      var refPt = loop.First().StartPoint;
      double area = 0;
      for (int i = 1; i < loop.Count - 1; i++)
      {
        area += AreaOfTriangle(loop[i], refPt);
      }

      return area;
    }

    /// <summary>
    /// Estimates overlap area divided by right area for the largest loop of each side. Separated
    /// loops return 0, a right loop inside the left returns 1, a left loop inside the right returns
    /// the fan-area ratio, and otherwise an nSegment × nSegment grid over the right loop's box is
    /// tested against both polygons.
    /// </summary>
    public static double EstimateOverlapAreaPerRightArea(List<List<Segment3d>> LeftArea, List<List<Segment3d>> RightArea, int nSegment)
    {
      var outsideLeftLoop = GetOutsideLoop(LeftArea);
      if (!outsideLeftLoop.Any())
      {
        return 0;
      }

      var outsideRightLoop = GetOutsideLoop(RightArea);
      if (!outsideRightLoop.Any())
      {
        return 0;
      }

      var vertices1 = GetSegmentLoopVertices(outsideLeftLoop);
      var vertices2 = GetSegmentLoopVertices(outsideRightLoop);
      // Sample points take the left loop's Z; the containment test drops to 2D, so this value only
      // fills the Point3d.
      var zValue = outsideLeftLoop.First().StartPoint.Z;

      // 获取每一圈的外接矩形
      var boundBoxLoop1 = GetBoundingBox2d(outsideLeftLoop);
      var boundBoxLoop2 = GetBoundingBox2d(outsideRightLoop);

      // 如果两个矩形框二维平面不相交，那么两个空间肯定不会相交。
      if (boundBoxLoop1.Min.X >= boundBoxLoop2.Max.X)
      {
        // Returns 0 only when the left box lies beyond the right box in X and in Y at once; boxes
        // apart along one axis alone go on to IsOverLap.
        if (boundBoxLoop1.Min.Y >= boundBoxLoop2.Max.Y)
        {
          return 0;
        }
      }

      // Mirror check: the left box lies wholly before the right box in both axes.
      if (boundBoxLoop1.Max.X <= boundBoxLoop2.Min.X)
      {
        if (boundBoxLoop1.Max.Y <= boundBoxLoop2.Min.Y)
        {
          return 0;
        }
      }

      // 如果矩形框相交，那么两个圈也可能会相交
      if (!IsOverLap(outsideLeftLoop, outsideRightLoop))
      {
        return 0;
      }

      // 如果一个圈在另外一个内部，那么面积比就是多边形面积的倍数
      if (IsInsideCurveLoop(outsideLeftLoop, outsideRightLoop))
      {
        // The right loop lies inside the left, so all of it is overlap.
        return 1.0;
      }
      else if (IsInsideCurveLoop(outsideRightLoop, outsideLeftLoop))
      {
        // The left loop lies inside the right, so the overlap is the whole left area.
        return AreaOfSortedPolygon3d(outsideLeftLoop) / AreaOfSortedPolygon3d(outsideRightLoop);
      }

      // 网格采样法计算重合区域面积
      var boundBoxForSampling = GetBoundingBox2d(outsideRightLoop);
      // Cell size of the sampling grid; each sample is a cell's lower-left corner, so the box's
      // right and top edges are never sampled. Example: a box 0..100 with nSegment 10 samples 0,
      // 10, ..., 90 on each axis.
      double dx = (boundBoxForSampling.Max.X - boundBoxForSampling.Min.X) / (double)nSegment;
      double dy = (boundBoxForSampling.Max.Y - boundBoxForSampling.Min.Y) / (double)nSegment;

      var nSampleResLeft = 0;
      var nSampleResRight = 0;
      var nSampleOverlap = 0;

      for (int i = 0; i < nSegment; i++)
      {
        for (int j = 0; j < nSegment; j++)
        {
          var tx = boundBoxForSampling.Min.X + (i * dx);
          var ty = boundBoxForSampling.Min.Y + (j * dy);

          var pt = new Point3d(tx, ty, zValue);

          bool isLeft = IsPointInPolygon(pt, vertices1);
          bool isRight = IsPointInPolygon(pt, vertices2);

          if (isLeft)
          {
            nSampleResLeft++;
          }

          if (isRight)
          {
            nSampleResRight++;
          }

          if (isLeft && isRight)
          {
            nSampleOverlap++;
          }
        }
      }

      // If no sample lands in the right loop, or nSegment is 0 so none are taken, this is 0.0 /
      // 0.0 and the result is NaN.
      var Res = Convert.ToDouble(nSampleOverlap) / Convert.ToDouble(nSampleResRight);

      // 返回overlaparea / rightArea
      return Res;
    }

    // 得到一系列LineSegment3d的外接矩形
    public static BoundingBox2d GetBoundingBox2d(List<Segment3d> segments)
    {
      // Only start points are added; in a closed chain each end point is the next segment's start,
      // so every vertex is covered.
      var boundingBox2d = new BoundingBox2d();
      foreach (var seg in segments)
      {
        boundingBox2d.Add(new Point2d(seg.StartPoint.X, seg.StartPoint.Y));
      }

      return boundingBox2d;
    }

    /// <summary>
    /// Picks the input loop whose chained sub-loop has the largest fan area and returns that input
    /// list as given, not the re-chained copy. Loops that fail to chain or give zero area are never
    /// chosen, so if none qualifies the result is empty; on equal areas the earlier loop is kept.
    /// </summary>
    public static List<Segment3d> GetOutsideLoop(this List<List<Segment3d>> Loops)
    {
      var retValue = new List<Segment3d>();

      if (Loops == null || !Loops.Any())
      {
        return retValue;
      }

      double maxArea = 0;
      int? idx = null;
      for (int i = 0; i < Loops.Count; i++)
      {
        var loop = SortSegment3d(Loops[i]);
        if (loop.Any())
        {
          foreach (var segLoop in loop)
          {
            double currArea = AreaOfSortedPolygon3d(segLoop);
            if (currArea > maxArea)
            {
              maxArea = currArea;
              idx = i;
            }
          }
        }
      }

      if (idx == null)
      {
        return retValue;
      }

      return Loops[(int)idx];
    }

    /// <summary>
    /// Start points in list order; they describe the polygon only when the segments are chained.
    /// </summary>
    public static List<Point3d> GetSegmentLoopVertices(List<Segment3d> loop)
    {
      return loop.Select(x => x.StartPoint).ToList();
    }

    /// <summary>
    /// True only when every start and end point of InsideLoop tests inside the polygon of
    /// OutsideLoop's start points; the edges between those points are not tested.
    /// </summary>
    public static bool IsInsideCurveLoop(List<Segment3d> OutsideLoop, List<Segment3d> InsideLoop)
    {
      List<Point3d> outsidePts = GetSegmentLoopVertices(OutsideLoop);
      foreach (var segLoop in InsideLoop)
      {
        if (!IsPointInPolygon(segLoop.StartPoint, outsidePts))
        {
          return false;
        }
        if (!IsPointInPolygon(segLoop.EndPoint, outsidePts))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// True when any endpoint of either loop lies inside the other's polygon. Only endpoints are
    /// tested, so two rectangles crossing like a plus sign, with no corner inside the other, give
    /// false.
    /// </summary>
    public static bool IsOverLap(List<Segment3d> Loop1, List<Segment3d> Loop2)
    {
      List<Point3d> outsidePts = GetSegmentLoopVertices(Loop1);
      if (Loop2.Any(c => IsPointInPolygon(c.StartPoint, outsidePts) || IsPointInPolygon(c.EndPoint, outsidePts)))
      {
        return true;
      }

      List<Point3d> insidePts = GetSegmentLoopVertices(Loop2);
      if (Loop1.Any(c => IsPointInPolygon(c.StartPoint, insidePts) || IsPointInPolygon(c.EndPoint, insidePts)))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Finds where a 3D segment meets the horizontal plane at height z. A z outside the segment's Z
    /// range gives false, and a horizontal segment at that height returns its start point.
    /// </summary>
    public static bool HorizontalCutSegment(Segment3d targetLine, double z, out Point3d pt)
    {
      pt = default;
      var pt1 = targetLine.StartPoint;
      var pt2 = targetLine.EndPoint;
      double maxZ = Math.Max(pt1.Z, pt2.Z);
      double minZ = Math.Min(pt1.Z, pt2.Z);

      if (maxZ < z || minZ > z)
      {
        return false;
      }

      if (maxZ == minZ)
      {
        pt = pt1;
        return true;
      }

      double height = maxZ - minZ;
      // The ratio is measured from pt1 whichever end is lower. Example: pt1 at Z 10, pt2 at Z 0,
      // cut at 4: ratio |10 − 4| / 10 = 0.6, so the point lies 60% of the way to pt2, at Z 4.
      double ratio = Math.Abs(pt1.Z - z) / height;
      pt = pt1.Interpolate(pt2, ratio);
      return true;
    }

    /// <summary>
    /// Returns the points with the largest and smallest signed distance to each of the box's two
    /// diagonals, selected by passing true and false to SignDistance2Diagonal, so up to four
    /// points. Fewer than three points throw ArgumentException.
    /// </summary>
    public static List<Point2d> GetFastPoints2Diagonal(List<Point2d> points)
    {
      if (points.Count < 3)
      {
        throw new ArgumentException("points count invalid");
      }

      BoundingBox2d box = new BoundingBox2d(points);
      int minSignDisLeftIndex = 0,
      maxSignDisRightIndex = 0;
      // Point 0 seeds both the maximum and the minimum, so the else-if below loses nothing: a
      // value above the maximum cannot also be below the minimum.
      var dis = BoundingBox2dUtils.SignDistance2Diagonal(box, points[0], true);
      double maxDistRight = dis, minDistLeft = dis;

      int minSignDisRightIndex = 0,
      maxSignDisLeftIndex = 0;
      var dis2 = BoundingBox2dUtils.SignDistance2Diagonal(box, points[0], false);
      double maxDistLeft = dis2, minDistRight = dis2;
      for (int i = 1; i < points.Count; i++)
      {
        Point2d p = points[i];
        double signDis = BoundingBox2dUtils.SignDistance2Diagonal(box, p, true);
        if (signDis > maxDistRight)
        {
          maxDistRight = signDis;
          maxSignDisRightIndex = i;
        }
        else if (signDis < minDistLeft)
        {
          minDistLeft = signDis;
          minSignDisLeftIndex = i;
        }
        double signDis2 = BoundingBox2dUtils.SignDistance2Diagonal(box, p, false);
        if (signDis2 > maxDistLeft)
        {
          maxDistLeft = signDis2;
          maxSignDisLeftIndex = i;
        }
        else if (signDis2 < minDistRight)
        {
          minDistRight = signDis2;
          minSignDisRightIndex = i;
        }
      }
      // Indices are sorted and deduplicated, so points come back in input order and a point
      // extreme for several sides appears once.
      var tmp = new List<int>()
      {
       minSignDisLeftIndex,
       maxSignDisRightIndex,
       minSignDisRightIndex,
       maxSignDisLeftIndex
      };
      tmp.Sort();
      return tmp.Distinct().Select(c => points[c]).ToList();
    }

    /// <summary>
    /// Returns null when both endpoints are strictly on the same side of the plane (same sign along
    /// its normal). Otherwise the crossing lies at d1 / (d1 + d2) along the segment: d1 = 2 and d2
    /// = 6 give 0.25. An endpoint on the plane makes the product zero and is accepted; both
    /// endpoints on it make the ratio 0 / 0.
    /// </summary>
    public static Point3d? IntersectWithPlane(this Segment3d seg, Plane p)
    {
      var pt1 = seg.StartPoint;
      var pt2 = seg.EndPoint;

      var n = p.GetNormal();
      var p0 = p.GetLocation();
      var v1 = new Vector3d(p0, pt1);
      var v2 = new Vector3d(p0, pt2);
      if (v1.Dot(n) * v2.Dot(n) > 0)
      {
        return null;
      }

      var d1 = p.Distance(pt1);
      var d2 = p.Distance(pt2);
      return pt1.Interpolate(pt2, d1 / (d1 + d2));
    }

    /// <summary>
    /// Merges runs of consecutive collinear segments in a closed loop into single segments, keeping
    /// arcs and other curves as they are. It first rotates sortedLoop in place so it starts just
    /// after a corner or at a non-segment curve, so no run is split at the list's start. A loop
    /// made only of mutually collinear segments returns empty.
    /// </summary>
    public static List<ICurve2d> MergeCollinearSegments(this List<ICurve2d> sortedLoop)
    {
      var ret = new List<ICurve2d>();

      if (!sortedLoop.Any())
      {
        return ret;
      }

      // startIndex becomes the first non-segment, the segment before a non-segment, or the segment
      // just after the first corner found (cross product above 1e-06).
      int startIndex = -1;
      for (int i = 0; i < sortedLoop.Count; i++)
      {
        var seg = sortedLoop[i];
        if (seg is not Segment2d)
        {
          startIndex = i;
          break;
        }

        int j = i == sortedLoop.Count - 1 ? 0 : i + 1;
        var nxtSeg = sortedLoop[j];

        if (nxtSeg is not Segment2d)
        {
          startIndex = i;
          break;
        }
        if (Math.Abs(LineUtils.CrossProductOfSegment2d(seg as Segment2d,
          nxtSeg as Segment2d)) > 1e-06)
        {
          startIndex = j;
          break;
        }
      }

      // 一条曲线组成了环
      if (startIndex == -1)
      {
        return ret;
      }

      // Rotates the caller's list: items before startIndex move to its end.
      sortedLoop.AddRange(sortedLoop.GetRange(0, startIndex));
      sortedLoop.RemoveRange(0, startIndex);
      // Example: A(0,0), B(1,0), C(2,0), D(2,2), E(0,2) as AB, BC, CD, DE, EA: the corner BC→CD
      // gives startIndex 2, the list becomes CD, DE, EA, AB, BC, and the result is CD, DE, EA and
      // A→C.
      for (int i = 0; i < sortedLoop.Count; i++)
      {
        var curSeg = sortedLoop[i];
        if (curSeg is not Segment2d)
        {
          ret.Add(curSeg);
          continue;
        }

        int j = i == sortedLoop.Count - 1 ? 0 : i + 1;
        var nxtSeg = sortedLoop[j];
        if (nxtSeg is not Segment2d)
        {
          ret.Add(curSeg);
          continue;
        }
        var startSeg = curSeg as Segment2d;

        // Advances i past each following segment whose cross product with the run's first segment
        // is under 1e-06, wrapping at the end; the outer loop then resumes after the last merged
        // segment.
        while ((nxtSeg is Segment2d) && Math.Abs(LineUtils.CrossProductOfSegment2d(
          startSeg, nxtSeg as Segment2d)) < 1e-06)
        {
          i = i == sortedLoop.Count - 1 ? 0 : i + 1;
          j = j == sortedLoop.Count - 1 ? 0 : j + 1;

          nxtSeg = sortedLoop[j];
        }

        var endSeg = sortedLoop[i] as Segment2d;

        // The merged segment spans from the run's first start point to its last end point.
        ret.Add(new Segment2d(startSeg.StartPoint, endSeg.EndPoint));
      }

      return ret;
    }

    /// <summary>
    /// Splits a segment at every cut-segment endpoint lying on it within 1e-06. Points are sorted
    /// by decreasing distance from the start, so the pieces run from the segment's end back to its
    /// start. Example: (0,0)–(10,0) cut by (3,0)–(6,0) gives (10,0)→(6,0), (6,0)→(3,0),
    /// (3,0)→(0,0).
    /// </summary>
    public static List<ICurve2d> CutByOverlapCurves(this Segment2d curve, List<Segment2d> cutCurves)
    {
      var ret = new List<ICurve2d>();
      double tolerance = 1e-06;
      Point2d start = curve.StartPoint;

      List<Point2d> pts = new List<Point2d>()
      {
        curve.StartPoint,
        curve.EndPoint
      };

      var extrma = new Extrema2dPoint2Curve(curve);
      foreach (var cutLine in cutCurves)
      {
        extrma.Perform(cutLine.StartPoint);
        if (extrma.OnCurve(tolerance))
        {
          pts.Add(cutLine.StartPoint);
        }

        extrma.Perform(cutLine.EndPoint);
        if (extrma.OnCurve(tolerance))
        {
          pts.Add(cutLine.EndPoint);
        }
      }

      // The comparer returns 1 when x is no farther from the start than y, which places nearer
      // points later.
      pts.Sort((x, y) =>
      {
        if (x.Distance(start) <= y.Distance(start))
        {
          return 1;
        }
        else
        {
          return -1;
        }
      });

      // Neighbouring points closer than the tolerance, such as a cut endpoint on the segment's own
      // end, yield no piece.
      for (int i = 0; i < pts.Count - 1; i++)
      {
        if (pts[i].Distance(pts[i + 1]) > tolerance)
        {
          ret.Add(new Segment2d(pts[i], pts[i + 1]));
        }
      }

      return ret;
    }

    /// <summary>
    /// Arc version: the arc and the cut arcs get Reverse called on them when clockwise, changing
    /// the caller's objects, and the arc is split at cut-arc endpoints lying on it. Points are
    /// ordered by decreasing length of the arc from the start point, and each piece is an Arc2d
    /// with the false flag between neighbouring points.
    /// </summary>
    public static List<ICurve2d> CutByOverlapCurves(this Arc2d curve, List<Arc2d> cutCurves)
    {
      var ret = new List<ICurve2d>();
      double tolerance = 1e-06;
      if (curve.IsClockwise())
      {
        curve.Reverse();
      }

      Point2d center = curve.GetCenterPoint();
      // center and start are read after any reversal, so ordering is measured from the start of
      // the reversed arc.
      Point2d start = curve.GetStartPoint();

      foreach (var cutLine in cutCurves)
      {
        if (cutLine.IsClockwise())
        {
          cutLine.Reverse();
        }
      }

      List<Point2d> pts = new List<Point2d>()
      {
        curve.GetStartPoint(),
        curve.GetEndPoint()
      };

      var extrma = new Extrema2dPoint2Curve(curve);
      foreach (var cutLine in cutCurves)
      {
        extrma.Perform(cutLine.GetStartPoint());
        if (extrma.OnCurve(tolerance))
        {
          pts.Add(cutLine.GetStartPoint());
        }

        extrma.Perform(cutLine.GetEndPoint());
        if (extrma.OnCurve(tolerance))
        {
          pts.Add(cutLine.GetEndPoint());
        }
      }

      pts.Sort((x, y) =>
      {
        var xArc = new Arc2d(center, start, x, false);
        var yArc = new Arc2d(center, start, y, false);
        if (xArc.GetLength() <= yArc.GetLength())
        {
          return 1;
        }
        else
        {
          return -1;
        }
      });

      for (int i = 0; i < pts.Count - 1; i++)
      {
        if (pts[i].Distance(pts[i + 1]) > tolerance)
        {
          ret.Add(new Arc2d(center, pts[i], pts[i + 1], false));
        }
      }

      return ret;
    }

    /// <summary>
    /// Dispatches on the curve's type, converting the cut curves with as to that same type; a curve
    /// that is neither Segment2d nor Arc2d gives an empty list.
    /// </summary>
    public static List<ICurve2d> CutByOverlapCurves(this ICurve2d curve, List<ICurve2d> cutCurves)
    {
      if (curve is Segment2d)
      {
        var cut = cutCurves.Select(c => c as Segment2d).ToList();
        return (curve as Segment2d).CutByOverlapCurves(cut);
      }
      else if (curve is Arc2d)
      {
        var cut = cutCurves.Select(c => c as Arc2d).ToList();
        return (curve as Arc2d).CutByOverlapCurves(cut);
      }
      else
      {
        return new List<ICurve2d>();
      }
    }

    /// <summary>
    /// Adds a curve of loop1 once for every curve of loop2 it shares a stretch with, so a curve
    /// overlapping two others appears twice.
    /// </summary>
    public static List<ICurve2d> GetSharedBoundaries(List<ICurve2d> loop1, List<ICurve2d> loop2)
    {
      List<ICurve2d> res = new List<ICurve2d>();
      foreach (var left in loop1)
      {
        foreach (var right in loop2)
        {
          if (IsOverlap(left, right))
          {
            res.Add(left);
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Only two segments or two arcs can be equal; mixed types give false.
    /// </summary>
    public static bool IsEqual(this ICurve2d curve2d, ICurve2d other)
    {
      if (curve2d is Segment2d && other is Segment2d)
      {
        return IsEqual(curve2d as Segment2d, other as Segment2d);
      }
      else if (curve2d is Arc2d && other is Arc2d)
      {
        return IsEqual(curve2d as Arc2d, other as Arc2d);
      }
      return false;
    }

    /// <summary>
    /// Endpoints must match within tolerance in the same or reversed order, so AB equals BA.
    /// </summary>
    private static bool IsEqual(Point2d startPoint1, Point2d endPoint1, Point2d startPoint2, Point2d endPoint2)
    {
      if (Point2dUtils.IsAlmostEqualTo(startPoint1, startPoint2)
          && Point2dUtils.IsAlmostEqualTo(endPoint1, endPoint2))
      {
        return true;
      }

      if (Point2dUtils.IsAlmostEqualTo(startPoint1, endPoint2)
          && Point2dUtils.IsAlmostEqualTo(endPoint1, startPoint2))
      {
        return true;
      }

      return false;
    }

    private static bool IsEqual(Point3d startPoint1, Point3d endPoint1, Point3d startPoint2, Point3d endPoint2)
    {
      if (Point3dUtils.IsAlmostEqualTo(startPoint1, startPoint2)
          && Point3dUtils.IsAlmostEqualTo(endPoint1, endPoint2))
      {
        return true;
      }

      if (Point3dUtils.IsAlmostEqualTo(startPoint1, endPoint2)
          && Point3dUtils.IsAlmostEqualTo(endPoint1, startPoint2))
      {
        return true;
      }

      return false;
    }

    public static bool IsEqual(Segment2d seg1, Segment2d seg2)
    {
      return IsEqual(
        seg1.StartPoint,
        seg1.EndPoint,
        seg2.StartPoint,
        seg2.EndPoint);
    }

    public static bool IsEqual(this Segment3d seg1, Segment3d seg2)
    {
      return IsEqual(
        seg1.StartPoint,
        seg1.EndPoint,
        seg2.StartPoint,
        seg2.EndPoint);
    }

    /// <summary>
    /// Midpoints are compared first because arcs with the same endpoints can bulge to opposite
    /// sides, as the two halves of one circle do.
    /// </summary>
    public static bool IsEqual(Arc2d arc1, Arc2d arc2)
    {
      Point2d midPt1 = arc1.GetMidPoint();
      Point2d midPt2 = arc2.GetMidPoint();
      if (!Point2dUtils.IsAlmostEqualTo(midPt1, midPt2))
      {
        return false;
      }
      return IsEqual(arc1.GetStartPoint(), arc1.GetEndPoint(), arc2.GetStartPoint(), arc2.GetEndPoint());
    }

    /// <summary>
    /// Two arcs use the arc-specific test; any other pair counts when the intersector reports at
    /// least one point.
    /// </summary>
    public static bool IsInserted(this ICurve2d curve2d, ICurve2d other)
    {
      if (curve2d is Arc2d arc2d && other is Arc2d arc2d1)
      {
        return IsInserted(arc2d, arc2d1);
      }
      return GetInsertPoints(curve2d, other, out _);
    }

    /// <summary>
    /// Two arcs pass when their centres are closer than the sum of the radii and the segment
    /// joining the centres meets both arcs, each checked through GetInsertPoints.
    /// </summary>
    public static bool IsInserted(this Arc2d arc2d, Arc2d other)
    {
      Segment2d line = new Segment2d(arc2d.GetCenterPoint(), other.GetCenterPoint());
      double lenght = arc2d.GetRadius() + other.GetRadius();
      return line.GetLength() < lenght &&
          IsInserted(line, arc2d) && IsInserted(line, other);
    }

    /// <summary>
    /// True if any curve of the first set intersects any curve of the second.
    /// </summary>
    public static bool IsInserted(this IEnumerable<ICurve2d> curve2ds, IEnumerable<ICurve2d> other)
    {
      return curve2ds.Any(o => other.Any(p => o.IsInserted(p)));
    }

    /// <summary>
    /// Looks for a pair whose intersection points include none of the other curve's endpoints,
    /// matched by Contains with the point type's own equality rather than IsAlmostEqualTo. A pair
    /// touching only at the other curve's end, as in a T junction, does not count, and a pair with
    /// any point at such an end is passed over entirely.
    /// </summary>
    public static bool IsCrossed(List<ICurve2d> curve2ds, List<ICurve2d> other)
    {
      foreach (var curve2d in curve2ds)
      {
        foreach (var oth in other)
        {
          List<Point2d> otPt = new List<Point2d>() { oth.GetStartPoint(), oth.GetEndPoint() };
          if (GetInsertPoints(curve2d, oth, out var ints) && !ints.Any(o => otPt.Contains(o)))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Collects the point intersections reported through NbPoints and Point; stretches reported as
    /// curves are not added. The using declaration disposes the intersector on return.
    /// </summary>
    public static bool GetInsertPoints(ICurve2d curve2d, ICurve2d other, out List<Point2d> intPts)
    {
      using var intCurve = new Geom2dIntCurve();
      intPts = new();
      intCurve.Perform(curve2d, other);
      int n = intCurve.NbPoints();
      for (int i = 0; i < n; i++)
      {
        var pt = intCurve.Point(i);
        intPts.Add(pt);
      }

      return intPts.Any();
    }

    /// <summary>
    /// True only when the curves share a stretch reported as a curve piece; touching or crossing at
    /// a single point gives false.
    /// </summary>
    public static bool IsOverlap(this ICurve2d curve2d, ICurve2d other)
    {
      using var intCurve = new Geom2dIntCurve();
      intCurve.Perform(curve2d, other);
      return intCurve.NbCurves() > 0;
    }

    /// <summary>
    /// The curves must first lie on one line by CheckICurve2dInline; then any endpoint of one lying
    /// on the other within tolerance is enough, so collinear segments meeting end to end also
    /// count.
    /// </summary>
    public static bool IsAlmostOverlap(this ICurve2d curve2d, ICurve2d other, double tolerance = 1e-06)
    {
      if (!CheckICurve2dInline(curve2d, other, tolerance))
      {
        return false;
      }

      if (Point2dUtils.IsPointOnSegment(other.GetStartPoint(), curve2d, tolerance) ||
       Point2dUtils.IsPointOnSegment(other.GetEndPoint(), curve2d, tolerance) ||
       Point2dUtils.IsPointOnSegment(curve2d.GetStartPoint(), other, tolerance) ||
       Point2dUtils.IsPointOnSegment(curve2d.GetEndPoint(), other, tolerance))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Both endpoints of other must lie on curve2d; only endpoints are tested, which for two
    /// segments means other lies within curve2d.
    /// </summary>
    public static bool IsContainCurve(this ICurve2d curve2d, ICurve2d other, double tolerance = 1e-06)
    {
      List<Point2d> pts = new List<Point2d>
      {
        other.GetStartPoint(),
        other.GetEndPoint()
      };
      return pts.All(t => Point2dUtils.IsPointOnSegment(t, curve2d, tolerance));
    }

    /// <summary>
    /// True if the curve overlaps the boundary of any of the spaces.
    /// </summary>
    public static bool IsOverlap<T>(this ICurve2d curve2d, List<T> spaces, double tolerance) where T : Space
    {
      return spaces.Any(c => curve2d.IsOverlap(c, tolerance));
    }

    /// <summary>
    /// 查询给定的曲线与空间是否有重合
    /// </summary>
    public static bool IsOverlap(this ICurve2d curve2d, Space space, double tolerance)
    {
      // The space's boundary JSON is parsed on every call. The curve matches when its start and
      // end are both within tolerance of one and the same boundary curve, judged by the first
      // extremum's distance; ends on two different boundary curves do not count.
      List<List<ICurve2d>> polyLines = JsonConverter.ConvertJsonToBoundaryLoops2d(space.BoundaryLoops);
      Point2d start = curve2d.GetStartPoint();
      Point2d end = curve2d.GetEndPoint();
      foreach (var item in polyLines)
      {
        foreach (var line in item)
        {
          Extrema2dPoint2Curve extre = new Extrema2dPoint2Curve(line);
          extre.Perform(start);
          if (extre.NbExt() == 0 || extre.Distance(0) > tolerance)
          {
            continue;
          }
          extre.Perform(end);
          if (extre.NbExt() == 0 || extre.Distance(0) > tolerance)
          {
            continue;
          }
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Only segments are handled; other curves give null. The segment's unit direction is rotated
    /// by angle and laid off from ptOnCurve for the given length, so angle 0 runs along the curve's
    /// own direction.
    /// </summary>
    public static Segment2d GetSegmentFromCurve(ICurve2d curve, Point2d ptOnCurve, double angle, double length)
    {
      if (curve is Segment2d)
      {
        var curWall = curve as Segment2d;
        var vec = new Vector2d(curWall.StartPoint, curWall.EndPoint);
        vec.Normalize();
        vec = vec.Rotate(angle);
        return new Segment2d(ptOnCurve, ptOnCurve.Translated(vec * length));
      }
      return null;
    }

    /// <summary>
    /// A segment's midpoint is the halfway interpolation. For an arc the centre is moved by the
    /// radius along the bisector of the two radius vectors, which is the arc's midpoint while its
    /// central angle is under 180 degrees; other curves give null.
    /// </summary>
    public static Point2d? GetMidPoint(this ICurve2d curve)
    {
      if (curve is Segment2d seg2d)
      {
        return seg2d.StartPoint.Interpolate(seg2d.EndPoint, 0.5);
      }
      else if (curve is Arc2d arc2d)
      {
        Point2d center = arc2d.GetCenterPoint();
        Point2d startPt = arc2d.GetStartPoint();
        Point2d endPt = arc2d.GetEndPoint();
        var vecMid = (new Vector2d(center, startPt) + new Vector2d(center, endPt)) * 0.5;
        vecMid.Normalize();
        return center.Translated(vecMid * arc2d.GetRadius());
      }

      return null;
    }

    /// <summary>
    /// Projects a 3D arc or segment to 2D; an arc whose normal has negative Z gets true as the
    /// Arc2d's last argument. Segments LineUtils.IsVertical accepts, and any other curve type, give
    /// null.
    /// </summary>
    public static ICurve2d To2d(this ICurve3d curve)
    {
      ICurve2d ret = null;
      if (curve is Arc3d arc3d)
      {
        var center = Point3dUtils.To2d(arc3d.GetCenterPoint());
        var startPoint = Point3dUtils.To2d(arc3d.GetStartPoint());
        var endPoint = Point3dUtils.To2d(arc3d.GetEndPoint());
        ret = new Arc2d(center, startPoint, endPoint, arc3d.GetNormal().Z < 0);
      }
      else if (curve is Segment3d seg3d && !LineUtils.IsVertical(seg3d))
      {
        ret = new Segment2d(Point3dUtils.To2d(seg3d.StartPoint), Point3dUtils.To2d(seg3d.EndPoint));
      }
      return ret;
    }

    /// <summary>
    /// Lifts a 2D point onto a 3D curve: the point must lie on the curve's 2D projection within
    /// 1e-06, and only segments get a height, so arcs return null even when the point is on them. Z
    /// is interpolated by 2D distance from the start: from (0,0,0) to (10,0,5), point (4,0) gives
    /// ratio 0.4 and Z 2.
    /// </summary>
    public static Point3d? GetPointOnCurve(this ICurve3d curve, Point2d pt)
    {
      var curve2d = curve.To2d();
      if (curve2d == null)
      {
        return null;
      }
      var extre2d = new Extrema2dPoint2Curve(curve2d);
      extre2d.Perform(pt);
      if (!extre2d.OnCurve(1e-06))
      {
        return null;
      }
      if (curve is not Segment3d seg3d)
      {
        return null;
      }
      var start2d = Point3dUtils.To2d(seg3d.StartPoint);
      var end2d = Point3dUtils.To2d(seg3d.EndPoint);
      var ratio = start2d.Distance(pt) / start2d.Distance(end2d);
      var z = seg3d.StartPoint.Z + (ratio * (seg3d.EndPoint.Z - seg3d.StartPoint.Z));

      return new Point3d(pt.X, pt.Y, z);
    }

    /// <summary>
    /// Returns the point from the extrema search when it finds one. Otherwise, unless flag is true,
    /// it returns the nearer endpoint, the end point replacing the start only when
    /// DoubleExtend.IsLess finds it nearer; with flag true the result is null.
    /// </summary>
    public static Point2d? GetNearestPoint(this Segment2d curve, Point2d pt, bool flag = false)
    {
      Point2d? ret = null;
      var extrma = new Extrema2dPoint2Curve(curve);
      extrma.Perform(pt);
      if (extrma.NbExt() > 0)
      {
        ret = extrma.Point(0);
      }
      else
      {
        if (!flag)
        {
          double distance = double.MaxValue;
          List<Point2d> pts = new List<Point2d>
          {
            curve.StartPoint,
            curve.EndPoint
          };

          foreach (var p in pts)
          {
            var dis = p.Distance(pt);
            if (DoubleExtend.IsLess(dis, distance, 1e-06))
            {
              distance = dis;
              ret = p;
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Joins consecutive points into segments without closing back to the first, dropping
    /// almost-equal pairs: A, A, B gives just AB. Fewer than two points give an empty list.
    /// </summary>
    public static List<Segment3d> ConvertPolyline(List<Point3d> points)
    {
      List<Segment3d> ret = new List<Segment3d>();
      for (int i = 0; i < points.Count - 1; i++)
      {
        if (!Point3dUtils.IsAlmostEqualTo(points[i], points[i + 1]))
        {
          ret.Add(new Segment3d(points[i], points[i + 1]));
        }
      }
      return ret;
    }

    /// <summary>
    /// 获取交点
    /// </summary>
    /// <param name="targetPt">直线端点</param>
    /// <param name="eckPt">直线端点</param>
    /// <param name="segment2d">直线段</param>
    /// <param name="resPt">交点</param>
    public static bool GetExtensionPoint2d(Point2d targetPt, Point2d eckPt, Segment2d segment2d, out Point2d resPt)
    {
      // Intersects the infinite line through eckPt and targetPt with the infinite line through the
      // segment, so the result may lie outside the segment; parallel lines give false.
      resPt = default;
      var vecExt = new Vector2d(eckPt, targetPt);
      var vecBase = new Vector2d(segment2d.StartPoint, segment2d.EndPoint);
      if (vecExt.IsParallel(vecBase))
      {
        return false;
      }

      double k1 = 0, k2 = 0;
      double x = 0, y = 0;
      // An extension line parallel to (0,1) has no slope, so x is fixed at targetPt.X and y comes
      // from the base line's slope; the next branch handles a base line parallel to (0,1) the same
      // way.
      if (vecExt.IsParallel(new Vector2d(0, 1)))
      {
        k2 = (vecBase.Y / vecBase.X);
        x = targetPt.X;
        y = k2 * (x - segment2d.StartPoint.X) + segment2d.StartPoint.Y;
      }
      else if (vecBase.IsParallel(new Vector2d(0, 1)))
      {
        k1 = (vecExt.Y / vecExt.X);
        x = segment2d.StartPoint.X;
        y = k1 * (x - eckPt.X) + eckPt.Y;
      }
      else
      {
        k1 = (vecExt.Y / vecExt.X);
        k2 = (vecBase.Y / vecBase.X);
        // Both slopes finite: solves k1(x − eckPt.X) + eckPt.Y = k2(x − start.X) + start.Y.
        // Example: (0,0)→(1,1) against (0,2)–(4,2) gives k1 1, k2 0, x 2 and y 2.
        x = (k1 * eckPt.X - k2 * segment2d.StartPoint.X + segment2d.StartPoint.Y - eckPt.Y) / (k1 - k2);
        y = k1 * (x - eckPt.X) + eckPt.Y;
      }

      resPt = new Point2d(x, y);
      return true;
    }

    /// <summary>
    /// 获取线段的一半的位置，用于Text定位
    /// </summary>
    public static bool GetMidPtsInBoundarySegment3ds(List<Segment3d> segment3dList, out List<Point3d> midPoint3ds)
    {
      // Midpoints are deduplicated within tolerance, so a segment listed twice gives one position;
      // returns whether any midpoint was found.
      midPoint3ds = new List<Point3d>();

      foreach (var break3dLoop in segment3dList)
      {
        var midPt = break3dLoop.StartPoint.Mid(break3dLoop.EndPoint);
        if (!midPoint3ds.Any(x => Point3dUtils.IsAlmostEqualTo(x, midPt)))
        {
          midPoint3ds.Add(midPt);
        }
      }

      return midPoint3ds.Any();
    }

    /// <summary>
    /// 获取重合的Segment3ds，用于加粗墙，门，柱子等信息
    /// </summary>
    public static bool GetOverlappedSegment3dList(List<Segment3d> segment3ds1,
      List<Segment3d> segment3ds2,
      out List<Segment3d> overlappedSegment3ds)
    {
      // Collects each segment of the second list that lies on one line with any segment of the
      // first, once per object; collinear segments far apart on that line are included.
      overlappedSegment3ds = new List<Segment3d>();

      foreach (var seg3d1 in segment3ds1)
      {
        foreach (var seg3d2 in segment3ds2)
        {
          if (CheckSegment3dInline(seg3d1, seg3d2))
          {
            if (!overlappedSegment3ds.Contains(seg3d2))
            {
              overlappedSegment3ds.Add(seg3d2);
            }
          }
        }
      }

      return overlappedSegment3ds.Any();
    }

    /// <summary>
    /// Segments LineUtils.IsVertical accepts give false; the rest are compared through their 2D
    /// projections.
    /// </summary>
    public static bool CheckSegment3dInline(this Segment3d seg3d1, Segment3d seg3d2)
    {
      if (LineUtils.IsVertical(seg3d1) || LineUtils.IsVertical(seg3d2))
      {
        return false;
      }

      return CheckICurve2dInline(LineUtils.To2d(seg3d1), LineUtils.To2d(seg3d2));
    }

    /// <summary>
    /// Chord directions from start to end must be parallel within tolerance. A single shared
    /// stretch from the intersector is then enough; otherwise the vector between the two start
    /// points must also be parallel, so both lie on one line. Example: (0,0)–(1,0) and (5,0)–(6,0)
    /// give true, while (0,1)–(1,1) against the first gives false.
    /// </summary>
    public static bool CheckICurve2dInline(this ICurve2d curve2d1, ICurve2d curve2d2, double tolerance = 1e-06)
    {
      var vec1 = new Vector2d(curve2d1.GetStartPoint(), curve2d1.GetEndPoint());
      var vec2 = new Vector2d(curve2d2.GetStartPoint(), curve2d2.GetEndPoint());

      if (!vec1.IsParallel(vec2, tolerance))
      {
        return false;
      }
      var intCurvve = new Geom2dIntCurve();
      intCurvve.Perform(curve2d1, curve2d2);
      if (intCurvve.NbCurves() == 1)
      {
        return true;
      }
      var vec3 = new Vector2d(curve2d1.GetStartPoint(), curve2d2.GetStartPoint());
      return vec1.IsParallel(vec3, tolerance);
    }

    /// <summary>
    /// True when the point lies off the segment but on its line beyond one end, with minDistToEndPt
    /// holding the distance to the nearer end. Example: (0,0)–(10,0) and (13,0): the direction from
    /// (5,0) is parallel, so true with distance 3. A point on the segment returns false with a null
    /// distance.
    /// </summary>
    public static bool IsPointInLineExtension(Point2d point2d, Segment2d seg2d, out double? minDistToEndPt)
    {
      minDistToEndPt = null;
      Extrema2dPoint2Curve extre2d = new Extrema2dPoint2Curve(seg2d);
      extre2d.Perform(point2d);
      if (extre2d.OnCurve(1e-06))
      {
        return false;
      }

      Vector2d vec1 = new Vector2d(seg2d.StartPoint, seg2d.EndPoint);
      vec1.Normalize();
      Vector2d vec2 = new Vector2d(seg2d.StartPoint.Mid(seg2d.EndPoint), point2d);
      vec2.Normalize();

      if (vec1.IsParallel(vec2) || vec1.IsOpposite(vec2))
      {
        minDistToEndPt = Math.Min(point2d.Distance(seg2d.StartPoint), point2d.Distance(seg2d.EndPoint));
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gathers point intersections of every pair, skipping pairs reported as sharing a stretch;
    /// points are not deduplicated, so a vertex shared by several pairs appears once per pair.
    /// </summary>
    public static bool GetCurve2dsIntersetPt2ds(IEnumerable<ICurve2d> curveList1, IEnumerable<ICurve2d> curveList2, out List<Point2d> intPts2dList)
    {
      intPts2dList = new List<Point2d>();
      Geom2dIntCurve intCurve = new Geom2dIntCurve();

      foreach (var c1 in curveList1)
      {
        foreach (var c2 in curveList2)
        {
          intCurve.Perform(c1, c2);
          if (intCurve.NbCurves() <= 0 && intCurve.NbPoints() != 0)
          {
            int n = intCurve.NbPoints();
            for (int i = 0; i < n; i++)
            {
              Point2d pt = intCurve.Point(i);
              intPts2dList.Add(pt);
            }
          }
        }
      }
      return intPts2dList.Any();
    }

    public static List<Segment2d> BreakIntoSegments(this Arc2d arc, double stepAngle = Math.PI / 6.0, double maxLength = 300)
    {
      var segments = new List<Segment2d>();

      // A null arc gives an empty list.
      if (arc == null)
      {
        return segments;
      }
      // Uses at least 2π/stepAngle steps, which is 12 by default, or more if the length divided by
      // maxLength is larger. p is rounded up to a whole number of steps, so the last step ends
      // on the arc's end.
      double p = Math.Ceiling(Math.Max(2.0 * Math.PI / stepAngle, arc.GetLength() / maxLength));
      // Example: a quarter arc of radius 1000 is about 1571 long, and 1571 / 300 ≈ 5.2 is under
      // 12, so p = 12 and each step turns π/24 (7.5 degrees).
      double quotient = arc.GetCentralAngle() / p;
      // A clockwise arc is reversed in place so the positive rotation below walks from its start;
      // the caller's arc is changed, and its segments then run from its former end.
      if (arc.IsClockwise())
      {
        arc.Reverse();
      }

      Point2d center = arc.GetCenterPoint();
      Point2d startPt = arc.GetStartPoint();
      var vec = new Vector2d(center, startPt);
      // Each vertex comes from rotating the radius vector again, so the last one meets the end
      // point up to rounding.
      for (int i = 0; i < p; i++)
      {
        vec = vec.Rotate(quotient);
        var next = center.Translated(vec);
        segments.Add(new Segment2d(startPt, next));
        startPt = next;
      }
      return segments;
    }

    /// <summary>
    /// Returns the first intersection point of the first listed segment that meets seg, not the
    /// nearest one; null when none does.
    /// </summary>
    public static Point2d? GetIntersectPt(List<Segment2d> segs, Segment2d seg)
    {
      var intCurve = new Geom2dIntCurve();
      foreach (var s in segs)
      {
        intCurve.Perform(s, seg);
        if (intCurve.NbPoints() > 0)
        {
          return intCurve.Point(0);
        }
      }

      return null;
    }

    /// <summary>
    /// True when seg meets any of the segments at a point or along a stretch.
    /// </summary>
    public static bool CrossWithSegment2ds(Segment2d seg, List<Segment2d> segments)
    {
      var intCurve = new Geom2dIntCurve();
      foreach (var s in segments)
      {
        intCurve.Perform(s, seg);
        if (intCurve.NbPoints() > 0)
        {
          return true;
        }

        if (intCurve.NbCurves() > 0)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True when seg meets the boundary or either of its ends tests inside the region built from
    /// the boundary segments; touching the boundary counts.
    /// </summary>
    public static bool IsSegmentInPolygon(Segment2d seg, List<Segment2d> boundaries)
    {
      var intersect = GetIntersectPt(boundaries, seg);
      if (intersect != null)
      {
        return true;
      }
      List<Point2d> points = new()
      {
        seg.StartPoint,
        seg.EndPoint,
      };
      foreach (var point in points)
      {
        if (IsPointInPolygon2d(point, boundaries))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Picks the curve pair with the smallest GetDistance value, then swaps the reported points for
    /// that pair's endpoint projections when any exist; the returned distance stays the GetDistance
    /// value. Both lists must be non-empty, or the indices stay −1 and indexing throws.
    /// </summary>
    public static double GetMinDistance(IList<ICurve2d> crvs1, IList<ICurve2d> crvs2,
      out Curve2dIndexPoint cp1, out Curve2dIndexPoint cp2)
    {
      int minIndex1 = -1, minIndex2 = -1;
      double minDis = double.MaxValue;
      Point2d? resPt1 = null, resPt2 = null;
      for (int i = 0; i < crvs1.Count; i++)
      {
        var crv1 = crvs1[i];
        for (int j = 0; j < crvs2.Count; j++)
        {
          var crv2 = crvs2[j];
          var minimumDis = GetDistance(crv1, crv2, out Point2d p1, out Point2d p2);
          if (minimumDis < minDis)
          {
            minDis = minimumDis;
            minIndex1 = i;
            minIndex2 = j;
            resPt1 = p1;
            resPt2 = p2;
          }
        }
      }

      // 为了覆盖所有的情况
      var res = GetProjDistance(crvs1[minIndex1], crvs2[minIndex2], out Point2d p3, out Point2d p4);
      if (res != null)
      {
        resPt1 = p3;
        resPt2 = p4;
      }

      cp1 = new Curve2dIndexPoint(minIndex1, resPt1);
      cp2 = new Curve2dIndexPoint(minIndex2, resPt2);

      return minDis;
    }

    /// <summary>
    /// Prefers the endpoint-projection distance and falls back to GetDistance only when no endpoint
    /// projects onto the other curve.
    /// </summary>
    public static double GetMinDistance(ICurve2d crv1, ICurve2d crv2, out Point2d p1, out Point2d p2)
    {
      double minDis = 0.0;
      var res = GetProjDistance(crv1, crv2, out p1, out p2);
      if (res != null)
      {
        minDis = (double)res;
      }
      else
      {
        minDis = GetDistance(crv1, crv2, out p1, out p2);
      }
      return minDis;
    }

    /// <summary>
    /// Projects each end of crv1 onto crv2 and each end of crv2 onto crv1, keeping the shortest;
    /// when a value is returned, p1 lies on crv1 and p2 on crv2. Only endpoints are projected, so
    /// segments crossing in their interiors still get a positive value, and null means no end
    /// projects.
    /// </summary>
    public static double? GetProjDistance(ICurve2d crv1, ICurve2d crv2, out Point2d p1, out Point2d p2)
    {
      p1 = new Point2d();
      p2 = new Point2d();
      double? minDist = null;
      var geomProj2d = new Geom2dProjPntCurve();
      Point2d stP1 = crv1.GetStartPoint();
      Point2d endP1 = crv1.GetEndPoint();
      geomProj2d.Init(stP1, crv2);
      if (geomProj2d.NbPoints() > 0)
      {
        minDist = geomProj2d.NearestDistance();
        p1 = stP1;
        p2 = geomProj2d.NearestPoint();
      }
      geomProj2d.Init(endP1, crv2);
      if (geomProj2d.NbPoints() > 0)
      {
        var temp = geomProj2d.NearestDistance();
        if (minDist == null || temp < minDist)
        {
          p1 = endP1;
          p2 = geomProj2d.NearestPoint();
          minDist = temp;
        }
      }

      var stp2 = crv2.GetStartPoint();
      var endPt2 = crv2.GetEndPoint();
      geomProj2d.Init(stp2, crv1);
      if (geomProj2d.NbPoints() > 0)
      {
        var temp = geomProj2d.NearestDistance();
        if (minDist == null || temp < minDist)
        {
          p1 = geomProj2d.NearestPoint();
          p2 = stp2;
          minDist = temp;
        }
      }
      geomProj2d.Init(endPt2, crv1);
      if (geomProj2d.NbPoints() > 0)
      {
        var temp = geomProj2d.NearestDistance();
        if (minDist == null || temp < minDist)
        {
          p1 = geomProj2d.NearestPoint();
          p2 = endPt2;
          minDist = temp;
        }
      }
      return minDist;
    }

    ///效率比较低，实在没办法啊啊啊
    public static double GetDistance(ICurve2d crv1, ICurve2d crv2, out Point2d p1, out Point2d p2)
    {
      Geom2dIntCurve intCurve = new Geom2dIntCurve();
      intCurve.Perform(crv1, crv2);
      // The returned value is the intersector's minimum distance; p1 and p2 below are only the
      // nearest endpoint pair, so they can be farther apart than this value, as when one segment's
      // middle passes closest.
      double minDistance = intCurve.MinDistance();
      Point2d sp1 = crv1.GetStartPoint();
      Point2d ep1 = crv1.GetEndPoint();
      Point2d s2 = crv2.GetStartPoint();
      Point2d e2 = crv2.GetEndPoint();
      // 四个点求距离，用笨方法来解决。
      double d1 = sp1.Distance(s2);
      double d2 = sp1.Distance(e2);
      double d3 = ep1.Distance(s2);
      double d4 = ep1.Distance(e2);
      double min = d2;
      p1 = sp1;
      p2 = e2;
      // 具体思路：都要根据最小的进行换。
      if (d1 < d2)
      {
        p1 = sp1;
        p2 = s2;
        min = d1;
      }
      if (d3 < min)
      {
        min = d3;
        p1 = ep1;
        p2 = s2;
      }
      if (d4 < min)
      {
        min = d4;
        p1 = ep1;
        p2 = e2;
      }
      return minDistance;
    }

    /// <summary>
    /// 得到两条segment之间的最小距离
    /// </summary>
    /// <param name="seg1">线段1</param>
    /// <param name="seg2">线段2</param>
    /// <returns>返回两条线段间的最短距离方案</returns>
    public static Segment2d GetDistance(ICurve2d seg1, ICurve2d seg2)
    {
      // Returns the shortest link among the four endpoint pairs, comparing lengths rounded to two
      // decimals: 1.004 and 1.001 both become 1.00, so the earlier pair is kept. The first pair is
      // always taken, so a segment is always returned.
      double minDis = double.MaxValue;
      Segment2d minSeg = null;

      // 存储两条线段端点，方便后面进行计算
      List<Point2d> pts1 = new(){
        seg1.GetStartPoint(),
        seg1.GetEndPoint()
      };
      List<Point2d> pts2 = new() {
        seg2.GetStartPoint(),
        seg2.GetEndPoint()
      };

      // 4个端点之间的距离，直接暴力计算，如果能够排序就简单了，但是感觉那样也有点繁琐。
      foreach (var pt1 in pts1)
      {
        foreach (var pt2 in pts2)
        {
          var distance = UnitUtils.RoundAwayFromZero(pt1.Distance(pt2), 2);
          if (minDis == double.MaxValue || DoubleExtend.IsLess(distance, minDis))
          {
            minDis = distance;
            //赋值
            minSeg = new Segment2d(pt1, pt2);
          }
        }
      }

      return minSeg;
    }

    /// <summary>
    /// Projects segm2's ends onto segm1's infinite line and tests whether that projection shares
    /// with segm1 a stretch longer than tolerance. Example: (0,0)–(10,0) and (8,5)–(20,5) project
    /// to (8,0)–(20,0), sharing a length of 2, so true. A null segment gives false.
    /// </summary>
    public static bool IsProjectionOverlap(this Segment2d segm1, Segment2d segm2, double tolerance = 1.0)
    {
      if (segm1 == null || segm2 == null)
      {
        return false;
      }

      var extrema = new Extrema2dPoint2Curve(new Line2d(segm1.StartPoint, segm1.EndPoint));
      extrema.Perform(segm2.StartPoint);
      var p1 = extrema.Point(0);
      extrema.Perform(segm2.EndPoint);
      var p2 = extrema.Point(0);
      var intCurve = new Geom2dIntCurve();
      intCurve.Perform(segm1, new Segment2d(p1, p2));
      if (intCurve.NbCurves() == 0)
      {
        return false;
      }

      ICurve2d overLapCurve = intCurve.Curve(0);
      if (overLapCurve is Segment2d inte && inte.GetLength() > tolerance)
      {
        return true;
      }
      else if (overLapCurve is Arc2d arc && arc.GetLength() > tolerance)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Builds a half circle whose ends sit one radius from the centre on either side along
    /// vector.GetNormal(), passing true as the arc's last argument.
    /// </summary>
    public static Arc2d GetSemiCircle(Point2d centerPt, double radius, Vector2d vector)
    {
      var vec = vector.GetNormal();
      var first_pt = centerPt.Translated(vec * radius);
      var second_pt = centerPt.Translated(vec * (-radius));
      return new Arc2d(centerPt, first_pt, second_pt, true);
    }

    /// <summary>
    /// Returns the circle as two half arcs from GetSemiCircle, one for direction (−1,0) and one for
    /// (1,0), not as one closed curve.
    /// </summary>
    public static List<Arc2d> GetCircle(this Point2d centerPt, double radius)
    {
      return new List<Arc2d>() {
          GetSemiCircle(centerPt,radius,new Vector2d(-1,0)),
          GetSemiCircle(centerPt,radius,new Vector2d(1,0)),
      };
    }
  }
}
