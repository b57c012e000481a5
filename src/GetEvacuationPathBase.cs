/*
 * Takes an evacuation path from a subclass and, by default, moves each path point that sits on a
 * door to one of that door's vertices. GetEvacuationPath calls the abstract
 * GetOriginalEvacuationPath and then snaps the result unless another DoorLocation is requested.
 * Snapping asks _storeyGraph, which subclasses must set beforehand, for the door at a point and
 * its vertex positions in the space. Paths with at most ten door points try every vertex
 * combination and keep the shortest; longer paths choose vertex by vertex.
 */
using System;
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    internal abstract class GetEvacuationPathBase
    {
        protected StoreyGraph _storeyGraph;

        protected abstract EvacuationPath? GetOriginalEvacuationPath();

        /// <summary>
        /// 优化路径使其与门相交为门的顶点
        /// 门的中点，起点和终点过近，长度较小的部分替换门的中点为门的顶点
        /// </summary>
        /// <param name="doorLocation"></param>
        /// <returns></returns>
        public EvacuationPath? GetEvacuationPath(DoorLocation doorLocation = DoorLocation.VertexPoint)
        {
            var res = GetOriginalEvacuationPath();
            if (res.HasValue && doorLocation == DoorLocation.VertexPoint)
            {
                res = UpdatePathToDoorVertex(res.Value);
            }

            return res;
        }

        #region 更新中点路径

        private EvacuationPath UpdatePathToDoorVertex(EvacuationPath unfavorablePointEvacuationPath)
        {
            // A one-point path has no segment to shorten and is returned as is.
            if (unfavorablePointEvacuationPath.Path.Count == 1)     //特异点，比如洞口处算法会生成
                return unfavorablePointEvacuationPath;
            // Ten door points give 2^10 = 1024 candidate paths for the exhaustive search; above
            // that, the greedy pass is used.
            if (unfavorablePointEvacuationPath.Path.Sum(x => _storeyGraph.GetDoorFromPoint(x, out _) == null ? 0 : 1) <= 10)
            {
                return UpdatePathToDoorVertexGlobal(unfavorablePointEvacuationPath);
            }
            return UpdatePathToDoorVertexPart(unfavorablePointEvacuationPath);
        }

        /// <summary>
        /// 优化路径使其与门相交为门的顶点，逐个门就近选取顶点，
        /// 不保证得到全局最短路径
        /// </summary>
        /// <param name="unfavorablePointEvacuationPath"></param>
        /// <returns></returns>
        private EvacuationPath UpdatePathToDoorVertexPart(EvacuationPath unfavorablePointEvacuationPath)
        {
            var cnt = unfavorablePointEvacuationPath.Path.Count;
            if (cnt == 1)     //特异点，比如洞口处算法会生成
                return unfavorablePointEvacuationPath;
            // Writes each chosen vertex straight into the Path list that the input struct refers
            // to, so the original list changes too.
            for (int i = 0; i < cnt; i++)
            {
                var pt = unfavorablePointEvacuationPath.Path[i];

                var door = _storeyGraph.GetDoorFromPoint(pt,out var aisle);
                if (door == null)
                    continue;
                var curve2ds = _storeyGraph.GetDoorVertexLocationOnSpaceGraph(door,aisle);
                if (!curve2ds.Any())
                    continue;
                
                unfavorablePointEvacuationPath.Path[i] = curve2ds.First();
                // The vertex chosen is whichever of the first and last locations is nearer the
                // previous point; the first point compares against the second instead. Earlier
                // points are already snapped, so earlier choices steer later ones.
                var preIndex = i == 0 ? 1 : i - 1;

                if (curve2ds.Last().Distance(unfavorablePointEvacuationPath.Path[preIndex]) < curve2ds.First().Distance(unfavorablePointEvacuationPath.Path[preIndex]))
                {
                    unfavorablePointEvacuationPath.Path[i] = curve2ds.Last();
                }
            }

            // This constructor recomputes Dist from the edited points.
            var resPath =
                new EvacuationPath(unfavorablePointEvacuationPath.StartGraphicElement,
                    unfavorablePointEvacuationPath.EndGraphicElement, unfavorablePointEvacuationPath.Path);

            return resPath;
        }

        /// <summary>
        /// 优化路径使其与门相交为门的顶点，枚举所有门顶点组合，
        /// 取总长度最短的路径，门较多时计算太久
        /// </summary>
        /// <param name="unfavorablePointEvacuationPath"></param>
        /// <returns></returns>
        private EvacuationPath UpdatePathToDoorVertexGlobal(EvacuationPath unfavorablePointEvacuationPath)
        {
            if (unfavorablePointEvacuationPath.Path.Count == 1)     //特异点，比如洞口处算法会生成
                return unfavorablePointEvacuationPath;

            var compar = unfavorablePointEvacuationPath.Path.Sum(x => _storeyGraph.GetDoorFromPoint(x, out _) == null ? 0 : 1);
            var res = new List<List<Point2d>>();
            var total = Math.Pow(2, compar);
            for (int i = 0; i < total; i++)
            {
                var points = new List<Point2d>();
                int idex = 0;
                foreach (var pt in unfavorablePointEvacuationPath.Path)
                {
                    var resPt = pt;
                    var door = _storeyGraph.GetDoorFromPoint(pt,out var aisle);
                    if (door != null)
                    {
                        var curve2ds = _storeyGraph.GetDoorVertexLocationOnSpaceGraph(door,aisle);
                        if (curve2ds.Any())
                        {
                            // Each mask i gives one bit per door point, in path order: 0 picks the
                            // first vertex and 1 the last. Example with two door points: mask 2
                            // (binary 10) uses the first vertex at the first door and the last at
                            // the second.
                            resPt = ((i & (int)Math.Pow(2, idex))==0) ?  curve2ds.First() : curve2ds.Last();
                        }
                        // idex advances even when a door has no vertex locations, keeping the bits
                        // aligned with the door points.
                        idex++;
                    }
                    points.Add(resPt);
                }
                res.Add(points);
            }

            // OrderBy is stable, so among equally short paths the lowest mask wins. With no door
            // points, the single candidate is the unchanged path with Dist recomputed.
            var path = res.OrderBy(x => IDBGeometryUtils.CalculateDistance(x)).First();
            var resPath =
                new EvacuationPath(unfavorablePointEvacuationPath.StartGraphicElement,
                    unfavorablePointEvacuationPath.EndGraphicElement, path);
            return resPath;
        }
        #endregion
    }
}
