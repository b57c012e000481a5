/*
 * Finds a shortest path in a dense weighted graph given as a square matrix, where double.MaxValue
 * means no edge and the start's own entry is expected to be 0. Dijkstra returns false when the
 * matrix is not square, an index is out of range, or the end cannot be reached. Otherwise it fills
 * pathIndexs from start to end, both included.
 */
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public class ShortestPath
    {
        /// <summary>
        /// 对一个带权图进行路径分析，返回起点到终点的最短路径
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="pathIndexs"></param>
        /// <returns></returns>
        public static bool Dijkstra(double[,] graph, int startIndex, int endIndex, out List<int> pathIndexs)
        {
            pathIndexs = new List<int>();
            int row = graph.GetLength(0);
            int column = graph.GetLength(1);
            if (row != column)
            {
                return false;
            }
            int size = row;
            if (startIndex < 0 || startIndex >= size)
            {
                return false;
            }
            if (endIndex < 0 || endIndex >= size)
            {
                return false;
            }
            if (startIndex == endIndex)
            {
                pathIndexs.Add(startIndex);
                return true;
            }

            // resultDis holds the best known distance from the start. prev holds each node's
            // predecessor on that route, or -1 when it has none.
            int[] prev = new int[size];
            double[] resultDis = new double[size];
            for (int i = 0; i < size; i++)
            {
                resultDis[i] = graph[startIndex, i];
                prev[i] = resultDis[i] == double.MaxValue ? -1 : startIndex;
            }

            bool[] visited = new bool[size];
            visited[startIndex] = true;
            prev[startIndex] = -1;

            // Each round fixes the unvisited node with the smallest distance. Nodes still at
            // double.MaxValue are never picked because the comparison is strict.
            for (int i = 1; i < size; i++)
            {
                int k = -1;
                double minDis = double.MaxValue;
                for (int j = 0; j < size; j++)
                {
                    if (visited[j] == false && resultDis[j] < minDis)
                    {
                        minDis = resultDis[j];
                        k = j;
                    }
                }
                if (k == -1)
                {
                    break;
                }
                // Once the end is the nearest unvisited node, its distance is final, so the search
                // stops there without relaxing its neighbours.
                if (k == endIndex)
                {
                    break;
                }

                visited[k] = true;
                for (int j = 0; j < size; j++)
                {
                    // Missing edges are skipped, and a node whose distance improves takes k as its
                    // predecessor.
                    if (visited[j] == false && graph[k, j] != double.MaxValue)
                    {
                        double tmp = resultDis[k] + graph[k, j];
                        if (tmp < resultDis[j])
                        {
                            resultDis[j] = tmp;
                            prev[j] = k;
                        }
                    }
                }
            }

            if (resultDis[endIndex] == double.MaxValue)
            {
                return false;
            }
            else
            {
                // Example: with edges 0-1 of 2 and 1-2 of 3, no 0-2 edge, start 0 and end 2, node
                // 1 is fixed first and node 2 gets 5 through it. The walk back yields 2, 1, 0, and
                // the reverse gives 0, 1, 2.
                var pathIndex = endIndex;
                while (true)
                {
                    pathIndexs.Add(pathIndex);
                    if (pathIndex == startIndex)
                    {
                        break;
                    }
                    pathIndex = prev[pathIndex];
                }
                pathIndexs.Reverse();
            }

            return true;
        }
    }

}
