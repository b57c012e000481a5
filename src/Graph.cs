/*
 * Builds a weighted graph over 2D points. The constructor fills a symmetric matrix with the
 * straight-line length between every pair of vertices, or double.MaxValue when that segment
 * crosses a boundary segment. The matrix has two spare rows and columns, so AddPoints can later
 * attach a start and an end point and fill in their distances. An existing vertex within 1e-06 is
 * reused instead of adding a new one. The matrix fits ShortestPath.Dijkstra, which reads
 * double.MaxValue as no edge, and GetPath turns the resulting indices back into points.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public class Graph
    {
        /// <summary>
        /// Square array with Size + 2 rows. Matrix[i, j] always equals Matrix[j, i]: 0 for a vertex
        /// with itself or a coincident one, the length when the segment is clear of the boundary,
        /// and double.MaxValue when it is blocked.
        /// </summary>
        private double[,] Matrix;

        /// <summary>
        /// The vertices given to the constructor, which fill matrix indices 0 to Size - 1.
        /// </summary>
        private List<Point2d> SourceVertices;
        /// <summary>
        /// List used for index lookups. It is the same list object as SourceVertices until
        /// AddPoints replaces it with a copy that may have the start and end points appended at
        /// Size and Size + 1.
        /// </summary>
        private List<Point2d> DestVertices;

        private List<Segment2d> Segments;

        // 等于顶点数量
        public readonly int Size;

        /// <summary>
        /// 所有顶点之间的度量矩阵
        /// </summary>
        /// <returns></returns>
        public double[,] GetMatirx()
        {
            return Matrix;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="segments"></param>
        public Graph(List<Point2d> vertices, List<Segment2d> segments)
        {
            SourceVertices = vertices;
            DestVertices = vertices;
            Segments = segments;

            Size = SourceVertices.Count;

            // The two extra slots hold the start and end points that AddPoints may append.
            int matrixSize = Size + 2;
            Matrix = new double[matrixSize, matrixSize];

            for (int i = 0; i < Size; i++)
            {
                // j starts at i because SetLength writes both [i, j] and [j, i], and the diagonal
                // gets 0.
                for (int j = i; j < Size; j++)
                {
                    SetLength(i, j);
                }
            }
        }

        #region private method

        /// <summary>
        /// 获取距离，不相交时返回二维欧氏距离
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        private double GetSegment2dLength(Segment2d seg)
        {
            // double.MaxValue marks a blocked pair, which is the same value Dijkstra treats as a
            // missing edge.
            double distance = double.MaxValue;
            if (!IntersectWithBoundary(seg))
            {
                distance = seg.GetLength();
            }
            return distance;
        }

        /// <summary>
        /// 判断seg1是否与边界中的任意一个线段相交
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        public bool IntersectWithBoundary(Segment2d seg)
        {
            return CurveUtils.CrossWithSegment2ds(seg, Segments);
        }

        /// <summary>
        /// Returns the index of the first vertex in DestVertices within 1e-06 of point. If none
        /// matches, it appends point and returns the old count, with isAppend telling which case
        /// happened.
        /// </summary>
        private int GetOrAddPoint(Point2d point, List<Point2d> vertices, out bool isAppend)
        {
            isAppend = true;
            int vertexCnt = vertices.Count;
            int index = vertexCnt;
            for (int i = 0; i < vertexCnt; i++)
            {
                if (Point2dUtils.IsAlmostEqualTo(DestVertices[i], point, 1e-06))
                {
                    isAppend = false;
                    index = i;
                    break;
                }
            }
            if (isAppend)
            {
                DestVertices.Add(point);
            }
            return index;
        }

        public void AddPoints(Point2d startPoint, Point2d endPoint, out int startIndex, out int endIndex)
        {
            // Each call starts from a fresh copy of the source vertices, which drops points
            // appended by an earlier call and reuses indices Size and Size + 1. Example: with Size
            // 5, a new start and an end matching vertex 2 give startIndex 5 and endIndex 2.
            DestVertices = new List<Point2d>();
            DestVertices.AddRange(SourceVertices);
            bool isStartAppend = false;
            bool isEndAppend = false;
            startIndex = GetOrAddPoint(startPoint, DestVertices, out isStartAppend);
            endIndex = GetOrAddPoint(endPoint, DestVertices, out isEndAppend);
            // The start–end pair is set on its own because the loops below only pair a new point
            // with the original vertices 0 to Size - 1.
            if (isStartAppend || isEndAppend)
            {
                SetLength(startIndex, endIndex);
            }
            if (isStartAppend)
            {
                for (int i = 0; i < Size; i++)
                {
                    SetLength(startIndex, i);
                }
            }
            if (isEndAppend)
            {
                for (int i = 0; i < Size; i++)
                {
                    SetLength(endIndex, i);
                }
            }
        }

        private void SetLength(int i, int j)
        {
            int row = Matrix.GetLength(0);
            int column = Matrix.GetLength(1);
            // Pairs outside the matrix bounds are ignored.
            if (i < row && j < column)
            {
                var length = GetLength(i, j);
                Matrix[i, j] = length;
                Matrix[j, i] = length;
            }
        }

        /// <summary>
        /// 获取顶点Vi和Vj之间的可行度量，是否合法由Matrix值决定
        /// </summary>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <returns></returns>
        private double GetLength(int i, int j)
        {
            if (i == j)
            {
                return 0;
            }
            Point2d start = DestVertices[i];
            Point2d end = DestVertices[j];
            // Distinct indices whose points coincide within 1e-06 get 0, and no boundary test is
            // made for them.
            if (Point2dUtils.IsAlmostEqualTo(start, end, 1e-06))
            {
                return 0;
            }
            Segment2d segment = new Segment2d(start, end);
            return GetSegment2dLength(segment);
        }

        #endregion

        #region Public Method

        /// <summary>
        /// 获取路径的坐标点列
        /// </summary>
        /// <param name="pathIndexs"></param>
        /// <returns></returns>
        public List<Point2d> GetPath(List<int> pathIndexs)
        {
            // Maps each index, such as those Dijkstra returns for this matrix, to its point in
            // DestVertices. Indices from AddPoints therefore resolve to the appended points.
            return pathIndexs.Select(x => DestVertices[x]).ToList();
        }

        #endregion

    }
}
