/*
 * Checks each alarm valve's sprinkler network against clause 6.5.1 of GB 50084-2017 and returns
 * the issues found. For every alarm valve, each pipe branch that ends at a sprinkler, an end test
 * device or a sub-alarm valve gets a score: the height of its last horizontal pipe plus the total
 * length of its pipes. The highest-scoring end overall must be an end test device. The
 * highest-scoring end in each fire zone and each storey is then checked for a 25mm test valve. A
 * shared list of reported ids stops the same end from being reported twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50084_2017
{
    [ClauseIndexAttribute(Number = "GB 50084-2017-6.5.1")]
    public class Check6_5_1 : ClauseInspector
    {
        // 要求：当设置报警阀组的自动喷水灭火系统时，最不利点处洒水喷头设置末端试水装置，其他防火分区、楼层均
        // 应设置直径25mm的试水阀。
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Collects issue components from every alarm valve, so one IssueModel is returned at
            // the end.
            var diGetter = new IssueDic();
            var valves = _data.Get<Valve>().FindAll(x => x.ValveType == ValveType.ALARM);
            if (!valves.Any())
            {
                // With no alarm valve the clause does not apply, and null is returned instead of
                // an empty model.
                return null;
            }

            var pipeGraph = WaterPipeMap.GetInstance();
            var pipeDic = pipeGraph.PipeDic;

            var spriDic = _data.GetDict<Sprinkler>();
            var endDic = _data.GetDict<EndTestDevice>();
            // Only SUBALARM valves can count as branch ends. ToDictionary throws if two of them
            // share an Id.
            var vavleDic = _data.Get<Valve>().FindAll(x => x.ValveType == ValveType.SUBALARM).ToDictionary(x => x.Id);

            var storeys = _data.GetSpaces(SpaceCategory.FILT_AREA);
            // Spaces of the FILT_AREA category are treated as fire zones when grouping branch
            // ends.
            var spaceDic = storeys.ToDictionary(c => c.Id);

            var issueCase1 = new Description("报警阀组控制的最不利点洒水喷头处未设置末端试水装置", false);
            var issueCase2 = new Description("非最不利处的防火分区和楼层未设置试水阀", false);
            var issueCase3 = new Description("非最不利处的防火分区和楼层试水阀直径不为25mm", false);

            foreach (var mainObj in valves)
            {
                var startId = mainObj.Id;
                // Each branch is a list of ids starting at this alarm valve. Its last id is the
                // element at the far end.
                var branches = pipeGraph.GetAllBranches(startId);

                // Starting at double.MinValue means the first branch that is scored always sets
                // maxIndex.
                double maxHeight = double.MinValue;
                int? maxIndex = null;
                // Both maps go from a zone or storey id to (end id, score), keeping only the worst
                // end found there.
                var spaceMap = new Dictionary<long, Tuple<long, double>>();
                var storeyMap = new Dictionary<long, Tuple<long, double>>();

                for (int i = 0; i < branches.Count; i++)
                {
                    var branch = branches[i];
                    long lastId = branch.Last();
                    // Branches that end at anything other than the three end types are ignored.
                    if (!spriDic.ContainsKey(lastId)
                        && !endDic.ContainsKey(lastId)
                        && !vavleDic.ContainsKey(lastId))
                    {
                        continue;
                    }

                    // Keeps only the ids that are pipes, in branch order, for the height and
                    // length sums.
                    var segs = branch.FindAll(x => pipeDic.ContainsKey(x)).Select(x => pipeDic[x]).ToList();
                    if (!segs.Any())
                    {
                        continue;
                    }

                    // A non-horizontal last pipe is dropped, so height1 comes from the last
                    // horizontal pipe. If that pipe was the only one, the branch is skipped below.
                    if (!segs.Last().IsHorizontalPipe())
                    {
                        segs.RemoveAt(segs.Count - 1);
                    }
                    if (!segs.Any())
                    {
                        continue;
                    }

                    GraphicElement lastObj;
                    if (spriDic.ContainsKey(lastId))
                    {
                        lastObj = spriDic[lastId];
                    }
                    else if (endDic.ContainsKey(lastId))
                    {
                        lastObj = endDic[lastId];
                    }
                    else
                    {
                        lastObj = vavleDic[lastId];
                    }

                    double height1 = segs.Last().StrLocation.ToPoint3ds().Max(x => x.Z) * 0.001; // 末端试水装置的根部标高
                    // Root height and horizontal pipe length are both converted by 0.001 (mm to m).
                    // Example: root at 3000 and 12000 total length gives 3.0 + 12.0 = 15.0.
                    double height2 = segs.Sum(x => x.StrLocation.ToSegment3d().GetLength()) * 0.001;
                    // A higher score marks a less favourable end.
                    double sumHeight = height1 + height2;

                    //  获取访问当前枝干的所在的防火分区
                    var space = spaceDic.Values.FirstOrDefault(x => x.StoreyId != null && x.StoreyId == lastObj.StoreyId
                        && lastObj.IsInSpace(x, true));
                    if (space != null)
                    {
                        // Using <= lets a later branch with an equal score replace the stored one.
                        if (!spaceMap.ContainsKey(space.Id) || spaceMap[space.Id].Item2 <= sumHeight)
                        {
                            spaceMap[space.Id] = new Tuple<long, double>(lastId, sumHeight);
                        }
                    }

                    // 获取访问当前枝干的所在的楼层
                    if (lastObj.StoreyId is long storeyId)
                    {
                        if (!storeyMap.ContainsKey(storeyId) || storeyMap[storeyId].Item2 <= sumHeight)
                        {
                            storeyMap[storeyId] = new Tuple<long, double>(lastId, sumHeight);
                        }
                    }

                    // The strict > keeps the first branch on ties, so the worst end overall can
                    // differ from a map entry that has the same score.
                    if (sumHeight > maxHeight)
                    {
                        maxHeight = sumHeight;
                        maxIndex = i; // 本质上讲不管是按t防火分区还是按楼层，这边判断的“最不利处”一定是相同的设备
                                      // 因为：防火分区一定属于楼层，所以按防火分区的最不利处也就是按楼层的最不利处
                                      // 同理，楼层的最不利处也就是相同防火分区的最不利处
                    }
                }

                if (maxIndex == null)
                {
                    // No branch reached a recognised end that still had a pipe left after the
                    // trimming above.
                    continue;
                }
                var validIds = new List<long>();

                // 获取拿个枝干最末尾的设备ID
                // 文档中的规范是：当设置报警阀组的自动喷水灭火系统时，最不利点处洒水喷头设置末端试水装置，所以如果
                // 最不利处的枝干末端不是末端试水装置就计为一处issue
                var worstId = branches[(int)maxIndex].Last();
                // When the worst end overall is an end test device, nothing is reported for it.
                if (!endDic.ContainsKey(worstId)) // 按第二个逻辑条件，末尾可能是喷头或者静压型报警阀接出的“最尾端阀”
                {
                    GraphicElement lastObj;
                    if (spriDic.ContainsKey(worstId))
                    {
                        lastObj = spriDic[worstId];
                    }
                    else
                    {
                        // Ends were filtered earlier, so an end that is neither an end test device
                        // nor a sprinkler must be a sub-alarm valve.
                        lastObj = vavleDic[worstId];
                    }
                    // Adding the id here makes the zone and storey loops skip this end, which is
                    // also the worst end of its own zone and storey.
                    validIds.Add(worstId);

                    // 当设置报警阀组的自动喷水灭火系统时，最不利点处洒水喷头设置末端试水装置，不满足时应为一处issue；
                    // （符合“水喷头处设置末端试水装置”就不认为是一处issue）
                    var issueComponent = IssueModelUtils.GetComponent(lastObj, issueCase1);
                    diGetter.AddComponent(new IssueCaseInfo("0", issueCase1), issueComponent);
                }

                //  此为第二部分：分布区域和楼层的检查和计算
                foreach (var spaceId in spaceMap.Keys)
                {
                    // A sub-alarm valve gets a diameter check. A sprinkler is reported as lacking
                    // a test valve. An end test device passes.
                    var invalidId = spaceMap[spaceId].Item1;
                    if (validIds.Contains(invalidId))
                    {
                        continue;
                    }

                    if (vavleDic.ContainsKey(invalidId))
                    {
                        CheckValveDiameter(ref diGetter, vavleDic[invalidId], issueCase3, validIds);
                    }
                    else
                    {
                        if (!endDic.ContainsKey(invalidId))
                        {
                            // Sprinkler ends found through a zone are labelled with that zone's
                            // storey. This requires the space's StoreyId to have a value, which
                            // holds because spaces without one are never matched above.
                            CheckEndType(ref diGetter, spriDic[invalidId], issueCase2, validIds, spaceDic[spaceId].StoreyId.Value);
                        }
                    }
                }


                // Same checks per storey. An end already reported through its zone is skipped
                // through the shared list.
                foreach (var storeyId in storeyMap.Keys)
                {
                    var invalidId = storeyMap[storeyId].Item1;
                    if (validIds.Contains(invalidId))
                    {
                        continue;
                    }

                    if (vavleDic.ContainsKey(invalidId))
                    {
                        CheckValveDiameter(ref diGetter, vavleDic[invalidId], issueCase3, validIds);
                    }
                    else
                    {
                        if (!endDic.ContainsKey(invalidId))
                        {
                            CheckEndType(ref diGetter, spriDic[invalidId], issueCase2, validIds, storeyId);
                        }
                    }
                }
            }

            // Once any alarm valve exists, a model is returned even if nothing was reported.
            return new IssueModel(diGetter);
        }
        #region 方法区
        /// <summary>
        /// 非最不利处的防火分区未设置试水阀
        /// </summary>
        /// <param name="issueDic"> 问题单据 </param>
        private static void CheckEndType(ref IssueDic issueDic, Sprinkler mainObj, Description issueCase2, List<long> invalidIds, long storeyId)
        {
            // The id goes into the caller's list, so the storey loop skips a sprinkler that the
            // zone loop already reported.
            invalidIds.Add(mainObj.Id);
            // The storey name goes into this component's own description, while the issue is filed
            // under the shared issueCase2.
            var issueCase = new Description($"{StoreyUtils.GetStorey(storeyId).StoreyName}层非最不利处的防火"
                                                            + "分区未设置试水阀", false);
            var issueComp = IssueModelUtils.GetComponent(mainObj, issueCase);
            issueDic.AddComponent(new IssueCaseInfo("0", issueCase2), issueComp);
        }

        /// <summary>
        /// 验证试水阀的直径是否为25mm
        /// </summary>
        /// <param name="issueDic">问题单据 </param>
        private static void CheckValveDiameter(ref IssueDic issueDic, Valve mainObj, Description issueCase3, List<long> invalidIds)
        {
            var diameter = mainObj.Diameter.RoundAwayFromZero(1);
            // The diameter is compared only after RoundAwayFromZero(1) has been applied to it.
            if (diameter != 25)
            {
                // Only failing valves are added to the list. A passing valve may be checked again
                // in the storey loop, but it produces no issue.
                invalidIds.Add(mainObj.Id);
                var issueCase = new Description($"非最不利处的防火分区和楼层试水阀直径实际为{diameter}mm，"
                                                            + "不为25mm", false);
                var issueComp = IssueModelUtils.GetComponent(mainObj, issueCase);
                issueDic.AddComponent(new IssueCaseInfo("0", issueCase3), issueComp);
            }
        }
        #endregion
    }
}
