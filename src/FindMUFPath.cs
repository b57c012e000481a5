/*
 * Finds the worst-case evacuation path from one room on a storey: the longest of the shortest
 * paths that sample points in the room take to an evacuation door. The constructors keep only the
 * doors that a search out of the room reaches first, and cache their locations in
 * targetElementLocDic. GetOriginalEvacuationPath first rates the room's boundary vertices. For a
 * room without holes and with exactly two effective doors, it then tries points on the boundary.
 * Otherwise it tries a coarse grid, then a finer grid around the coarse points that beat the best
 * path so far, and keeps the longest result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 查找人员密集场所的最不利疏散路径
    /// 当找不到时,返回空
    /// </summary>
    internal class FindMUFPath : GetEvacuationPathBase
    {
        private readonly Space _room; //当前房间
        /// <summary>
        /// The full door list passed in, not the narrowed one. GetEffectiveDoor and IsEffectiveDoor
        /// test against this list.
        /// </summary>
        private readonly List<Door> _evacuationDoors;

        //疏散目标及其坐标
        private Dictionary<GraphicElement, Point2d> targetElementLocDic;

        /// <summary>
        /// Builds the room's storey graph through ModelGraph. The other constructor takes a graph
        /// that is already built. Both narrow the passed doors with FindEffectiveEvacuationDoors
        /// and map them to locations.
        /// </summary>
        public FindMUFPath(Space room, List<Door> evacuationDoors)
        {
            CheckUtils.Assert(room, nameof(FindMUFPath));
            // _storeyGraph must be set before GetSpaceGraph and FindEffectiveEvacuationDoors,
            // because both read it.
            var storeyGraph = ModelGraph.GetStoreyGraph(room.GetStorey());
            _storeyGraph = storeyGraph;
            _room = room;
            _evacuationDoors = evacuationDoors;
            // The search for effective doors starts from the room's own space graph.
            var spaceGraph = _storeyGraph.GetSpaceGraph(_room);
            var effectiveEvacuationDoors = FindEffectiveEvacuationDoors(spaceGraph, evacuationDoors);

            // targetElementLocDic belongs to this instance, so paths are computed against the
            // doors of this room.
            targetElementLocDic = _storeyGraph.
                GetGraphicElementLocationDictionary(effectiveEvacuationDoors.Select(x => x as GraphicElement).ToList());
        }

        //用于人员密集场所的单层房间
        public FindMUFPath(StoreyGraph graph, List<Door> evacuationDoors, Space room)
        {
            CheckUtils.Assert(room, nameof(FindMUFPath));
            _storeyGraph = graph;
            _room = room;

            _evacuationDoors = evacuationDoors;

            // Same narrowing as the first constructor, against the graph the caller supplied.
            var spaceGraph = _storeyGraph.GetSpaceGraph(_room);
            var effectiveEvacuationDoors = FindEffectiveEvacuationDoors(spaceGraph, evacuationDoors);

            targetElementLocDic = _storeyGraph.
                GetGraphicElementLocationDictionary(effectiveEvacuationDoors.Select(x => x as GraphicElement).ToList());
        }


        /// <summary>
        /// 查找有效的疏散门，用于求最不利疏散路径
        /// </summary>
        /// <param name="spaceGraph"></param>
        /// <param name="evacuationDoors"></param>
        /// <returns></returns>
        public List<Door> FindEffectiveEvacuationDoors(SpaceGraph spaceGraph, List<Door> evacuationDoors)
        {
            //评价过的空间集合
            var crossed = new List<SpaceGraph>();
            //查询过的门集合
            var checkeddoors= new List<Door>();
            // Fresh visited lists for each call, so earlier searches do not hide spaces or doors
            // from this one.
            return FindEvacuationDoors(spaceGraph, crossed, checkeddoors, evacuationDoors);
        }

        /// <summary>
        /// 查找可达疏散门，用于求最不利疏散路径
        /// </summary>
        /// <param name="startSpace"></param>
        /// <param name="ingoreSpaces"></param>
        /// <param name="ingoreDoors"></param>
        /// <param name="effectiveEvacuationDoors"></param>
        /// <returns></returns>
        public List<Door> FindEvacuationDoors(SpaceGraph startSpace,
            List<SpaceGraph> ingoreSpaces,
            List<Door> ingoreDoors,
            List<Door> effectiveEvacuationDoors)
        {
            // A depth-first search through the doors and spaces connected to startSpace. It stops
            // at any door whose Id is in effectiveEvacuationDoors and does not cross it, so only
            // the doors met first on each route are returned. ingoreSpaces and ingoreDoors are
            // shared across the whole recursion. Each door is therefore examined once, and each
            // space is entered once.
            var evacuationDoors = new List<Door>();

            // Marks the space before walking its doors, so that a door leading back here does not
            // recurse into it again.
            ingoreSpaces.Add(startSpace);
            foreach (var connectDoor in _storeyGraph.GetConnectDoor(startSpace))
            {
                if (ingoreDoors.Contains(connectDoor))
                    continue;
                ingoreDoors.Add(connectDoor);

                if (evacuationDoors.Contains(connectDoor))
                    continue;

                // Doors are matched by Id rather than by reference.
                if (effectiveEvacuationDoors.Any(x => x.Id == connectDoor.Id))
                {
                    evacuationDoors.Add(connectDoor);
                    continue;
                }

                // A door that is not a target leads into the spaces on its other side. Each space
                // not yet visited is searched, and whatever it finds is appended.
                foreach (var spaceGraph in _storeyGraph.GetConnectSpaceGraph(connectDoor))
                {
                    if (ingoreSpaces.Contains(spaceGraph))
                        continue;
                    var temp = FindEvacuationDoors(spaceGraph, ingoreSpaces, ingoreDoors, effectiveEvacuationDoors);
                    evacuationDoors.AddRange(temp);
                }
            }
            return evacuationDoors;
        }

        //获取有效的直通室外门
        private List<Door> GetEffectiveDoor(SpaceGraph spaceGraph)
        {
            // Keeps the doors that can lead out of the space and that also pass IsEffectiveDoor,
            // which rejects a route that passes back through this space.
            var effectiveDoors = new List<Door>();
            var reachableDoors = GetReachableDoorForEvacuate(spaceGraph, _evacuationDoors);
            foreach (var door in reachableDoors)
            {
                //门是否是有效疏散门
                if (IsEffectiveDoor(spaceGraph, door))
                    effectiveDoors.Add(door);
            }
            return effectiveDoors;
        }

        //获取空间可达的直通室外门
        public List<Door> GetReachableDoorForEvacuate(SpaceGraph spaceGraph, List<Door> evacuationDoors)
        {
            // A connected door counts as reachable when it is an evacuation door itself, or when
            // any space behind it can reach one through IsSpaceGraphCanReachEvacuate. crossedSpace
            // holds only the start space, so the search never comes back through it.
            var reachableDoors = new List<Door>();
            var crossedSpace = new List<SpaceGraph> { spaceGraph };

            //找门,然后判断能否到达
            //1.找出直接相连的门
            var connectedDoors = _storeyGraph.GetConnectDoor(spaceGraph);
            foreach (var connectedDoor in connectedDoors)
            {
                //是直通室外门
                if (evacuationDoors.Any(x => x.Id == connectedDoor.Id))
                {
                    reachableDoors.Add(connectedDoor);
                    continue;
                }
                foreach (var connectedSpace in _storeyGraph.GetConnectSpaceGraph(connectedDoor))
                {
                    if (crossedSpace.Contains(connectedSpace))
                        continue;
                    if (IsSpaceGraphCanReachEvacuate(connectedSpace, crossedSpace, evacuationDoors))
                    {
                        reachableDoors.Add(connectedDoor);
                        // One space behind the door that reaches an exit is enough, and the door
                        // is added once.
                        break;
                    }
                }
            }
            return reachableDoors;
        }

        //空间能否到达直通室外门
        private bool IsSpaceGraphCanReachEvacuate(SpaceGraph startSpace,
            List<SpaceGraph> ingoreSpaces,
            List<Door> evacuationDoors)
        {
            //直接连接直通室外的门，可以到达
            if (evacuationDoors.Any(x => startSpace.ConnectToSpaceGraph(x)))
                return true;

            // Each branch of this recursion gets its own copy of the excluded spaces plus
            // startSpace. A space blocked on one branch can still be tried on another, and the
            // search returns true at the first branch that succeeds.
            foreach (var spaceGraph in _storeyGraph.GetConnectSpaceGraph(startSpace))
            {
                if (ingoreSpaces.Contains(spaceGraph))
                    continue;
                var newList = new List<SpaceGraph>();
                newList.AddRange(ingoreSpaces);
                newList.Add(startSpace);
                if (IsSpaceGraphCanReachEvacuate(spaceGraph, newList, evacuationDoors))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 最不利疏散路径
        /// </summary>
        /// <returns></returns>
        protected override EvacuationPath? GetOriginalEvacuationPath()
        {
            // Returns null when there are no target doors, the room has no space graph, no door is
            // effective, or a boundary vertex has no path.
            EvacuationPath? unfavorableEvacuationPath = null;
            if (!targetElementLocDic.Any())
                return unfavorableEvacuationPath;

            var roomSpaceGraph = _storeyGraph.GetSpaceGraph(_room);
            if (roomSpaceGraph == null)
                return unfavorableEvacuationPath;
            var effectiveDoors = GetEffectiveDoor(roomSpaceGraph);
            if (!effectiveDoors.Any())
                return unfavorableEvacuationPath;
            // Boundary vertices are rated first. Their longest nearest-door path is the baseline
            // that the later steps must beat.
            var verticesOnBoundary = roomSpaceGraph.GetUnfavorableVertices(_room);
            //先评价顶点，再考虑中间分割点
            if (!EvaluateEvacuationPath(verticesOnBoundary, targetElementLocDic, out var vEvacuationPath))
                return unfavorableEvacuationPath;
            unfavorableEvacuationPath = vEvacuationPath;

            if (!roomSpaceGraph.InnerBoundaries.Any())//无开孔
            {
                //直通室外门数量小于2
                if (effectiveDoors.Count < 2)
                    return unfavorableEvacuationPath;
                // With exactly two doors and no holes, candidates are points on the boundary that
                // are split between the two doors. If that check fails, control falls through to
                // the grid method below.
                if (effectiveDoors.Count == 2 &&
                    Check2EvacPathSpaceGraph(effectiveDoors, roomSpaceGraph, targetElementLocDic, out var mPath))
                {
                    // 取两路径长度的较大值
                    if (mPath > unfavorableEvacuationPath)
                        unfavorableEvacuationPath = mPath;

                    return unfavorableEvacuationPath;
                }
            }

            //获取房间边界
            var roomBoundary = roomSpaceGraph.GetSpaceBoundary(_room);
            //计算外接矩形
            var oMBB = GraphGrid.GetSpaceBoundaryOMBB(roomBoundary);

            //计算网格
            var dividePts = GraphGrid.GetGridLength(oMBB);
            // Coarse grid inside the room boundary, built from the room's oriented bounding box
            // and the two values returned by GetGridLength.
            var gridPts = GraphGrid.GetGridPts(oMBB.GetEdges(), roomBoundary, dividePts[0], dividePts[1]);
            if (EvaluateEvacuationPaths(gridPts, targetElementLocDic, out var pEvacuationPaths))
            {
                //获取距离大于当前距离的网格点
                var gridPtsGreaterThanUnpath = pEvacuationPaths.FindAll(x => x > unfavorableEvacuationPath).
                    Select(x => x.Path.First()).ToList();

                //加入网格
                var evacuationPoints = new List<Point2d>();
                foreach (var curPt in gridPtsGreaterThanUnpath)
                {
                    var curRange = GraphGrid.GetDetailRange(curPt, oMBB.UAxis, oMBB.VAxis, dividePts[0], dividePts[1]);
                    // The finer pass uses one tenth of the coarse values, only in the range around
                    // each chosen point.
                    var curPts = GraphGrid.GetGridPts(curRange, roomBoundary, dividePts[0] / 10, dividePts[1] / 10);
                    evacuationPoints.AddRange(curPts);
                }

                //根据细分的点再次计算最不利疏散路径
                if (evacuationPoints.Any() &&
                    EvaluateEvacuationPath(evacuationPoints, targetElementLocDic, out var rEvacuationPath) &&
                    rEvacuationPath > unfavorableEvacuationPath)
                    unfavorableEvacuationPath = rEvacuationPath;
            }

            return unfavorableEvacuationPath;
        }

        /// <summary>
        /// 计算所有点中最大的疏散路径
        /// </summary>
        /// <param name="checkPts"></param>
        /// <param name="evacDoorLocsDic"></param>
        /// <param name="closestPath"></param>
        /// <returns></returns>
        private bool EvaluateEvacuationPath(List<Point2d> checkPts,
            Dictionary<GraphicElement, Point2d> evacDoorLocsDic,
            out EvacuationPath? closestPath)
        {
            // Each point's own path is its nearest-door path, and the result is the largest of
            // these, compared with EvacuationPath's > operator. If any one point has no path, the
            // whole call fails. An empty list also fails, because closestPath stays null.
            closestPath = null;
            foreach (var point in checkPts)
            {
                if (!EvaluateEvacuationPath(point, evacDoorLocsDic, out var currentPath))
                    return false;
                if (!closestPath.HasValue || currentPath > closestPath)
                    closestPath = currentPath;
            }
            return closestPath.HasValue;
        }

        //计算多个点到疏散门的最大疏散路径
        private bool EvaluateEvacuationPaths(List<Point2d> checkPts,
            Dictionary<GraphicElement, Point2d> evacDoorLocsDic,
            out List<EvacuationPath> closestPaths)
        {
            // Records a point's path only when its distance beats the running maximum, so the list
            // grows in strictly increasing distance. For distances 5, 3, 8 the list holds the
            // paths of 5 and 8. Points whose distance is zero or less are never kept.
            closestPaths = new List<EvacuationPath>();
            var maxDistance = 0d;

            //计算每个点到门之间的距离,并保存
            foreach (var point in checkPts)
            {
                if (!EvaluateEvacuationPath(point, evacDoorLocsDic, out var currentPath))
                    return false;
                var dist = currentPath.Value.Dist;
                if (!(dist > maxDistance))
                    continue;
                maxDistance = dist;
                closestPaths.Add(currentPath.Value);
            }
            return closestPaths.Any();
        }

        //计算点到疏散门的最近疏散路径
        public bool EvaluateEvacuationPath(Point2d checkPt,
            Dictionary<GraphicElement, Point2d> evacDoorLocsDic,
            out EvacuationPath? closestPath)
        {
            // Tries every target location through _storeyGraph.Evaluate and skips those with no
            // route. It keeps the shortest route, measured by IDBGeometryUtils.CalculateDistance.
            // On a tie the first one found stays, because the test uses <=.
            closestPath = null;
            foreach (var kvp in evacDoorLocsDic)
            {
                if (!_storeyGraph.Evaluate(checkPt, kvp.Value, out var points))
                    continue;
                var currentDist = IDBGeometryUtils.CalculateDistance(points);

                //当前距离不比找到的最近的近,继续
                if (closestPath != null && (closestPath.Value).Dist <= currentDist)
                    continue;
                closestPath = new EvacuationPath(_room, kvp.Key, currentDist, points);
            }
            return closestPath != null;
        }

        private bool Check2EvacPathSpaceGraph(List<Door> doors,
            SpaceGraph spaceGraph,
            Dictionary<GraphicElement, Point2d> evacDoorLocsDic,
            out EvacuationPath? midSplitPtPath)
        {
            // Computes the paths from both door positions and takes delta, their distance
            // difference. It then looks on every boundary segment for points where the
            // straight-line distances to the two door positions differ by that delta. A candidate
            // whose straight segment to either door crosses the boundary makes the whole check
            // fail.
            midSplitPtPath = null;
            var effectiveDoors = doors;
            var point1 = _storeyGraph.GetDoorLocationOnSpaceGraph(effectiveDoors[0], spaceGraph).Value;
            if (!EvaluateEvacuationPath(point1, evacDoorLocsDic, out var evac1))
                return false;
            var point2 = _storeyGraph.GetDoorLocationOnSpaceGraph(effectiveDoors[1], spaceGraph).Value;
            if (!EvaluateEvacuationPath(point2, evacDoorLocsDic, out var evac2))
                return false;

            // Sign matters: delta is the second door's distance minus the first's.
            var delta = evac2.Value.Dist - evac1.Value.Dist;
            var midSplitPts = new List<Point2d>();

            foreach (var curve in spaceGraph.VerticesBoundary.GetBoundarySurface2dCurves(false))
            {
                midSplitPts.AddRange(GetRoomBoundaryMidSplitPoints((curve as Segment2d), delta, point1, point2));
            }

            //判断线段和边界是否相交
            var midSplitList = new List<Point2d>();
            foreach (var midSplitPt in midSplitPts)
            {
                //去掉共点的情况
                if (midSplitPt.IsAlmostEqualTo(point1, 1E-06) || midSplitPt.IsAlmostEqualTo(point2, 1E-6))
                    continue;
                var split1 = new Segment2d(midSplitPt, point1);
                //与空间边界相交，则说明不能去到边界分割点
                if (spaceGraph.IntersectWithBoundary(split1))
                    return false;
                var split2 = new Segment2d(midSplitPt, point2);
                //与空间边界相交，则说明不能去到边界分割点
                if (spaceGraph.IntersectWithBoundary(split2))
                    return false;
                midSplitList.Add(midSplitPt);
            }
            // The result is the longest nearest-door path among the accepted candidates. If none
            // is accepted, this returns false.
            return EvaluateEvacuationPath(midSplitList, evacDoorLocsDic, out midSplitPtPath);
        }

        private bool IsEffectiveDoor(SpaceGraph spaceGraph, Door door)
        {
            // A listed evacuation door is effective at once. Any other door is effective when its
            // shortest path to the listed doors exists and no point after its start lies inside
            // this space, meaning the route does not pass back through the room.
            if (_evacuationDoors.Any(x => x.Id == door.Id))
                return true;
            var calculateMinDistance = new CalculateMinDistance(_storeyGraph, door,
                _evacuationDoors.ConvertAll(x => x as GraphicElement), false);
            var oriPath = calculateMinDistance.GetEvacuationPath(DoorLocation.VertexPoint);
            if (oriPath == null)
                return false;
            var point = oriPath.Value.Path;

            for (int i = 1; i < point.Count; i++)
            {
                var checkPt = point[i];
                if (spaceGraph.IsPointInside(checkPt))
                    return false;
            }
            return true;
        }

        private static List<Point2d> GetRoomBoundaryMidSplitPoints(Segment2d seg2d,
            double delta,
            Point2d doorLoc1,
            Point2d doorLoc2)
        {
            // Solves for a point P on the segment's line with |P−doorLoc1|² − |P−doorLoc2|² −
            // delta² = 2·delta·|P−doorLoc2|. Squaring both sides gives the quadratic C·t² + D·t +
            // E = 0, in y for a vertical segment and in x otherwise. Because of the squaring,
            // roots of the relation with the opposite sign can also appear. Each root is kept only
            // if it lies on the segment.
            var midSplitPts = new List<Point2d>();
            var x1 = doorLoc1.X;
            var y1 = doorLoc1.Y;
            var x2 = doorLoc2.X;
            var y2 = doorLoc2.Y;

            var x11 = seg2d.StartPoint.X;
            var y11 = seg2d.StartPoint.Y;
            var x22 = seg2d.EndPoint.X;
            var y22 = seg2d.EndPoint.Y;
            double c1, c2, A, B, C, D, E;
            // Segments with near-equal x are treated as vertical and solved in y, which avoids
            // dividing by zero in the slope.
            var isVertical = x11.IsEqual(x22, 1e-06);

            var delta2 = delta.Square();

            if (isVertical)
            {
                c1 = 0;
                c2 = 0;
                A = 2 * (y2 - y1);
                B = y1.Square() - y2.Square() + (x11 - x1).Square() - (x11 - x2).Square() - delta2;
                C = A.Square() - 4 * delta2;
                D = 2 * A * B + 8 * delta2 * y2;
                E = B.Square() - 4 * delta2 * (y2.Square() + (x11 - x2).Square());
            }
            else
            {
                // c1 is the slope and c2 the intercept of the segment's line, y = c1·x + c2.
                c1 = (y11 - y22) / (x11 - x22);
                c2 = (x11 * y22 - x22 * y11) / (x11 - x22);
                A = 2 * (x2 - x1 + c1 * (y2 - y1));
                B = x1.Square() + y1.Square() - x2.Square() - y2.Square() + 2 * c2 * (y2 - y1) - delta2;
                C = A.Square() - 4 * delta2 * (1 + c1.Square());
                D = 2 * A * B - 8 * delta2 * (-x2 + c1 * (c2 - y2));
                E = B.Square() - 4 * delta2 * (x2.Square() + (c2 - y2).Square());
            }

            // With C near zero the equation is linear, and its single root is −E/D.
            if (C.IsEqual(0, 1e-06))
            {
                if (GetMidSplitPoint(-E / D, c1, c2, x11, seg2d, isVertical, out var point))
                    midSplitPts.Add(point.Value);
            }
            else
            {
                // Dividing by C gives t² + F·t + G = 0, so the roots are −F/2 ± √H with H = F²/4 −
                // G. For example, with the segment (0,0)–(10,0), doors at (0,5) and (10,5), and
                // delta 0: A=20, B=−100, C=400, D=−4000, E=10000. Then F=−10, G=25 and H=0, giving
                // the single point (5,0), which is equidistant from both doors.
                var F = D / C;
                var G = E / C;
                var H = F.Square() / 4 - G;
                if (H.IsGreater(0, 1e-06))
                {
                    if (GetMidSplitPoint(Math.Sqrt(H) - F / 2, c1, c2, x11, seg2d, isVertical, out var point1))
                        midSplitPts.Add(point1.Value);
                    if (GetMidSplitPoint(-Math.Sqrt(H) - F / 2, c1, c2, x11, seg2d, isVertical, out var point2))
                        midSplitPts.Add(point2.Value);
                }
                else if (H.IsEqual(0, 1e-06))
                {
                    var ptX = x11;
                    double ptY;
                    if (isVertical)
                        ptY = -E / D;
                    else
                    {
                        ptX = -F / 2;
                        ptY = c1 * ptX + c2;
                    }
                    if (GetPointIfOnSegment(ptX, ptY, seg2d, out var point))
                        midSplitPts.Add(point.Value);
                }
            }

            return midSplitPts;
        }

        private static bool GetMidSplitPoint(double value,
            double c1,
            double c2,
            double a1,
            Segment2d seg2d,
            bool isVertical,
            out Point2d? point)
        {
            // a1 supplies the x of a vertical segment, and the root is its y. Otherwise the root
            // is x, and y follows from the line.
            double ptX = a1, ptY;
            if (isVertical)
                ptY = value;
            else
            {
                ptX = value;
                ptY = c1 * ptX + c2;
            }
            return GetPointIfOnSegment(ptX, ptY, seg2d, out point);
        }

        private static bool GetPointIfOnSegment(double ptX, double ptY, Segment2d seg2d, out Point2d? point)
        {
            point = null;
            var pt = new Point2d(ptX, ptY);
            // Keeps the point only when it lies on the segment within 1e-06, so roots on the
            // extended line are discarded.
            if (!pt.IsPointOnSegment(seg2d, 1e-06))
                return false;
            point = pt;
            return true;
        }
    }
}
