/*
 * Finds outer walls, tests for interior partitions and locates room edges that run beside a wall.
 * GetOuterWall builds a boundary surface from wall center lines and maps each curve of its outer
 * boundary back to a wall. GetOuterWalls instead uses wall-to-room adjacency per storey. There,
 * CheckPartitionWall offsets the center line by half the thickness into two face lines and counts
 * how many are collinear with a connected room's outer loop. GetCurveBesideWall and
 * CheckSegment2dBesideWall find a room boundary segment lying alongside a wall within a tolerance.
 * The HostWall extensions look up a door's or window's wall by HostId.
 */
using System;
using System.Collections.Generic;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Linq;
using FENBEVO.IDBCommon;
namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 墙体相关功能
    /// </summary>
    public static class WallUtils
    {
        /// <summary>
        /// 获取由传入的墙体集合所组成的外围墙体集合
        /// </summary>
        /// <param name="walls"></param>
        /// <returns></returns>
        public static List<Wall> GetOuterWall(List<Wall> walls)
        {
            List<Wall> results = new List<Wall>();
            // Select keeps the order, so the segment at index i is the center line of walls[i].
            // The index found later therefore picks the matching wall.
            List<Segment2d> segments = walls.Select(t => JsonConverter.ToSegment2d(t.StrLocation)).ToList();
            GcBoundarySurface surface = new GcBoundarySurface();
            segments.ForEach(t => surface.AppendBoudary(t));
            // Perform runs only after every boundary has been appended, and the outer boundary is
            // queried only after it.
            surface.Perform();
            if (!surface.HasOutBoundary())
            {
                // The center lines close no outer boundary, so the result is empty.
                return results;
            }
            BoundarySurface2d boundarySurface = surface.OutBoundary();
            boundarySurface.NbCurves();
            for (int i = 0; i < boundarySurface.NbCurves(); i++)
            {
                ICurve2d curve = boundarySurface.Curve(i);
                // Takes the first center line that contains the boundary curve. If two walls
                // overlap, the earlier one in the list wins.
                var index = segments.FindIndex(t => CurveUtils.IsContainCurve(t, curve));
                if (index == -1)
                {
                    // One outer curve that no wall covers discards every wall found so far, so the
                    // result is either the full outer ring or empty.
                    results.Clear();
                    break;
                }
                else
                {
                    results.Add(walls[index]);
                }
            }
            // A wall whose center line carries several boundary curves was added once per curve.
            // Distinct keeps it once.
            return results.Distinct().ToList();
        }
        /// <summary>
        /// 获取外墙
        /// </summary>
        /// <param name="storeys"></param>
        /// <param name="walls"></param>
        /// <param name="rooms"></param>
        /// <returns></returns>
        public static List<Wall> GetOuterWalls(List<Storey> storeys, List<Wall> walls, List<Space> rooms)
        {
            List<Wall> results = new List<Wall>();
            // Maps a wall id to the ids of the rooms it touches.
            var wtosDic = CheckUtils.GetWallToSpaceDic();
            foreach (var storey in storeys)
            {
                //同层的墙
                var storeyWalls = walls.FindAll(o => o.IsOnStorey(storey));
                //同层的房间
                var storeyRooms = rooms.FindAll(o => o.IsOnStorey(storey));
                foreach (var w in storeyWalls)
                {
                    //墙两侧的房间
                    List<Space> conRooms = new List<Space>();
                    var wallId = w.Id;
                    // A wall missing from the map keeps an empty room list, so CheckPartitionWall
                    // returns false and the wall is treated as outer.
                    if (wtosDic.ContainsKey(wallId))
                    {
                        //获取墙体两侧的房间
                        conRooms = storeyRooms.FindAll(o => wtosDic[wallId].Contains(o.Id));
                    }
                    // Any wall not judged a partition is collected. This includes a wall with a
                    // room on only one side.
                    if (!CheckPartitionWall(w, conRooms))
                    {
                        results.Add(w);
                    }
                }
            }
            return results;
        }
        /// <summary>
        ///检查墙是否是内墙
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="conRooms"></param>
        /// <returns>如果是内墙返回true,不是则返回false</returns>
        public static bool CheckPartitionWall(Wall wall, List<Space> conRooms)
        {
            bool res = false;
            //墙没有连接房间则不是内墙
            if (!conRooms.Any())
            {
                // A wall with no connected room cannot be a partition.
                return false;
            }
            var wallFaceLine = GetWallFaceLine(wall);
            if (!wallFaceLine.Any())
            {
                // A location that does not parse gives no face lines, so the wall is not a
                // partition.
                return false;
            }
            //属于墙线的完全共线的房间墙线集合
            List<Segment3d> belongWallFace = new List<Segment3d>();
            foreach (var line in wallFaceLine)
            {
                foreach (var room in conRooms)
                {
                    // Once a face line has matched one room, the remaining rooms are skipped. Each
                    // face is added at most once, so the count never exceeds 2.
                    if (belongWallFace.Contains(line))
                    {
                        break;
                    }
                    // Only each room's outer loop is compared, without its arcs; inner loops such
                    // as holes are ignored.
                    List<Segment3d> roomLines = JsonConverter.ConvertJsonToBoundaryLoops3d(room.BoundaryLoops)
                      .Select(x => x.OfType<Segment3d>().ToList()).ToList().GetOutsideLoop();
                    if (roomLines.Any())
                    {
                        foreach (var rl in roomLines)
                        {
                            // A face line counts as soon as any single outer-loop segment of the
                            // room is collinear with it.
                            if (line.CheckSegment3dInline(rl))
                            {
                                belongWallFace.Add(line);
                                break;
                            }
                        }
                    }
                }
            }
            // Both faces must touch a room. Example: center line (0,0)-(10,0) with thickness 2
            // gives faces at y=1 and y=-1. A room above with an edge on y=1 and a room below with
            // an edge on y=-1 match both faces, so the wall is a partition. With only the room
            // above, the count is 1 and the result is false.
            if (belongWallFace.Count == 2)
            {
                res = true;
            }
            return res;
        }
        /// <summary>
        /// 获取窗户的主体
        /// </summary>
        /// <param name="window"></param>
        /// <param name="walls"></param>
        /// <returns></returns>
        public static Wall HostWall(this Window window, List<Wall> walls)
        {
            // List.Find returns null when no wall has the window's HostId.
            return walls.Find(o => o.Id == window.HostId);
        }
        /// <summary>
        /// 获取门的主体
        /// </summary>
        /// <param name="door"></param>
        /// <param name="walls"></param>
        /// <returns></returns>
        public static Wall HostWall(this Door door, List<Wall> walls)
        {
            // Returns null when no wall in the list has the door's HostId.
            return walls.Find(o => o.Id == door.HostId);
        }
        /// <summary>
        /// 获取墙线的两个面(墙面线)
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static List<Segment3d> GetWallFaceLine(Wall wall)
        {
            List<Segment3d> results = new List<Segment3d>();
            //墙的中心线（这个是没有考虑墙的标高的）
            var segment = JsonConverter.ToSegment3d(wall.StrLocation);
            // An unparsable location gives an empty list, which callers treat as having no faces.
            if (segment == null)
            {
                return results;
            }
            //以起点作为原点来计算墙的面
            Vector2d vector = new Vector2d(segment.StartPoint.To2d(), segment.EndPoint.To2d());
            vector.Normalize();
            Vector2d normalVec = vector.GetNormal();
            Vector3d matrixVec = new Vector3d(normalVec.X, normalVec.Y, 0);
            // The faces sit half the thickness on each side. Since one is shifted by +normal and
            // the other by -normal, the pair is the same whichever way GetNormal points.
            var width = wall.Thickness;
            //上部一条边的位置
            Segment3d seg1 = new Segment3d(segment.StartPoint.Translated(matrixVec * width * 0.5), segment.EndPoint.Translated(matrixVec * width * 0.5));
            //下部一条边的位置
            Segment3d seg2 = new Segment3d(segment.StartPoint.Translated(matrixVec * -width * 0.5), segment.EndPoint.Translated(matrixVec * -width * 0.5));
            results.Add(seg1);
            results.Add(seg2);
            return results;
        }
        /// <summary>
        /// 获取墙边的曲线
        /// </summary>
        /// <param name="wall"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        public static Segment2d GetCurveBesideWall(this Wall wall, Space room,double tolerance=1)
        {
            if (room == null || wall == null)
            {
                return null;
            }
            //首先获取墙边 paths 的Segment是许多曲线的集合
            var pathsDeserialize = JsonConverter.ConvertJsonToBoundaryLoops2d(room.BoundaryLoops);
            foreach (var paths in pathsDeserialize)
            {
                // Collinear pieces are merged first, so a wall edge split into several segments is
                // tested as one longer segment.
                var mergePaths = CurveUtils.MergeCollinearSegments(paths);
                foreach (var path in mergePaths)
                {
                    // Arcs fail the cast and are skipped. The first qualifying segment across the
                    // loops, in their order, is returned.
                    Segment2d segment = path as Segment2d;
                    if (segment != null && CheckSegment2dBesideWall(segment, wall,tolerance))
                    {
                        return segment;
                    }
                }
            }
            // Also reached when the room has no loops or when no segment lies within the
            // tolerance.
            return null;
        }
        /// <summary>
        /// 判断 两个面积为零的线条(线条1是房间的线形条，线条2是墙体中心线)是否位于墙的两侧
        /// </summary>
        /// <param name="segm"></param>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static bool CheckSegment2dBesideWall(Segment2d segm, Wall wall, double tolerance = 1)
        {
            bool results = false;
            //获取两条边的距离
            Line2d roomLineGeometry = new Line2d(segm.StartPoint, segm.EndPoint);
            // Distances are measured to the infinite line through the room segment. The projected
            // span may therefore extend past the segment, and the intersection below trims it to
            // the real overlap.
            Extrema2dPoint2Curve distance = new Extrema2dPoint2Curve(roomLineGeometry);
            Segment3d wallCenterLine = GetWallCenterLine(wall);
            // Callers get false when the wall's location cannot be parsed.
            if (wallCenterLine == null)
            {
                return false;
            }
            distance.Perform(wallCenterLine.StartPoint.To2d());
            // Example: thickness 200 with tolerance 1 allows up to 101. A room edge 100 from the
            // center line passes, while one 150 away fails.
            if (distance.Distance(0) > (wall.Thickness / 2d + tolerance))
            {
                return false;
            }
            // First extremum reported from the start point; it is later paired with the end
            // point's to form the wall's projected span.
            Point2d leftPoint = distance.Point(0);
            distance.Perform(wallCenterLine.EndPoint.To2d());
            // The end point must meet the same limit, so a wall slanting away from the room edge
            // is rejected.
            if (distance.Distance(0) > (wall.Thickness / 2d) + tolerance)
            {
                return false;
            }
            Point2d rightPoint = distance.Point(0);
            Geom2dIntCurve intTool = new Geom2dIntCurve();
            // Intersects the room segment with the wall's projected span to get their shared part.
            intTool.Perform(segm, new Segment2d(leftPoint, rightPoint));
            if (intTool.NbCurves() == 0)
            {
                return false;
            }
            // Only the first intersection curve is examined.
            ICurve2d existCurve = intTool.Curve(0);
            Segment2d segment2D = existCurve as Segment2d;
            if (segment2D != null)
            {
                // Example: room edge (0,100)-(5000,100) and center line (1000,0)-(3000,0) project
                // to (1000,100)-(3000,100). The overlap is 2000, which is above the tolerance of
                // 1, so the result is true.
                if (segment2D.GetLength() > tolerance)
                {
                    return true;
                }
            }
            Arc2d arc2D = existCurve as Arc2d;
            if (arc2D != null)
            {
                if (arc2D.GetLength() > tolerance)
                {
                    return true;
                }
            }
            return results;
        }
        /// <summary>
        /// 获取墙的中心线,由三维数据得到
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static Segment3d GetWallCenterLine(Wall wall)
        {
            // Reads the same StrLocation as GetWallFaceLine, and callers check the result for null
            // before using it.
            return JsonConverter.ToSegment3d(wall.StrLocation);
        }
    }
}
