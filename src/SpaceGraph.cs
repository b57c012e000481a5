/*
 * Turns a group of connected rooms into one walkable outline and finds paths across it. The
 * constructor gathers every room in the group holding the main room, merges their outlines into an
 * outer boundary with holes, and stores that as Boundary. CreateGraph must run before path,
 * intersection, door and staircase queries: it sets Graph, _offset and VerticesBoundary. It builds
 * obstacle segments from the outline offset by the given distance, and graph vertices from a copy
 * offset slightly further. Evaluate then tries the straight segment first, and only falls back to
 * Dijkstra over the graph when that segment hits the boundary.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 房间图
    /// </summary>
    public class SpaceGraph:GlobalDataFilter
    {
        /// <summary>
        /// Extra distance added on top of _offset for the vertex outline, so graph vertices sit
        /// just beyond the obstacle segments; with offset 0.5, segments use 0.5 and vertices use
        /// 0.501.
        /// </summary>
        public const double POINTANDSEGMENTOFFSET = 0.001;
        /// <summary>
        /// Stays null until CreateGraph runs.
        /// </summary>
        private Graph Graph;

        /// <summary>
        /// 生成图时的缝合或分离距离
        /// </summary>
        private double _offset;

        /// <summary>
        /// 主房间
        /// </summary>
        public Space MainSpace { get; }

        /// <summary>
        /// 主房间ID
        /// </summary>
        public long MainId => MainSpace.Id;
        
        /// <summary>
        /// 所有房间
        /// </summary>
        public List<Space> AllSpaces { get; }
        
        /// <summary>
        /// 内边界
        /// </summary>
        public List<BoundarySurface2d> InnerBoundaries { get; private set; }

        /// <summary>
        /// 外边界
        /// </summary>
        public BoundarySurface2d OuterBoundary { get; private set; }

        /// <summary>
        /// 平衡楼板图生成后的边界
        /// </summary>
        public BoundarySurface2d Boundary { get; private set; }
        
        /// <summary>
        /// 平衡楼板后的顶点边界
        /// </summary>
        public BoundarySurface2d VerticesBoundary { get; private set; }

        /// <summary>
        /// Holes whose area does not exceed ignoreArea are dropped from the boundary; the default
        /// of 0 only drops holes of zero area.
        /// </summary>
        public SpaceGraph(Space room,double ignoreArea = 0.0)
        {
            MainSpace = room;
            AllSpaces = new List<Space>();
            // First throws InvalidOperationException if no RoomGroup contains the room.
            var group = _data.Get<RoomGroup>().First(x => x.Contains(room));
            var spaces = _data.GetRooms();
            group.GetAllRooms(spaces).ForEach(x => AllSpaces.Add(x));
            SetBoundaries(ignoreArea);
        }

        /// <summary>
        /// A single room without holes is used as is. Every other case rebuilds the outline through
        /// GcBoundarySurface with a 1e-06 tolerance. The rebuilt outer contour and holes are turned
        /// so none stays clockwise, then the kept holes are added to Boundary.
        /// </summary>
        private void SetBoundaries(double ignoreArea = 0.0)
        {
            List<ICurve2d> surfaceCurves = new List<ICurve2d>();
            InnerBoundaries = new List<BoundarySurface2d>();
            if (AllSpaces.Count == 1)
            {
                var boundary = AllSpaces.First().GetSpaceBoundary();
                if (boundary.NbHole() == 0)
                {
                    OuterBoundary = boundary;
                    Boundary = OuterBoundary;
                    return;
                }
                // A single room with holes still goes through the rebuild, so its holes are
                // reoriented and filtered by ignoreArea.
                surfaceCurves = boundary.GetBoundarySurface2dCurves(true);
            }
            else
            {
                surfaceCurves = MergeSpaceBoundaries(AllSpaces);
            }
            
            var rebuildBoundary = new GcBoundarySurface(1e-06);
            surfaceCurves.ForEach(c =>
            {
                rebuildBoundary.AppendBoudary(c);
            });
            rebuildBoundary.Perform();

            // If the rebuild yields no outer contour, OuterBoundary is left as it was.
            if (rebuildBoundary.HasOutBoundary())
            {
                var outSurface = rebuildBoundary.OutBoundary();
                if (outSurface.IsClockWise())
                    outSurface.Reverse();
                OuterBoundary = outSurface;
            }

            for (int i = 0; i < rebuildBoundary.NbSurface(); i++)
            {
                var innerSurface = rebuildBoundary.Surface(i);
                if(innerSurface.IsClockWise())
                    innerSurface.Reverse();
                if (!IsIgnored(innerSurface,ignoreArea))
                    InnerBoundaries.Add(innerSurface);
            }

            Boundary = OuterBoundary;
            foreach (var innerBoundary in InnerBoundaries)
            {
                Boundary.AddHole(innerBoundary);
            }
        }

        /// <summary>
        /// 合并多个房间边界的公共边
        /// 1.切割成多条边界曲线，重叠部分长度不同的边，要保证相同的部分打断成长度都相同的边界曲线
        /// 2.删除那些相同的曲线（向量和长度都一样）;
        /// 3.保留剩余的边界曲线，后续依次通过GcBoundarySurface对象生成组合边界.
        /// </summary>
        /// <param name="spaces">多个房间</param>
        /// <returns></returns>
        public static List<ICurve2d> MergeSpaceBoundaries(List<Space> spaces)
        {
            //获取所有房间切割后的边界曲线
            var totalCurves = BreakSpaceBoundaries(spaces);
            // Compares every pair of pieces, which is quadratic in the piece count. Both members
            // of an equal pair are flagged, so a wall piece shared by two adjacent rooms
            // disappears entirely and only the outline of their union remains. A piece seen three
            // times is dropped as well.
            int n = totalCurves.Count;
            bool[] flag = new bool[n]; //标记相同的曲线
            for (int i = 0; i < n - 1; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    if (CurveUtils.IsEqual(totalCurves[i], totalCurves[j]))
                        flag[i] = flag[j] = true;
                }
            }

            List<ICurve2d> curves = new List<ICurve2d>();
            for (int i = 0; i < n; i++)
            {
                if (!flag[i])
                {
                    curves.Add(totalCurves[i]);
                }
            }
            return curves;
        }
        
        /// <summary>
        /// 相交的边界曲线切割成长度相同的曲线
        /// </summary>
        /// <param name="spaces"></param>
        /// <returns></returns>
        public static List<ICurve2d> BreakSpaceBoundaries(List<Space> spaces)
        {
            List<ICurve2d> totalCurves = new List<ICurve2d>();
            
            //获取全部的房间边界曲线
            foreach (var space in spaces)
            {
                var curveList = space.GetSpaceBoundary().GetBoundarySurface2dCurves(true);
                totalCurves.AddRange(curveList);
            }
            
            //将房间边界曲线有重复部分的切割成长度相等的曲线
            List<ICurve2d> resCurves = new List<ICurve2d>();
            // Each curve is cut at the extents of every curve overlapping it. For example, a
            // 10-long wall of one room touching a 4-long wall of its neighbour yields a 4-long
            // piece matching the neighbour's. That matching piece is what lets
            // MergeSpaceBoundaries find it equal and remove both copies.
            foreach (var curve in totalCurves)
            {
                var overlapCurves = totalCurves.FindAll(c =>
                    CurveUtils.IsOverlap(c, curve));
                var newCurves = CurveUtils.CutByOverlapCurves(curve, overlapCurves);
                resCurves.AddRange(newCurves);
            }

            return resCurves;
        }

        /// <summary>
        /// Concave corners of the outer contour and convex corners of the holes become graph
        /// vertices, taken from the slightly larger offset. Obstacle segments come from the outline
        /// offset by exactly offset.
        /// </summary>
        public void CreateGraph(double offset)
        {
            _offset = offset;
            var outerOffset = _offset;
            var vertexOffset = _offset + POINTANDSEGMENTOFFSET;
            
            var pointOffset = OuterBoundary.Offset(outerOffset);
            var segments = GetSegments(pointOffset);

            VerticesBoundary = OuterBoundary.Offset(vertexOffset);
            var points = CurveUtils.GetConcavePoints(VerticesBoundary.GetVertices(false));
            for (int i = 0; i < VerticesBoundary.NbHole(); i++)
            {
                var holeBoundary = VerticesBoundary.Hole(i);
                points.AddRange(CurveUtils.GetConvexPoints(holeBoundary.GetVertices(false)));
            }
            Graph = new Graph(points, segments);
        }

        public bool ConnectToSpaceGraph(RoomSideGraphicElement element)
        {
            return element.ConnectToSpaces(AllSpaces);
        }

        private List<Segment2d> GetSegments(BoundarySurface2d boundarySurface)
        {
            List<Segment2d> segments = new List<Segment2d>();
            // Only the curves of the offset outline are taken, each cast to Segment2d.
            boundarySurface.GetBoundarySurface2dCurves(true).ForEach(x => segments.Add(x as Segment2d));
            return segments;
        }

        public bool IsPointInside(Point2d pt)
        {
            return pt.IsPointInsideSurface(Boundary);
        }

        public BoundarySurface2d GetSpaceBoundary(Space space)
        {
            return space.GetSpaceBoundary().Offset(_offset + POINTANDSEGMENTOFFSET);
        }

        /// <summary>
        /// 根据寻路图获取路径
        /// </summary>
        /// <param name="startPoint">起始点</param>
        /// <param name="endPoint">终止点</param>
        /// <param name="paths">获取到的路径</param>
        /// <returns></returns>
        public bool Evaluate(Point2d startPoint, Point2d endPoint, out List<Point2d> paths)
        {
            paths = new List<Point2d>();
            // Start and end closer than 1e-06 give a one-point path.
            if (startPoint.IsAlmostEqualTo(endPoint, 1e-06))
            {
                paths.Add(startPoint);
                return true;
            }
             
            //如果两点连线不与边界线相交，直接返回两点
            Segment2d segment2d = new Segment2d(startPoint, endPoint);
            // A clear line of sight returns the two points without touching the graph.
            if (!Graph.IntersectWithBoundary(segment2d))
            {
                paths.Add(startPoint);
                paths.Add(endPoint);
                return true;
            }
            
            //两点添加到图中，获得顶点索引
            Graph.AddPoints(startPoint, endPoint,out int start,out int end);
            
            //查询路径
            var matrix = Graph.GetMatirx();
            // Returns false when Dijkstra finds no route between the two indices.
            if (!ShortestPath.Dijkstra(matrix, start, end, out var indices))
                return false;

            //根据路径获取点集
            paths = Graph.GetPath(indices);
            return true;
        }
        private bool IsIgnored(BoundarySurface2d surface,double area)
        {
            // True when the area is at most the threshold within 1e-06; with a threshold of 0.5, a
            // hole of area 0.4 is ignored.
            return surface.GetArea().IsNotGreater(area, 1e-06);
        }

        public bool IntersectWithBoundary(Segment2d seg)
        {
            return Graph.IntersectWithBoundary(seg);
        }

        /// <summary>
        /// 获取门的插入点
        /// </summary>
        /// <param name="door"></param>
        /// <returns></returns>
        public Point2d? GetDoorLocation(Door door)
        {
            // The stored location string is parsed into a point, and null comes back when parsing
            // yields no value.
            var location = door.StrLocation.ToPoint2d();
            if (!location.HasValue)
                return null;
            //源坐标在内部，直接返回
            if(IsPointInside(location.Value))
                return location.Value;

            //不在内部
            //找到边界线上离该点最近的点
            return location.Value.GetClosestPoint(VerticesBoundary, out double distance);
        }

        /// <summary>
        /// 获取不利影响的顶点
        /// 1.外轮廓的凸顶点
        /// 2.孔轮廓的凹顶点
        /// </summary>
        /// <param name="space"></param>
        /// <returns></returns>
        public List<Point2d> GetUnfavorableVertices(Space space)
        {
            // Uses the offset of the last CreateGraph call plus POINTANDSEGMENTOFFSET; before any
            // call, _offset is 0, so the room is offset by 0.001. The corners picked here are the
            // opposite kinds from the ones CreateGraph uses as graph vertices.
            BoundarySurface2d boundary =GetSpaceBoundary(space);
            List<Point2d> results = new List<Point2d>();
            results.AddRange(CurveUtils.GetConvexPoints(boundary.GetVertices(false)));
            for (int i = 0; i < boundary.NbHole(); i++)
            {
                var vertices = boundary.Hole(i).GetVertices(false);
                results.AddRange(CurveUtils.GetConcavePoints(vertices));
            }
            return results;
        }

        /// <summary>
        /// 获取开放楼梯间的入口线
        /// </summary>
        /// <param name="openStaircase"></param>
        /// <returns></returns>
        public Segment2d GetOpenStaircaseEntranceLine(Space openStaircase)
        {
            
            // Collects the boundaries the staircase shares with every other room in the group,
            // skipping the staircase itself by Id.
            List<ICurve2d> sharedBoundaries = new List<ICurve2d>();
            foreach (var space in AllSpaces)
            {
                if(space.Id == openStaircase.Id) continue;
                var shares = CheckUtils.GetSharedBoundaries(openStaircase, space);
                sharedBoundaries.AddRange(shares);
            }

            if(!sharedBoundaries.Any())
                return null;

            // Only the first shared boundary is used, cast to Segment2d.
            var seg = sharedBoundaries.First() as Segment2d;
            var start = seg.StartPoint;
            var end = seg.EndPoint;
            
            //查询对应的边界点
            var pt1 = start.GetClosestPoint(VerticesBoundary, out double distance);
            if(!pt1.HasValue)
                return null;
            
            var pt2 = end.GetClosestPoint(VerticesBoundary, out distance);
            if(!pt2.HasValue)
                return null;

            return new Segment2d(pt1.Value, pt2.Value);
        }
    }
}
