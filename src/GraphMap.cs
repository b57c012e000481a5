/*
 * Stores, for a fixed number of nodes, a symmetric table of edge distances and a table of paths of
 * T items between node pairs. A new map marks every distinct pair as unreachable, with
 * double.MaxValue and no path. Callers fill pairs with SetEdgeMap and SetPathMap, enlarge the map
 * with CopyGraphMap, and join stored paths along an index sequence with GetPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{

    public class GraphMap<T>
    {
        public double[,] EdgeMap;

        /// <summary>
        /// 点到点的最短路径
        /// </summary>
        public List<T>[,] PathMap;

        public readonly int Size;

        public GraphMap(int size)
        {
            Size = size;

            EdgeMap = new double[Size, Size];
            PathMap = new List<T>[Size, Size];

            for (int i = 0; i < Size; i++)
            {
                EdgeMap[i, i] = 0;
                PathMap[i, i] = null;
                for (int j = i + 1; j < Size; j++)
                {
                    SetEdgeMap(i, j, double.MaxValue);
                    SetPathMap(i, j, null);
                }
            }
        }

        public void SetEdgeMap(int i, int j, double distance)
        {
            EdgeMap[i, j] = distance;
            EdgeMap[j, i] = distance;
        }

        public void SetPathMap(int i, int j, List<T> path)
        {
            // A null path clears both directions.
            if (path == null)
            {
                PathMap[i, j] = null;
                PathMap[j, i] = null;
                return;
            }

            PathMap[i, j] = path;
            // The reverse direction gets its own reversed copy, while PathMap[i, j] keeps the
            // caller's list itself.
            List<T> reverseList = new List<T>();
            reverseList.AddRange(path);
            reverseList.Reverse();
            PathMap[j, i] = reverseList;
        }

        /// <summary>
        /// destGraphMapSize must be at least Size. Rows and columns beyond Size keep the
        /// constructor's MaxValue and null, and the path lists are shared with this map rather than
        /// copied.
        /// </summary>
        public GraphMap<T> CopyGraphMap(int destGraphMapSize)
        {
            GraphMap<T> ret = new GraphMap<T>(destGraphMapSize);

            for (int i = 0; i < Size; i++)
            {
                for (int j = 0; j < Size; j++)
                {
                    ret.EdgeMap[i, j] = EdgeMap[i, j];
                    ret.PathMap[i, j] = PathMap[i, j];
                }
            }

            return ret;
        }

        public List<T> GetPath(List<int> pathIndexs)
        {
            List<T> ret = new List<T>();
            int count = pathIndexs.Count;
            if (count > 1)
            {
                // Example: indices [2, 5, 7] append PathMap[2, 5] and then PathMap[5, 7].
                for (int i = 0; i < count - 1; i++)
                {
                    ret.AddRange(PathMap[pathIndexs[i], pathIndexs[i + 1]]);
                }
            }
            else if (count == 1)
            {
                ret.AddRange(PathMap[pathIndexs[0], pathIndexs[0]]);
            }
            return ret;
        }
    }
}
