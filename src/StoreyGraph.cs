/*
 * Builds a navigation graph for one storey, where each door is a node and each edge is the walking
 * path between two doors inside a shared space, then answers shortest-path queries between
 * arbitrary points. The constructors only group rooms into SpaceGraph objects and record the
 * doors. CreateGraph must run before any index, location or path query, because it builds the door
 * and space index tables, the door-by-space matrices and the GraphMap. Evaluate copies that graph,
 * adds temporary start and end nodes when the points are not on a door, and runs Dijkstra over the
 * copy so the stored graph is never changed by a query.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 楼层中的图，以Door和Space为节点，以Door距离为边进行有向图建模
    /// </summary>
    public class StoreyGraph : GlobalDataFilter
    {
        /// <summary>
        /// 房间Id到所属空间图的映射
        /// </summary>
        private Dictionary<long, SpaceGraph> SpaceGraphDic;

        /// <summary>
        /// 连通矩阵，行表示门，列表示空间
        /// </summary>
        private bool[,] _connectivityMap;

        /// <summary>
        /// 存储边界表示
        /// </summary>
        private Point2d?[,] _doorLocationMap;

        /// <summary>
        /// 存储门的边界（0度朝向门的左右端点，门的朝向影响点的位置）
        /// </summary>  
        private List<Point2d>[,] _doorVectexLocationMap;

        /// <summary>
        /// 图
        /// </summary>
        public GraphMap<Point2d> GraphMap;

        /// <summary>
        /// 记录Door的顺序
        /// </summary>
        private Dictionary<long, int> DoorIndices;

        /// <summary>
        /// 记录SpaceGraph的顺序
        /// </summary>
        private Dictionary<long, int> SpaceGraphIndices;

        /// <summary>
        /// Set by CreateGraph; AddNode adds it to every edge from a temporary start or end node to
        /// a door.
        /// </summary>
        private double _offset;

        public List<SpaceGraph> SpaceGraphs { get; set; }
        public List<Door> Doors { get; set; }

        /// <summary>
        /// 带参构造
        /// </summary>
        /// <param name="roomGroups"></param>
        /// <param name="allDoors"></param>
        public StoreyGraph(List<RoomGroup> roomGroups, List<Door> allDoors)
        {
            // 初始化节点
            Init(roomGroups, allDoors);
        }

        /// <summary>
        /// Each room group becomes one SpaceGraph built around its largest room, and every room in
        /// the group maps to that shared SpaceGraph.
        /// </summary>
        private void Init(List<RoomGroup> roomGroups, List<Door> allDoors)
        {
            // The list order of Doors fixes the row indices used later in CreateGraph, so Doors
            // should not be reordered after the graph is built.
            Doors = allDoors;
            var spaces = _data.GetRooms();

            SpaceGraphs = new List<SpaceGraph>();
            SpaceGraphDic = new Dictionary<long, SpaceGraph>();
            foreach (var roomGroup in roomGroups)
            {
                var rooms = roomGroup.GetAllRooms(spaces);

                // First throws on an empty sequence, so every room group must resolve to at least
                // one room.
                var mainRoom = rooms.First();
                var maxAreaRoom = mainRoom.Area;
                foreach (var room in rooms)
                {
                    // Strict comparison, so on equal areas the earlier room stays the main room.
                    if (room.Area > maxAreaRoom)
                    {
                        maxAreaRoom = room.Area;
                        mainRoom = room;
                    }
                }

                // Elevators and rooms over 5000 in area get weight 1e6, for example a 6000-area
                // hall; all other spaces get 0.
                var weight = mainRoom.Is(SpaceCategory.Elevator) || mainRoom.Area > 5000 ? 1e6 : 0;
                var spaceGraph = new SpaceGraph(mainRoom, weight);
                SpaceGraphs.Add(spaceGraph);
                foreach (var room in rooms)
                {
                    // Dictionary.Add throws on a duplicate key, so a room id may belong to only
                    // one group.
                    SpaceGraphDic.Add(room.Id, spaceGraph);
                }
            }
        }

        /// <summary>
        /// 使用空间图节点，获取相邻连通的节点
        /// </summary>
        /// <param name="spaceGraph"></param>
        /// <returns></returns>
        public List<SpaceGraph> GetConnectSpaceGraph(SpaceGraph spaceGraph)
        {
            // Collects the spaces reachable through one door, excluding the starting space itself
            // and any space already listed.
            var spaceGraphs = new List<SpaceGraph>();

            var doors = GetConnectDoor(spaceGraph);
            foreach (var door in doors)
            {
                var connectSpaceGraphs = GetConnectSpaceGraph(door);
                foreach (var connectSpaceGraph in connectSpaceGraphs)
                {
                    if (spaceGraphs.Contains(connectSpaceGraph) || connectSpaceGraph.MainId == spaceGraph.MainId)
                    {
                        continue;
                    }

                    spaceGraphs.Add(connectSpaceGraph);
                }
            }

            return spaceGraphs;
        }

        /// <summary>
        /// 使用门获取相邻连通的空间
        /// </summary>
        /// <param name="door"></param>
        /// <returns></returns>
        public List<SpaceGraph> GetConnectSpaceGraph(Door door)
        {
            // Reads the connectivity column for this door's row, so it depends on CreateGraph
            // having filled _connectivityMap and DoorIndices.
            var spaceGraphs = new List<SpaceGraph>();

            var doorIndex = GetDoorIndex(door);

            for (int j = 0; j < SpaceGraphs.Count; j++)
            {
                var spaceGraph = SpaceGraphs[j];
                if (_connectivityMap[doorIndex, j])
                {
                    spaceGraphs.Add(spaceGraph);
                }
            }

            return spaceGraphs;
        }

        public List<Door> GetConnectDoor(SpaceGraph spaceGraph)
        {
            // Scans every door on the storey, so the cost grows with the door count for each call.
            return Doors.FindAll(x => spaceGraph.ConnectToSpaceGraph(x));
        }

        /// <summary>
        /// Loads the storey's room groups by StoreyId and its doors through StoreyUtils.IsOnStorey,
        /// then runs the same Init as the other constructor.
        /// </summary>
        public StoreyGraph(Storey storey)
        {
            // 初始化节点
            var roomGroups = _data.Get<RoomGroup>().FindAll(x => x.StoreyId == storey.Id);
            var allDoor = _data.Get<Door>().FindAll(x => StoreyUtils.IsOnStorey(x, storey));
            Init(roomGroups, allDoor);
        }

        public int GetDoorIndex(Door door)
        {
            return GetDoorIndex(door.Id);
        }

        public int GetDoorIndex(long doorId)
        {
            // The indexer throws KeyNotFoundException for a door that was not in Doors when
            // CreateGraph ran.
            return DoorIndices[doorId];
        }

        public int GetSpaceGraphIndex(SpaceGraph spaceGraph)
        {
            return SpaceGraphIndices[spaceGraph.MainId];
        }

        public SpaceGraph GetSpaceGraph(Space space)
        {
            // Returns null for a space that is not in any room group, instead of throwing.
            SpaceGraphDic.TryGetValue(space.Id, out var result);
            return result;
        }

        /// <summary>
        /// 创建图
        /// </summary>
        /// <param name="offset"></param>
        public void CreateGraph(double offset)
        {
            _offset = offset;

            // Recreated on each call, so calling CreateGraph again rebuilds every index and matrix
            // from the current Doors and SpaceGraphs.
            DoorIndices = new Dictionary<long, int>();
            SpaceGraphIndices = new Dictionary<long, int>();

            var doorCount = Doors.Count;
            var spaceGraphCount = SpaceGraphs.Count;

            for (int i = 0; i < doorCount; i++)
            {
                DoorIndices[Doors[i].Id] = i;
            }

            for (int i = 0; i < spaceGraphCount; i++)
            {
                SpaceGraphIndices[SpaceGraphs[i].MainId] = i;
            }

            // Rows are doors and columns are space graphs, for example 12 doors and 5 spaces give
            // 12×5 cells, all false or null until filled below.
            _connectivityMap = new bool[doorCount, spaceGraphCount];

            _doorLocationMap = new Point2d?[doorCount, spaceGraphCount];
            _doorVectexLocationMap = new List<Point2d>[doorCount, spaceGraphCount];

            // Sized to the door count only; Evaluate later copies it with room for two extra
            // nodes.
            GraphMap = new GraphMap<Point2d>(doorCount);

            // 初始化图
            foreach (var spaceGraph in SpaceGraphs)
            {
                var spaceGraphIndex = GetSpaceGraphIndex(spaceGraph);

                // 初始化锚点
                spaceGraph.CreateGraph(offset);
                var doors = GetConnectDoor(spaceGraph);

                // 计算门朝向和位置
                for (int i = 0; i < doors.Count; i++)
                {
                    var door = doors[i];
                    var doorIndex = GetDoorIndex(door);

                    // 保存door与spaceGraph相邻信息
                    _connectivityMap[doorIndex, spaceGraphIndex] = true;

                    // 计算边界与spaceGraph交点，作为门的吸附点
                    var pt1 = InitializeDoorLocationOnSpaceGraph(doorIndex, spaceGraphIndex);
                    // 某些房间的边界可能不满足要求（至少2个点）
                    if (!pt1.HasValue)
                        continue;

                    InitializeDoorVertexLocationOnSpaceGraph(doorIndex, spaceGraphIndex);

                    // 建图
                    for (int j = i; j < doors.Count; j++)
                    {
                        var door2 = doors[j];
                        var doorIndex2 = GetDoorIndex(door2);
                        var pt2 = InitializeDoorLocationOnSpaceGraph(doorIndex2, spaceGraphIndex);
                        if (!pt2.HasValue)
                            continue;

                        InitializeDoorVertexLocationOnSpaceGraph(doorIndex2, spaceGraphIndex);

                        // An edge is added only when the space can find a path between the two
                        // door points; its weight is the length of that path.
                        if (spaceGraph.Evaluate(pt1.Value, pt2.Value, out var path))
                        {
                            var distance = path.CalculateDistance();
                            GraphMap.SetEdgeMap(doorIndex, doorIndex2, distance);
                            GraphMap.SetPathMap(doorIndex, doorIndex2, path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 在门与空间图的连通矩阵中，设置门与空间的位置
        /// 门的位置为门中心点经由地图节点边界投影得到的交点
        /// </summary>
        /// <param name="doorIndex"></param>
        /// <param name="spaceGraphIndex"></param>
        private Point2d? InitializeDoorLocationOnSpaceGraph(int doorIndex, int spaceGraphIndex)
        {
            var spaceGraph = SpaceGraphs[spaceGraphIndex];
            var door = Doors[doorIndex];

            // Stored even when null, so later readers treat a null cell as a door with no location
            // in that space.
            var ptO = spaceGraph.GetDoorLocation(door);

            _doorLocationMap[doorIndex, spaceGraphIndex] = ptO;

            return ptO;
        }

        /// <summary>
        /// 在门与空间图的连通矩阵中，设置门在空间中的两个端点位置
        /// 端点由门的位置沿门朝向的法向偏移半个门宽得到
        /// </summary>
        /// <param name="doorIndex"></param>
        /// <param name="spaceGraphIndex"></param>
        private List<Point2d> InitializeDoorVertexLocationOnSpaceGraph(int doorIndex, int spaceGraphIndex)
        {
            // Reads _doorLocationMap, so InitializeDoorLocationOnSpaceGraph must run first for the
            // same cell.
            var door = Doors[doorIndex];

            var doorVectexLocations = new List<Point2d>();
            var facingOrientationVector = door.FacingOrientation.ToVector2d();
            if (facingOrientationVector != null)
            {
                // The two end points lie along the normal to the facing direction, so they sit
                // across the opening rather than in front of it.
                var vector = facingOrientationVector.Value.GetNormal();
                var doorLocation = _doorLocationMap[doorIndex, spaceGraphIndex];

                if (doorLocation != null)
                {
                    // With a door width of 900, each point is the location moved by the normal
                    // times 450, one in each direction.
                    var point1 = doorLocation.Value.Translated(vector * (-door.Width) / 2.0);
                    var point2 = doorLocation.Value.Translated(vector * (door.Width) / 2.0);

                    doorVectexLocations.Add(point1);
                    doorVectexLocations.Add(point2);
                }
            }

            // An empty list is stored when the facing orientation or the location is missing, so
            // readers get an empty list rather than null for such cells.
            _doorVectexLocationMap[doorIndex, spaceGraphIndex] = doorVectexLocations;

            return doorVectexLocations;
        }

        /// <summary>
        /// 计算楼层内任意两点之间的距离
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public bool Evaluate(Point2d start, Point2d end, out List<Point2d> paths)
        {
            paths = new List<Point2d>();

            // Points within 1e-6 of each other count as the same point and give a one-point path.
            if (start.IsAlmostEqualTo(end, 1e-6))
            {
                paths.Add(start); return true;
            }

            // Points outside every space graph make the query fail.
            var spaceGraphStart = GetSpaceGraphOfPoint2d(start);
            if (spaceGraphStart == null)
            {
                return false;
            }

            var spaceGraphEnd = GetSpaceGraphOfPoint2d(end);
            if (spaceGraphEnd == null)
            {
                return false;
            }

            // Both points in the same space are answered by that space alone, without the door
            // graph.
            if (spaceGraphStart.MainId == spaceGraphEnd.MainId)
            {
                return spaceGraphStart.Evaluate(start, end, out paths);
            }

            var nodeCount = GraphMap.Size; // 这里为每个门的编号，需要保证门编号从0开始，并且连续
            // With 10 doors, the copy has 12 nodes: index 10 is the start and index 11 is the end.
            var graphMap = GraphMap.CopyGraphMap(nodeCount + 2); // 申请两个额外的节点
            var startIndex = nodeCount;

            // A point that coincides with a door location reuses that door's node, and no extra
            // node or edges are added.
            var doorFromStart = GetDoorFromPoint(start, out _);
            if (doorFromStart != null)
            {
                startIndex = GetDoorIndex(doorFromStart);
            }
            else
            {
                AddNode(graphMap, start, spaceGraphStart, startIndex);
            }

            var endIndex = nodeCount + 1;
            var doorFromEnd = GetDoorFromPoint(end, out _);

            if (doorFromEnd != null)
            {
                endIndex = GetDoorIndex(doorFromEnd);
            }
            else
            {
                AddNode(graphMap, end, spaceGraphEnd, endIndex);
            }

            //使用最短路径算法
            if (!ShortestPath.Dijkstra(graphMap.EdgeMap, startIndex, endIndex, out var indexPaths))
            {
                return false;
            }

            paths = graphMap.GetPath(indexPaths);

            var distance = paths.CalculateDistance();
            // When the stored edge between the two indices is shorter than the Dijkstra route, the
            // stored path for that pair is returned instead.
            if (graphMap.EdgeMap[startIndex, endIndex] < distance)
            {
                paths = graphMap.PathMap[startIndex, endIndex];
            }

            return true;
        }

        /// <summary>
        /// Returns the first space in list order that contains the point, so overlapping spaces
        /// resolve to the earlier one.
        /// </summary>
        private SpaceGraph GetSpaceGraphOfPoint2d(Point2d pt)
        {
            foreach (var spaceGraph in SpaceGraphs)
            {
                if (spaceGraph.IsPointInside(pt))
                {
                    return spaceGraph;
                }
            }

            return null;
        }

        private void AddNode(GraphMap<Point2d> graphMap, Point2d pt, SpaceGraph spaceGraph, int nodeIndex)
        {
            // Links the temporary node only to doors with a location in the space that contains
            // the point.
            var spaceGraphIndex = GetSpaceGraphIndex(spaceGraph);
            for (int i = 0; i < Doors.Count; i++)
            {
                var pt2 = _doorLocationMap[i, spaceGraphIndex];
                if (pt2 != null && spaceGraph.Evaluate(pt, pt2.Value, out var path))
                {
                    // Example: with offset 50 and a path length of 300, the edge weight is 350.
                    var distance = _offset + path.CalculateDistance();
                    graphMap.SetEdgeMap(nodeIndex, i, distance);
                    graphMap.SetPathMap(nodeIndex, i, path);
                }
            }
        }

        /// <summary>
        /// 获取指定空间图内的指定门的位置
        /// </summary>
        /// <param name="door"></param>
        /// <param name="spaceGraph"></param>
        /// <returns></returns>
        public Point2d? GetDoorLocationOnSpaceGraph(Door door, SpaceGraph spaceGraph)
        {
            var spaceGraphIndex = GetSpaceGraphIndex(spaceGraph);
            var doorIndex = GetDoorIndex(door);

            // Null when the door does not touch this space or its location could not be computed.
            return _doorLocationMap[doorIndex, spaceGraphIndex];
        }

        /// <summary>
        /// 获取指定空间图内的指定门的边界
        /// </summary>
        /// <param name="door"></param>
        /// <param name="spaceGraph"></param>
        /// <returns></returns>
        public List<Point2d> GetDoorVertexLocationOnSpaceGraph(Door door, SpaceGraph spaceGraph)
        {
            var spaceGraphIndex = GetSpaceGraphIndex(spaceGraph);
            var doorIndex = GetDoorIndex(door);

            return _doorVectexLocationMap[doorIndex, spaceGraphIndex];
        }

        /// <summary>
        /// 获取构件位置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        public Point2d? GetGraphicElementLocation<T>(T element)
            where T : GraphicElement
        {
            Point2d? point;
            {
                // Doors use their stored location; every other element uses the centre of its
                // bounding box, and an element with no bounding box has no location.
                switch (element)
                {
                    case Door door:
                        point = door.StrLocation.ToPoint2d();
                        break;
                    default:
                        // 后平台层应禁止使用staircase类型属性面板，因此，当前并不存在具有表面的楼梯构件
                        var rect = element.GetBoundingBox();
                        if (rect == null)
                            return null;
                        point = rect.Center.To2d();
                        break;
                }
            }

            if (point == null)
            {
                return null;
            }

            var distance = double.MaxValue;

            Point2d? ptResult = null;
            foreach (var spaceGraph in SpaceGraphs)
            {
                // A point inside any space is returned unchanged, even if a closer boundary point
                // was already found in an earlier space.
                if (spaceGraph.IsPointInside(point.Value))
                {
                    return point.Value;
                }

                // Otherwise the result is the nearest point on any space boundary, kept across all
                // spaces by the smallest distance.
                var pt = point.Value.GetClosestPoint(spaceGraph.VerticesBoundary, out var dis);
                if (pt != null && dis < distance)
                {
                    distance = dis;
                    ptResult = pt;
                }
            }

            return ptResult;
        }

        public Dictionary<T, Point2d> GetGraphicElementLocationDictionary<T>(List<T> graphicElements) where T : GraphicElement
        {
            var dict = new Dictionary<T, Point2d>();
            foreach (var graphicElement in graphicElements)
            {
                var pt = GetGraphicElementLocation(graphicElement);
                // Elements with no location are skipped, and a repeated element keeps its first
                // entry.
                if (pt != null && !dict.ContainsKey(graphicElement))
                {
                    dict.Add(graphicElement, pt.Value);
                }
            }

            return dict;
        }

        public Door GetDoorFromPoint(Point2d point, out SpaceGraph spaceGraph)
        {
            spaceGraph = null;

            var doorCount = Doors.Count;
            var spaceGraphCount = SpaceGraphs.Count;

            // Searches door by door and space by space, returning the first door whose location in
            // any space is within 1e-6 of the point, together with that space.
            for (int i = 0; i < doorCount; i++)
            {
                for (int j = 0; j < spaceGraphCount; j++)
                {
                    var doorPoint = _doorLocationMap[i, j];

                    // 门存在以及门的位置与点在误差范围内,就认为两者重合
                    if (doorPoint != null && point.IsAlmostEqualTo(doorPoint.Value, 1e-6))
                    {
                        spaceGraph = SpaceGraphs[j];
                        return Doors[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 获取开口楼梯居中线
        /// </summary>
        public Segment2d GetOpenStaircaseEntranceLine(Space openStaircase)
        {
            // Returns null when the staircase space belongs to no room group.
            var spaceGraph = GetSpaceGraph(openStaircase);
            return spaceGraph?.GetOpenStaircaseEntranceLine(openStaircase);
        }
    }
}
