/*
 * Builds a process-wide adjacency map of the air duct network from the global data and walks it to
 * list every path leading out of a start element. The private constructor indexes ducts by id and
 * fills CntInfo so that each fitting id, and each id a duct names as its From or To end, maps to
 * the ids of its neighbours. GetConnectedIds supplies the first neighbours of a start id,
 * FindNextIds steps across one element given the element it was entered from, and GetAllBranches
 * grows id paths round by round with both, using Split to fork a path where several unvisited ids
 * follow. The maps reflect the data at the first GetInstance call and are rebuilt only after
 * Destroy.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 风管映射器
    /// </summary>
    public class AirDuctMap : GlobalDataFilter
    {
        /// <summary>
        /// 单例实例
        /// </summary>
        private static AirDuctMap _instance = null;

        /// <summary>
        /// 连接管件信息
        /// </summary>
        public Dictionary<long, List<long>> CntInfo { get; set; }

        /// <summary>
        /// Id - Duct
        /// </summary>
        public Dictionary<long, AirDuct> DuctDic { get; set; }

        /// <summary>
        /// 获取单例
        /// </summary>
        /// <returns>单例</returns>
        public static AirDuctMap GetInstance()
        {
            // The instance is created on first call; later calls reuse the same maps without
            // reading _data again.
            if (null == _instance)
            {
                _instance = new AirDuctMap();
            }

            return _instance;
        }

        /// <summary>
        /// 销毁单例
        /// </summary>
        public static void Destroy()
        {
            // Clearing and nulling both maps before dropping the instance means the next
            // GetInstance builds fresh maps from the current data; with no instance nothing
            // happens.
            if (null != _instance)
            {
                _instance.CntInfo.Clear();
                _instance.CntInfo = null;
                _instance.DuctDic.Clear();
                _instance.DuctDic = null;
                _instance = null;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        private AirDuctMap()
        {
            var allDucts = _data.Get<AirDuct>();
            var allFittings = _data.Get<DuctFitting>();
            var allPipes = _data.Get<WaterPipe>();
            var allPipeFitings = _data.Get<PipeFitting>();
            DuctDic = new Dictionary<long, AirDuct>();
            CntInfo = new Dictionary<long, List<long>>();
            // Fittings are loaded first so each starts with its own connected-id list; the duct
            // loop then adds ducts to those lists, or opens a new entry for an end id that is not
            // a fitting.
            foreach (var fitting in allFittings)
            {
                CntInfo[fitting.Id] = fitting.GetConnectedIds();
            }

            foreach (var duct in allDucts)
            {
                var currId = duct.Id;
                DuctDic[currId] = duct;
                // A null From or To end contributes nothing, so an open duct end gets no CntInfo
                // entry of its own.
                if (duct.FromId.HasValue)
                {
                    var fromId = duct.FromId.Value;
                    UpdateCntInfo(fromId, currId);
                }

                if (duct.ToId.HasValue)
                {
                    var toId = duct.ToId.Value;
                    UpdateCntInfo(toId, currId);
                }
            }
        }

        /// <summary>
        /// Adds ductId to the host's neighbour list, skipping duplicates so a duct with both ends
        /// on one host is listed once; a host without an entry gets a new one-element list.
        /// </summary>
        private void UpdateCntInfo(long host, long ductId)
        {
            if (CntInfo.TryGetValue(host, out var ductIds))
            {
                if (!ductIds.Contains(ductId))
                {
                    ductIds.Add(ductId);
                }
            }
            else
            {
                CntInfo[host] = new List<long>() { ductId };
            }
        }

        /// <summary>
        /// 从参看管件查找下一个
        /// </summary>
        /// <param name="objId">对象Id</param>
        /// <param name="cntId">连接器Id</param>
        /// <returns>对象id</returns>
        public List<long> FindNextIds(long objId, long cntId)
        {
            // An empty result tells GetAllBranches that the path ends here. For a duct cntId the
            // answer is its end opposite objId, e.g. duct 10 from 1 to 2 entered from 1 gives [2];
            // if objId is neither end or the far end is null, the result stays empty.
            var result = new List<long>();

            // 关系对
            if (DuctDic.TryGetValue(cntId, out var duct))
            {
                // 面对面连接协议
                long? last = null;

                if (duct.FromId == objId)
                {
                    last = duct.ToId;
                }
                else if (duct.ToId == objId)
                {
                    last = duct.FromId;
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
                    // An id with no entry of its own is looked up in every neighbour list; the
                    // first list holding both ids is returned as a copy without objId.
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
            // Each neighbour of the start seeds a branch [startId, neighbour]; e.g. duct 10 from
            // fitting 1 to fitting 2 gives [10,1] and [10,2]. A start with no neighbours yields no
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

            // The start joins the seeded neighbours in the visited list so no branch walks back
            // into it; GetConnectedIds returns a new list, so adding here leaves CntInfo
            // unchanged.
            visitedIds.Add(startId);
            // The combined count of ducts and connector entries caps the number of rounds.
            var count = DuctDic.Count + CntInfo.Count;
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
                    // Branches are marked finished by their tail id, so a branch ending at an id
                    // already recorded as an end is skipped.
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
                    // Because only unvisited ids are appended, no id is added to two branches; at
                    // a junction the first branch to reach a neighbour claims it.
                    if (!nexts.Any())
                    {
                        // 表示到达支路末梢
                        finished.Add(last);
                        continue;
                    }

                    // 几个节点
                    hasBranch = false;
                    var splitNumber = nexts.Count;
                    // The branch at b becomes splitNumber copies and each copy takes one new id;
                    // e.g. [10,1] with nexts 11 and 12 becomes [10,1,11] and [10,1,12].
                    Split(branches, b, splitNumber);
                    for (int i = 0; i < splitNumber; i++)
                    {
                        branches[b + i].Add(nexts[i]);
                    }

                    // Moves b past the copies just extended so none is extended twice in one
                    // round; numberTime still holds the count taken at the start of the round.
                    b = b + splitNumber;
                    visitedIds.AddRange(nexts);
                }

                // hasBranch stays true only when no branch grew during the round.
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
        /// For a duct returns its non-null ends, From first; for a connector key a copy of its
        /// list; otherwise the first key whose list contains startId, so at most one id.
        /// </summary>
        private List<long> GetConnectedIds(long startId)
        {
            var result = new List<long>();

            // 起始点是管段
            if (DuctDic.ContainsKey(startId))
            {
                var currentDuct = DuctDic[startId];
                if (currentDuct.FromId.HasValue)
                {
                    result.Add(currentDuct.FromId.Value);
                }

                if (currentDuct.ToId.HasValue)
                {
                    result.Add(currentDuct.ToId.Value);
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
        /// A branchNo outside the list or an n of 0 or 1 leaves idLists unchanged; otherwise the
        /// entry is replaced in place by n copies, shifting later entries by n-1.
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
        /// Each copy is a separate list, so appending a different next id to one copy leaves the
        /// others unchanged.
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
