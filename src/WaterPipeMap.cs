/*
 * Maps the water pipe network from the global data into an adjacency structure and answers path
 * queries over it; the map is built on the first GetInstance call and rebuilt only after Destroy.
 * The constructor indexes pipes by id and gives each pipe fitting, and each id a pipe names as an
 * end, the list of its neighbour ids. FindNextIds, GetConnectedIds and GetAllBranches walk that
 * map step by step, and the other queries build on them. On top of the walk, element trees are
 * built depth-first and collapsed into chain nodes; sprinkler end connectors, their pipes, linear
 * index ranges, same-storey paths and the highest end of each vent pipe group are derived from the
 * map and its branches.
 */
using FENBEVO.IDBAlgorithm.Tools.TNode;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 水管映射器
    /// </summary>
    public class WaterPipeMap : GlobalDataFilter
    {
        /// <summary>
        /// 单例
        /// </summary>
        private static WaterPipeMap _instance = null;

        /// <summary>
        /// 连接管件信息
        /// </summary>
        public Dictionary<long, List<long>> CntInfo { get; set; }

        /// <summary>
        /// Id - Pipe
        /// </summary>
        public Dictionary<long, WaterPipe> PipeDic { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        private WaterPipeMap()
        {
            // Only pipes and pipe fittings are read; fittings seed CntInfo before the pipe loop
            // adds each pipe to the entries of its two ends.
            var allPipes = _data.Get<WaterPipe>();
            var allPipeFitings = _data.Get<PipeFitting>();
            PipeDic = new Dictionary<long, WaterPipe>();
            CntInfo = new Dictionary<long, List<long>>();
            foreach (var fitting in allPipeFitings)
            {
                CntInfo[fitting.Id] = fitting.GetConnectedIds();
            }

            foreach (var pipe in allPipes)
            {
                var currId = pipe.Id;
                PipeDic[currId] = pipe;
                if (pipe.FromId.HasValue)
                {
                    var fromId = pipe.FromId.Value;
                    UpdateCntInfo(fromId, currId);
                }

                if (pipe.ToId.HasValue)
                {
                    var toId = pipe.ToId.Value;
                    UpdateCntInfo(toId, currId);
                }
            }
        }

        /// <summary>
        /// A host's list never holds the same pipe twice, and a host seen for the first time starts
        /// with a one-element list.
        /// </summary>
        private void UpdateCntInfo(long host, long pipeId)
        {
            if (CntInfo.TryGetValue(host, out var pipeIds))
            {
                if (!pipeIds.Contains(pipeId))
                {
                    pipeIds.Add(pipeId);
                }
            }
            else
            {
                CntInfo[host] = new List<long>() { pipeId };
            }
        }

        /// <summary>
        /// 销毁单例
        /// </summary>
        public static void Destroy()
        {
            // After Destroy the next GetInstance reads the pipe and fitting data again; with no
            // instance it does nothing.
            if (null != _instance)
            {
                _instance.CntInfo.Clear();
                _instance.CntInfo = null;
                _instance.PipeDic.Clear();
                _instance.PipeDic = null;
                _instance = null;
            }
        }

        /// <summary>
        /// 获取单例
        /// </summary>
        /// <returns>单例</returns>
        public static WaterPipeMap GetInstance()
        {
            // Built once and shared, so every caller sees the same CntInfo and PipeDic until
            // Destroy.
            if (null == _instance)
            {
                _instance = new WaterPipeMap();
            }

            return _instance;
        }

        /// <summary>
        /// 从参看管件查找下一个
        /// </summary>
        /// <param name="objId">对象Id</param>
        /// <param name="cntId">连接器Id</param>
        /// <returns>对象id</returns>
        public List<long> FindNextIds(long objId, long cntId)
        {
            // For a pipe cntId the answer is its end opposite objId, e.g. pipe 30 from 7 to 5
            // entered from 7 gives [5]. A connector whose list holds objId returns the rest of
            // that list. Anything else returns an empty list, which callers read as a dead end.
            var result = new List<long>();

            // 关系对
            if (PipeDic.TryGetValue(cntId, out var pipe))
            {
                // 面对面连接协议
                long? last = null;

                if (pipe.FromId == objId)
                {
                    last = pipe.ToId;
                }
                else if (pipe.ToId == objId)
                {
                    last = pipe.FromId;
                }

                if (last.HasValue)
                {
                    return new List<long> { last.Value };
                }
            }
            else
            {
                if (CntInfo.TryGetValue(cntId, out var fittingIds))
                {
                    if (fittingIds.Contains(objId))
                    {
                        var list = new List<long>();
                        list.AddRange(fittingIds);
                        list.Remove(objId);
                        return list;
                    }
                }
                else
                {
                    // The fallback scans every neighbour list for one holding both ids and returns
                    // a copy of it without objId.
                    foreach (var fitting in CntInfo.Values)
                    {
                        if (fitting.Contains(cntId) && fitting.Contains(objId))
                        {
                            var list = new List<long>();
                            list.AddRange(fitting);
                            list.Remove(objId);
                            return list;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取Id列表
        /// </summary>
        /// <param name="startId">起点</param>
        /// <returns>Id列表集合</returns>
        public List<List<long>> GetAllBranches(long startId)
        {
            // Returns one id list per path out of startId, each beginning with startId; branches
            // that forked share their ids up to the fork, and no later id is appended to two
            // branches.
            var visitedIds = GetConnectedIds(startId);
            var branches = new List<List<long>>();
            if (!visitedIds.Any())
            {
                return branches;
            }

            // 初始化二维Id表
            foreach (var id in visitedIds)
            {
                branches.Add(new List<long> { startId, id });
            }

            visitedIds.Add(startId);
            // The number of pipes plus connector entries caps the rounds, so the loop ends even if
            // branches keep growing.
            var count = PipeDic.Count + CntInfo.Count;
            var queueNum = 0;
            var finished = new List<long>();
            while (queueNum < count)
            {
                bool hasBranch = true;
                var numberTime = branches.Count; // 缓存总数，否则会变大
                                                 // 递归思路
                for (int b = 0; b < numberTime; b++)
                {
                    var branch = branches[b];
                    // A branch whose tail is already recorded as finished is not extended again.
                    if (finished.Contains(branch.Last()))
                    {
                        continue;
                    }

                    // 分支末梢的父节点
                    var lastParent = branch[branch.Count - 2];
                    // 分支末梢
                    var last = branch.Last();
                    // 找下一段
                    var nextIds = FindNextIds(lastParent, last);
                    if (!nextIds.Any())
                    {
                        // 范围末梢
                        finished.Add(last);
                        continue;
                    }

                    // 去除已访问的节点
                    var nexts = nextIds.FindAll(x => !visitedIds.Contains(x));
                    // Every onward id has been claimed by some branch, so this one stops here.
                    if (!nexts.Any())
                    {
                        // 表示到达支路末梢
                        finished.Add(last);
                        continue;
                    }

                    // 几个节点
                    hasBranch = false;
                    var splitNumber = nexts.Count;
                    // Branch b becomes one copy per new id, e.g. [30,7] with nexts 31 and 32
                    // becomes [30,7,31] and [30,7,32].
                    Split(branches, b, splitNumber);
                    for (int i = 0; i < splitNumber; i++)
                    {
                        branches[b + i].Add(nexts[i]);
                    }

                    // Skips past the copies just extended so none grows twice in a round.
                    b = b + splitNumber;
                    visitedIds.AddRange(nexts);
                }

                // No branch grew this round, so the walk is complete.
                if (hasBranch)
                {
                    // 已完成分支
                    return branches;
                }

                queueNum++;
            }

            return branches;
        }

        /// <summary>
        /// 创建元素树
        /// </summary>
        /// <param name="startId">起始元素Id</param>
        public ElementTreeNode CreateElementTree(long startId)
        {
            // The start is marked handled before the walk so no descendant can point back to it.
            var root = new ElementTreeNode
            {
                Current = startId
            };
            var handleredIds = new List<long> { startId };
            CreateElementTree(root, handleredIds);
            return root;
        }

        /// <summary>
        /// Depth-first: each unhandled neighbour is marked before recursing, so an id reachable
        /// along two paths appears once, under whichever path reached it first, and recursion depth
        /// grows with the longest chain.
        /// </summary>
        private ElementTreeNode CreateElementTree(ElementTreeNode treeNode, List<long> handleredIds)
        {
            var parentId = treeNode.Current;
            var connectedPipeIds = GetConnectedIds(parentId);
            foreach (var id in connectedPipeIds)
            {
                if (handleredIds.Contains(id))
                {
                    // 已处理的元素
                    continue;
                }

                handleredIds.Add(id);
                var newNode = new ElementTreeNode
                {
                    Parent = treeNode,
                    Current = id
                };
                var child = CreateElementTree(newNode, handleredIds);
                if (child != null)
                {
                    treeNode.Nodes.Add(child);
                }
            }

            return treeNode;
        }

        /// <summary>
        /// 创建元素树
        /// </summary>
        /// <param name="startId">起始元素Id</param>
        public ElementsTreeNode CreateElementsTree(long startId)
        {
            // Builds the full one-id-per-node tree first, then collapses its single-child runs.
            var node = CreateElementTree(startId);
            return CreateElementsTree(node);
        }

        /// <summary>
        /// 创建元素树，中间是双链接的情况，其它节点为子节点
        /// </summary>
        /// <param name="treeNode">树节点</param>
        /// <returns>创建好的树</returns>
        public static ElementsTreeNode CreateElementsTree(ElementTreeNode treeNode)
        {
            // Each run of nodes with exactly one child becomes one Current list, and new child
            // nodes start only where a node has several children; e.g. A→B→C with C having
            // children D and E gives [A,B,C] with two children built from D and E. A leaf ends its
            // run with no children.
            var tnode = new ElementsTreeNode
            {
                Current = new List<long>()
            };
            tnode.Current.Add(treeNode.Current);
            var tmp = treeNode;
            while (tmp.Nodes.Count == 1)
            {
                tmp = tmp.Nodes[0];
                tnode.Current.Add(tmp.Current);
            }

            if (tmp.Nodes.Count > 1)
            {
                foreach (var tnd in tmp.Nodes)
                {
                    var cNode = CreateElementsTree(tnd);
                    cNode.Parent = tnode;
                    tnode.AddChild(cNode);
                }
            }

            return tnode;
        }

        /// <summary>
        /// A pipe gives its non-null ends, From first; a connector key gives a copy of its list;
        /// any other id gives at most the first key whose list contains it.
        /// </summary>
        private List<long> GetConnectedIds(long startId)
        {
            var result = new List<long>();

            // 起始点是管段
            if (PipeDic.ContainsKey(startId))
            {
                var currentDuct = PipeDic[startId];
                if (currentDuct.FromId.HasValue)
                {
                    result.Add((long)currentDuct.FromId);
                }

                if (currentDuct.ToId.HasValue)
                {
                    result.Add((long)currentDuct.ToId);
                }
            }

            // 起始点是管件
            else if (CntInfo.ContainsKey(startId))
            {
                foreach (var id in CntInfo[startId])
                {
                    result.Add(id);
                }
            }
            else
            {
                foreach (var parentId in CntInfo.Keys)
                {
                    if (CntInfo[parentId].Contains(startId))
                    {
                        result.Add(parentId);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取需要填入喷淋的管路连接器id
        /// </summary>
        /// <param name="endSprinklers">结束喷头</param>
        /// <returns>需要放入喷淋的连接器</returns>
        public List<long> GetEndConnectors(Dictionary<long, Sprinkler> endSprinklers)
        {
            // Each CntInfo key that is an end sprinkler id contributes the first id of its list as
            // the pipe feeding it; First throws if that list is empty.
            List<long> endPipeIds = new List<long>();
            foreach (var endPipeId in CntInfo.Keys)
            {
                if (endSprinklers.ContainsKey(endPipeId))
                {
                    var endConnectorId = CntInfo[endPipeId].First();
                    endPipeIds.Add(endConnectorId);
                }
            }

            List<long> endCntIds = new List<long>();
            // A non-sprinkler key whose list holds one of those pipes is the connector at the
            // pipe's other end; e.g. sprinkler 5 with list [20] and pipe 20 from 7 to 5 makes 7 an
            // end connector.
            foreach (var cntId in CntInfo.Keys)
            {
                if (endSprinklers.ContainsKey(cntId))
                {
                    continue;
                }

                if (CntInfo[cntId].Any(x => endPipeIds.Contains(x)))
                {
                    if (!endCntIds.Contains(cntId))
                    {
                        endCntIds.Add(cntId);
                    }

                    continue;
                }
            }

            return endCntIds;
        }

        /// <summary>
        /// 获取与结束连接器相连的管路id
        /// </summary>
        /// <param name="endCntIds">结束连接器</param>
        /// <returns>子管路id</returns>
        public List<long> GetSubPipeIds(List<long> endCntIds)
        {
            List<long> subPipeIds = new List<long>();
            // CntInfo[x] throws for an id that is not a key, so endCntIds should come from
            // GetEndConnectors; the work grows with pipes times connectors.
            foreach (var pipeId in PipeDic.Keys)
            {
                var reulst = endCntIds.Any(x => CntInfo[x].Contains(pipeId));
                if (reulst)
                {
                    subPipeIds.Add(pipeId);
                }
            }

            return subPipeIds;
        }

        /// <summary>
        /// 找一条线性管路的范围
        /// </summary>
        /// <param name="subPipeIds">子管路</param>
        /// <param name="branch">一个分支，仅在起始点有解</param>
        /// <returns>一个索引范围</returns>
        public Tuple<int, int> GetIndicatorRange(List<long> subPipeIds, List<long> branch)
        {
            // The range defaults to the whole branch, inclusive at both ends; a one-element branch
            // gives (0,0) and an empty one (0,-1).
            int startIndex = 0;
            int endIndex = branch.Count - 1;

            // 除掉最后一个
            for (int i = 0; i < branch.Count - 1; i++)
            {
                var beforeId = branch[i];
                var afterId = branch[i + 1];
                // Asks what lies beyond branch[i+1] when it is entered from branch[i].
                var nextIds = FindNextIds(beforeId, afterId);

                // 无连接件，不转角，不动
                if (!nextIds.Any())
                {
                    continue;
                }

                // 如果存在末端管路，则结束位置为它
                if (nextIds.Any(x => subPipeIds.Contains(x)))
                {
                    // 让其先备份计算，防止被下一个else判断
                    if (endIndex > i + 1)
                    {
                        // endIndex only moves down, so the earliest step reaching an end pipe sets
                        // it.
                        endIndex = i + 1;
                    }

                    continue;
                }

                // 存在分支，开始位置为下一个
                if (nextIds.Count > 1)
                {
                    // startIndex is overwritten by every later fork or turn, so the last one
                    // before the end wins.
                    startIndex = i + 1;
                    continue;
                }

                // PipeDic.ContainsKey(beforeId)表示前一个不为连接器
                // !IsHorizontalPipe(PipeDic[beforeId]) 表示前一个不是水平管
                // 前一个不是水平管，也不是连接器，则为管路换方向处，开始位置为下一个
                if (PipeDic.ContainsKey(beforeId)
                    && !FireProtectionUtils.IsHorizontalPipe(PipeDic[beforeId]))
                {
                    startIndex = i + 1;
                    continue;
                }
            }

            // E.g. a five-id branch that forks at step 1 and reaches an end pipe at step 2 returns
            // (2,3).
            return new Tuple<int, int>(startIndex, endIndex);
        }

        /// <summary>
        /// 获取楼层中的某个分支
        /// </summary>
        /// <param name="id1">起始点</param>
        /// <param name="id2">结束点</param>
        /// <param name="storeyId">楼层</param>
        /// <returns>元素id集合</returns>
        public List<long> GetConnectedRange(long id1, long id2, long storeyId)
        {
            var result = new List<long>();
            // Branches are tried in order; the first prefix ending at id2 whose pipes all lie on
            // storeyId is returned, ids that are not pipes being ignored by the storey test.
            var branches = GetAllBranches(id1);
            foreach (var br in branches)
            {
                if (br.Contains(id2))
                {
                    result = br.GetRange(0, br.IndexOf(id2) + 1);

                    // 两个元素是同一个楼层
                    if (!result.Any(x =>
                    {
                        if (PipeDic.ContainsKey(x))
                        {
                            return PipeDic[x].StoreyId != storeyId;
                        }
                        return false;
                    }))
                    {
                        return result;
                    }
                }
            }

            // When no prefix passes the storey test, the prefix from the last branch containing
            // id2 is still returned; the list is empty only if no branch reaches id2.
            return result;
        }

        /// <summary>
        /// 获取末端通气管路
        /// </summary>
        /// <param name="allVentiPipes">所有通气管路</param>
        /// <returns>通气管路的端点集合</returns>
        public List<WaterPipe> GetEndVentiPipes(List<WaterPipe> allVentiPipes)
        {
            var result = new List<WaterPipe>();
            var visitedIds = new List<long>();
            // ToDictionary throws if two vent pipes share an id.
            var ventiPipeDic = allVentiPipes.ToDictionary(x => x.Id);
            foreach (var ventiPipe in allVentiPipes)
            {
                // Pipes already claimed by an earlier group are not used as starts.
                if (visitedIds.Contains(ventiPipe.Id))
                {
                    continue;
                }

                var branches = GetAllBranches(ventiPipe.Id);
                // A vent pipe with no neighbours is its own end.
                if (!branches.Any())
                {
                    result.Add(ventiPipe);
                    continue;
                }

                var ventiLastPipes = new List<WaterPipe>();
                // With a single branch the start itself is an end of its group, so it joins the
                // candidates.
                if (branches.Count == 1)
                {
                    ventiLastPipes.Add(ventiPipe);
                    visitedIds.Add(ventiPipe.Id);
                }

                foreach (var br in branches)
                {
                    // 在通气管路中找到的最后一个
                    long last = br.Last(x => ventiPipeDic.ContainsKey(x));
                    if (last == 0 || visitedIds.Contains(last))
                    {
                        continue;
                    }

                    visitedIds.Add(last);
                    ventiLastPipes.Add(ventiPipeDic[last]);
                    // Vent pipes between the first and last id are marked visited so they are not
                    // processed as starts later; a two-id branch has no interior.
                    if (br.Count < 3)
                    {
                        continue;
                    }

                    br.GetRange(1, br.Count - 2)
                        .FindAll(x => ventiPipeDic.ContainsKey(x) && !visitedIds.Contains(x))
                        .ForEach(x => visitedIds.Add(x));
                }

                if (!ventiLastPipes.Any())
                {
                    continue;
                }

                // 取最高点
                var maxZ = double.MinValue;
                WaterPipe maxZVentiPipe = null;
                foreach (var ventiPipeLast in ventiLastPipes)
                {
                    var thisSeg = ventiPipeLast.StrLocation.ToSegment3d();
                    var thisZ = LineUtils.GetTopZ(thisSeg);
                    if (thisZ > maxZ)
                    {
                        maxZ = thisZ;
                        maxZVentiPipe = ventiPipeLast;
                    }
                }

                result.Add(maxZVentiPipe);
            }

            return result;
        }

        /// <summary>
        /// Out-of-range indexes and counts below two leave the list as it is; otherwise branch
        /// branchNo is replaced in place by n copies.
        /// </summary>
        private void Split(List<List<long>> idLists, int branchNo, int n)
        {
            if (branchNo < 0 || branchNo >= idLists.Count)
            {
                return;
            }

            if (n <= 1)
            {
                return;
            }

            var newIdLists = Split(idLists[branchNo], n);
            idLists.RemoveAt(branchNo);
            idLists.InsertRange(branchNo, newIdLists);
        }

        /// <summary>
        /// The copies are independent lists, so each can take a different next id.
        /// </summary>
        private List<List<long>> Split(List<long> idList, int n)
        {
            // 拆分成多条支路，不包括原始分支
            var res = new List<List<long>>();
            for (int i = 0; i < n; i++)
            {
                var newList = new List<long>();
                newList.AddRange(idList);
                res.Add(newList);
            }

            return res;
        }
    }
}
