/*
 * Builds a single routing graph for the whole building and answers shortest-path queries between
 * 3D points. Construction gets one StoreyGraph per storey from StoreyUtils, then links storeys
 * through stairs. Each stair whose bounding box reaches a storey's elevation becomes a contact
 * node at that storey. Contacts of the same stair are joined by straight segments, and contacts on
 * the same storey are joined by the storey graph's own path. Evaluate handles a query on one
 * storey directly. Otherwise it copies this graph, attaches the start and end points to their
 * storeys' contacts, runs Dijkstra over the copy, and stitches the stored segment paths together.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    ///     单体图
    /// </summary>
    public class ModelGraph : GlobalDataFilter
    {
        /// <summary>
        ///     楼层图字典
        ///     key:楼层Id
        ///     value:楼层图
        /// </summary>
        public Dictionary<long, StoreyGraph> StoreyGraphDic;
        private List<Storey> _storeys;

        /// <summary>
        ///     图算法连通性矩阵
        /// </summary>
        private bool[,] _connectivityMap;

        /// <summary>
        ///     图算法连接顶点图
        /// </summary>
        public GraphMap<Point3d> GraphMap;

        /// <summary>
        ///     图算法连通性矩阵顶点索引字典
        ///     key:构件Id
        ///     value:index
        /// </summary>
        private Dictionary<long, int> _stairIndices;

        /// <summary>
        ///     图算法连通性矩阵顶点索引字典
        ///     key:楼层Id
        ///     value:index
        /// </summary>
        private Dictionary<long, int> _storeyGraphIndices;

        /// <summary>
        ///     图算法关联位置
        /// </summary>
        private List<StoreyCnt> _cnts;

        /// <summary>
        /// Stairs read from _data at construction; CreateGraph builds its contact nodes from this
        /// list.
        /// </summary>
        public List<Stair> _stairs { get; set; }

        private readonly double _offset;

        /// <summary>
        /// Drops the cached instance, so the next GetInstance call rebuilds every graph from the
        /// data current at that time.
        /// </summary>
        public static void Destroy()
        {
            _instance = null;
        }

        #region Construct

        /// <summary>
        /// Builds one StoreyGraph per storey, keyed by storey Id (Add throws on a duplicate Id),
        /// and then builds the cross-storey graph; StoreyGraphDic and _stairs must be filled before
        /// CreateGraph runs.
        /// </summary>
        private ModelGraph()
        {
            _storeys = StoreyUtils.GetStoreys();
            StoreyGraphDic = new Dictionary<long, StoreyGraph>();
            foreach (var storey in _storeys)
            {
                var storeyGraph = new StoreyGraph(storey);
                StoreyGraphDic.Add(storey.Id, storeyGraph);
            }

            _stairs = _data.Get<Stair>();

            CreateGraph(_offset);
        }

        private static ModelGraph _instance;

        public static ModelGraph GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ModelGraph();
            }

            return _instance;
        }

        public static StoreyGraph GetStoreyGraph(Storey storey)
        {
            StoreyGraph graph;
            // When the storey Id has no graph, TryGetValue leaves graph null, so callers get null.
            GetInstance().StoreyGraphDic.TryGetValue(storey.Id, out graph);
            return graph;
        }

        public static SpaceGraph GetSpaceGraph(Space space)
        {
            var storey = StoreyUtils.GetStorey(space);
            if (storey == null)
            {
                return null;
            }

            StoreyGraph graph;
            GetInstance().StoreyGraphDic.TryGetValue(storey.Id, out graph);
            if (graph == null)
            {
                return null;
            }

            return graph.GetSpaceGraph(space);
        }

        #endregion

        #region Connectivity

        /// <summary>
        ///     图算法连通性矩阵
        /// </summary>
        /// <returns></returns>
        public bool[,] GetConnectivityMap()
        {
            return _connectivityMap;
        }

        /// <summary>
        ///     创建图
        /// </summary>
        public void CreateGraph(double offset)
        {
            #region Stories

            foreach (var storeyGraph in StoreyGraphDic.Values)
            {
                storeyGraph.CreateGraph(offset);
            }

            #endregion

            #region Stairs

            // The bounding box of each stair is computed once and then reused for every storey.
            var stairBoxes = _stairs.ToDictionary(x => x.Id, x => IDBGeometryUtils.GetBoundingBox(x));
            _cnts = new List<StoreyCnt>();
            foreach (var storey in _storeys)
            {
                var elevation = storey.Elevation;
                foreach (var stair in _stairs)
                {
                    var id = stair.Id;
                    var box = stairBoxes[id];
                    // A stair touches a storey when the elevation lies in [Min.Z - offset, Max.Z +
                    // offset]; e.g. a box spanning Z 0..3000 with offset 0 gives contacts at
                    // storeys 0 and 3000 but not 6000.
                    if (elevation - box.Max.Z > offset)
                    {
                        continue;
                    }

                    if (box.Min.Z - elevation > offset)
                    {
                        continue;
                    }

                    // The contact point is the stair box centre projected to 2D; the storey is
                    // kept so the elevation can be restored later.
                    _cnts.Add(new StoreyCnt(id, Point3dUtils.To2d(box.Center), storey));
                }
            }

            #endregion

            #region Matrix

            // Node indices 0..iMax-1 are stair contacts; maxNum also reserves one slot per storey.
            var iMax = _cnts.Count;
            var jMax = StoreyGraphDic.Count;
            var maxNum = iMax + jMax;

            _stairIndices = new Dictionary<long, int>();
            _storeyGraphIndices = new Dictionary<long, int>();
            for (var i = 0; i < iMax; i++)
            {
                // A stair spanning several storeys has several contacts, and this map keeps the
                // last index written for it.
                _stairIndices[_cnts[i].id] = i;
            }

            for (var j = 0; j < jMax; j++)
            {
                // Storey indices follow the enumeration order of StoreyGraphDic.Keys, and AddNode
                // later looks them up from the same map.
                _storeyGraphIndices[StoreyGraphDic.Keys.ToList()[j]] = j;
            }

            _connectivityMap = new bool[maxNum, maxNum];

            GraphMap = new GraphMap<Point3d>(maxNum);
            for (var i = 0; i < iMax; i++)
            {
                var iCnt = _cnts[i];
                var storeyGraphIndex = _storeyGraphIndices[iCnt.storey.Id];
                // Marks which storey contact i lies on; AddNode reads this to find the contacts on
                // a query point's storey.
                _connectivityMap[i, storeyGraphIndex] = true;
                for (var j = i + 1; j < iMax; j++)
                {
                    var jCnt = _cnts[j];
                    var path = new List<Point3d>();
                    // Two contacts of the same stair are joined by a direct two-point segment
                    // between their storey elevations.
                    if (iCnt.id == jCnt.id)
                    {
                        path.Add(Point2dUtils.To3d(iCnt.pt, iCnt.storey.Elevation));
                        path.Add(Point2dUtils.To3d(jCnt.pt, jCnt.storey.Elevation));
                    }
                    else if (iCnt.storey.Id == jCnt.storey.Id)
                    {
                        List<Point2d> path2d;
                        StoreyGraphDic[iCnt.storey.Id].Evaluate(iCnt.pt, jCnt.pt, out path2d);
                        path = path2d.Select(x => Point2dUtils.To3d(x, iCnt.storey.Elevation)).ToList();
                    }

                    // Pairs that share neither a stair nor a storey get no path, and so no edge.
                    if (!path.Any())
                    {
                        continue;
                    }

                    var distance = IDBGeometryUtils.CalculateDistance(path);
                    GraphMap.SetEdgeMap(i, j, distance);
                    GraphMap.SetPathMap(i, j, path);
                }
            }

            #endregion
        }

        #endregion

        #region Evaluate

        public bool Evaluate(Point3d start, Point3d end, out List<Point3d> result)
        {
            result = new List<Point3d>();
            var startStorey = GetStorey(start);
            if (startStorey == null)
            {
                return false;
            }

            var endStorey = GetStorey(end);
            if (endStorey == null)
            {
                return false;
            }

            if (startStorey == endStorey)
            {
                List<Point2d> res;
                if (!GetStoreyGraph(startStorey).Evaluate(Point3dUtils.To2d(start), Point3dUtils.To2d(end), out res))
                {
                    return false;
                }

                result = res.Select(x => Point2dUtils.To3d(x, startStorey.Elevation)).ToList();
                return true;
            }

            // The copy gets two extra slots, so the start takes index count and the end takes
            // count + 1, which stay clear of every existing node.
            var count = _cnts.Count + _storeys.Count;
            var newGraphMap = GraphMap.CopyGraphMap(count + 2);

            var startId = count; //点5号(起点)
            AddNode(newGraphMap, start, startStorey, startId);
            var endId = count + 1; //点6号(终点)
            AddNode(newGraphMap, end, endStorey, endId);

            List<int> path;
            // Dijkstra returns the node sequence from start to end over edge weights that are the
            // lengths of the stored paths.
            if (!ShortestPath.Dijkstra(newGraphMap.EdgeMap, startId, endId, out path))
            {
                return false;
            }

            result = new List<Point3d> {start};
            for (var i = 0; i < path.Count - 1; i++)
            {
                var pt = newGraphMap.PathMap[path[i], path[i + 1]];
                // Consecutive segments share their junction point, so a leading point within 1e-6
                // of the last point already added is dropped to avoid duplicates.
                if (pt.First().IsAlmostEqualTo(result.Last(), 1e-6))
                {
                    pt = pt.GetRange(1, pt.Count - 1);
                }
                result.AddRange(pt);
            }

            return true;
        }

        /// <summary>
        /// Connects a query node to each contact on its storey that the storey graph can reach,
        /// weighting each edge by the 2D path length, since all points on the path share one
        /// elevation.
        /// </summary>
        private void AddNode(GraphMap<Point3d> graphMap, Point3d pt, Storey storey, int nodeIndex)
        {
            var graph = GetStoreyGraph(storey);
            var index = _storeyGraphIndices[storey.Id];
            for (var i = 0; i < _cnts.Count; i++)
            {
                if (!_connectivityMap[i, index])
                {
                    continue;
                }

                var cnt = _cnts[i];
                List<Point2d> path2d;
                if (graph.Evaluate(Point3dUtils.To2d(pt), cnt.pt, out path2d))
                {
                    var path = path2d.Select(x => Point2dUtils.To3d(x, storey.Elevation)).ToList();
                    var distance = IDBGeometryUtils.CalculateDistance(path2d);
                    graphMap.SetEdgeMap(nodeIndex, i, distance);
                    graphMap.SetPathMap(nodeIndex, i, path);
                }
            }
        }

        #endregion

        #region Help

        /// <summary>
        /// Picks the storey with the highest elevation not above pt.Z (1e-6 tolerance); e.g.
        /// storeys at 0, 3000 and 6000 with Z = 4500 give differences 4500, 1500 and -1500, so 3000
        /// is chosen. Returns null when the point is below every storey.
        /// </summary>
        private Storey GetStorey(Point3d pt)
        {
            Storey res = null;
            var minDis = double.MaxValue;
            foreach (var storey in _storeys)
            {
                var dis = pt.Z - storey.Elevation;
                if (dis < -1e-6)
                {
                    continue;
                }

                if (dis < minDis)
                {
                    minDis = dis;
                    res = storey;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the element's location from its own storey's graph, or null when its StoreyId
        /// has no graph.
        /// </summary>
        public Point2d? GetGraphicElementLocationInStoreyGraph<T>(T element) where T : GraphicElement
        {
            foreach (var id in StoreyGraphDic.Keys)
            {
                if (element.StoreyId == id)
                {
                    return StoreyGraphDic[id].GetGraphicElementLocation(element);
                }
            }

            return null;
        }

        #endregion
    }
}
