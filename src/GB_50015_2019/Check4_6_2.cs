/*
 * Implements clause 4.6.2 of GB 50015-2019 by reporting drain-stack locations that have no check
 * opening. Inspect collects the drain pipes and the elements that count as openings, then runs two
 * searches. CheckHVPipe builds pipe trees from the shared WaterPipeMap, tags them with
 * SetMainBranch and keeps the main-branch pipes. It then sorts the branches of each horizontal
 * pipe into either a stack junction or a stack bend. CheckFittingVPipe examines elbow and H-pipe
 * fittings and the vertical pipes rising from them. A location is reported only when no opening id
 * lies on the relevant branch in the same storey, and all issues go into one IssueDic under case
 * "2".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBAlgorithm.Tools.TNode;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    ///     4.6.2
    /// </summary>
    [ClauseIndex(Number = "GB 50015-2019-4.6.2")]
    public class Check4_6_2 : ClauseInspector
    {
        /// <summary>
        /// Wraps one path of element ids from WaterPipeMap.GetAllBranches. Index 0 is skipped when
        /// looking for pipes or comparing branches, so the path's first entry is treated as the
        /// starting element.
        /// </summary>
        private class BranchInfo
        {
            public BranchInfo(List<long> branch, List<WaterPipe> waterPipes)
            {
                Branch = branch;
                if (branch.Count > 1)
                {
                    // For a single-element path BranchOuterId stays 0, so two such paths compare
                    // as having the same outer id.
                    BranchOuterId = branch[1];
                }
                // FirstPipe is the first id after index 0 that matches a pipe in waterPipes,
                // vertical or not. FirstVPipe skips non-vertical pipes. Either is null when
                // nothing matches.
                FirstPipe = FindFirstPipe(branch, waterPipes).Item1;
                FirstVPipe = FindFirstPipe(branch, waterPipes, true).Item1;
            }

            public long BranchOuterId { get; set; }

            public List<long> Branch { get; set; }

            public WaterPipe FirstPipe { get; set; }

            public WaterPipe FirstVPipe { get; set; }
        }

        /// <summary>
        /// Holds the result of classifying one horizontal pipe: the branch above it, the branch
        /// below it, and whether the two form a junction or a bend.
        /// </summary>
        private class HVResultItem
        {
            public BranchInfo UpBranchInfo { get; set; }

            public BranchInfo DownBranchInfo { get; set; }

            /// <summary>
            /// True when the lower branch was found directly beneath the upper stack's first pipe.
            /// False when it came from the fallback that finds a lower stack elsewhere; Inspect
            /// reports that case with the bend message.
            /// </summary>
            public bool IsHorizontalPipe { get; set; }

            public WaterPipe MainPipe { get; set; }

            /// <summary>
            /// Set by CheckHVPipe after construction, not by the constructor.
            /// </summary>
            public long? StoreyId { get; set; }

            /// <summary>
            /// True only when both an upper and a lower branch were found without an exception. The
            /// other properties are left unset otherwise.
            /// </summary>
            public bool HasValue { get; set; }

            public HVResultItem(List<BranchInfo> branchInfos, WaterPipe hPipe, List<WaterPipe> waterPipes)
            {
                SetResultItem(branchInfos, hPipe, waterPipes);
            }

            private void SetResultItem(List<BranchInfo> branchInfos, WaterPipe hPipe, List<WaterPipe> waterPipes)
            {
                try
                {
                    // The Z of the segment's start point is the reference height. Upper branches
                    // must begin at or above it, and fallback lower stacks must end below it.
                    double pipeTopZ = JsonConverter.ToSegment3d(hPipe.StrLocation).StartPoint.Z;
                    BranchInfo upbranchInfo = GetUpBranchInfo(branchInfos, pipeTopZ, waterPipes);
                    if (upbranchInfo == null)
                    {
                        return;
                    }
                    // Example: hPipe at Z 10, branch A starting with a vertical pipe spanning
                    // 10..13, and branch B starting with one spanning 2..9.9 at the same plan
                    // point within 0.1. A becomes the upper branch, B passes IsUnderPipe, and the
                    // item is a junction.
                    BranchInfo downBranchInfo = GetDownBranchInfo(branchInfos, upbranchInfo, waterPipes);
                    bool isHPipe = downBranchInfo != null;
                    if (!isHPipe)
                    {
                        //取下游公共连接横干管
                        List<BranchInfo> findInfos = branchInfos
                            .FindAll(t => t.FirstVPipe?.IsVerticalPipe() == true && t.FirstVPipe.GetPipeSegment3d().GetTopZ().IsLess(pipeTopZ))
                            .GroupBy(t => t.FirstVPipe).Select(t => t.FirstOrDefault()).ToList();
                        // If B's stack were offset in plan, IsUnderPipe would fail. This fallback
                        // then takes the only branch whose first vertical pipe tops out below the
                        // reference Z, deduplicated by that pipe. Zero or several candidates give
                        // no result.
                        if (findInfos.Count == 1)
                        {
                            downBranchInfo = findInfos[0];
                            // A candidate that starts at the same outer element as the upper
                            // branch is the same path, so it is rejected.
                            if (upbranchInfo.BranchOuterId == downBranchInfo.BranchOuterId)
                            {
                                downBranchInfo = null;
                            }
                        }
                    }
                    if (downBranchInfo == null)
                    {
                        return;
                    }
                    HasValue = true;
                    UpBranchInfo = upbranchInfo;
                    DownBranchInfo = downBranchInfo;
                    IsHorizontalPipe = isHPipe;
                    MainPipe = hPipe;
                }
                catch
                {
                    // Any exception, including one from parsing StrLocation, leaves the item
                    // without a value, and CheckHVPipe skips it.
                    HasValue = false;
                }
            }

            /// <summary>
            /// Candidates are branches whose very first pipe is vertical and whose bottom is at or
            /// above checkZ. Their common part is returned, or null when there are no candidates.
            /// </summary>
            private BranchInfo GetUpBranchInfo(List<BranchInfo> branchInfos, double checkZ, List<WaterPipe> waterPipes)
            {
                List<BranchInfo> uBInfos = branchInfos.FindAll(t => t.FirstPipe?.IsVerticalPipe() == true && t.FirstPipe.GetPipeSegment3d().GetBottomZ().IsNotLess(checkZ));
                return GetShareBranchInfo(uBInfos, waterPipes);
            }

            private BranchInfo GetDownBranchInfo(List<BranchInfo> branchInfos, BranchInfo upbranchInfo, List<WaterPipe> waterPipes)
            {
                // Candidates must start with a vertical pipe lying wholly below the upper branch's
                // first pipe at the same plan position.
                List<BranchInfo> uBInfos = branchInfos.FindAll(t => t.FirstPipe?.IsVerticalPipe() == true && IsUnderPipe(upbranchInfo.FirstPipe, t.FirstPipe));
                return GetShareBranchInfo(uBInfos, waterPipes);
            }

            /// <summary>
            /// Builds the common leading part of all candidate paths. Ids of the first path are
            /// taken in order until one is missing from any other path; this tests membership, not
            /// position. Example: [h,5,7,9] and [h,5,7,11] give [h,5,7], and a single candidate is
            /// returned whole. The result is a new BranchInfo, so its FirstPipe and outer id come
            /// from the shared part only.
            /// </summary>
            private BranchInfo GetShareBranchInfo(List<BranchInfo> branchInfos, List<WaterPipe> waterPipes)
            {
                BranchInfo result = null;
                List<long> sharePipeIds = new List<long>();
                BranchInfo first = branchInfos.FirstOrDefault();
                if (first != null)
                {
                    IEnumerable<BranchInfo> excepts = branchInfos.Skip(1);
                    foreach (long pipeId in first.Branch)
                    {
                        bool result1 = excepts.All(t => t.Branch.Contains(pipeId));
                        if (!result1)
                        {
                            break;
                        }
                        sharePipeIds.Add(pipeId);
                    }

                    result = new BranchInfo(sharePipeIds, waterPipes);
                }

                return result;
            }

            /// <summary>
            /// True when testPipe's top is strictly below upPipe's bottom and their start points
            /// coincide in plan within EqualTolerance.
            /// </summary>
            private bool IsUnderPipe(WaterPipe upPipe, WaterPipe testPipe)
            {
                Segment3d upSegment = upPipe.GetPipeSegment3d();
                Point2d up2d = upSegment.StartPoint.To2d();
                double upbz = upSegment.GetBottomZ();

                Segment3d testSegment = testPipe.GetPipeSegment3d();
                Point2d test2d = testSegment.StartPoint.To2d();
                double testuz = testSegment.GetTopZ();
                return upbz.IsGreater(testuz) && up2d.IsEqual(test2d, EqualTolerance);
            }
        }

        /// <summary>
        /// Holds the Z range and main-branch flag that SetMainBranch stores in a tree node's Tag
        /// and GetMainPipes reads.
        /// </summary>
        private class TagInfo
        {
            public TagInfo(double upz, double downz, bool isMain)
            {
                MaxZ = upz;
                MinZ = downz;
                IsMainBranch = isMain;
            }

            public double MaxZ { get; set; }

            public double MinZ { get; set; }

            public bool IsMainBranch { get; set; }

        }

        /// <summary>
        /// Plan-distance tolerance used by IsUnderPipe when comparing the start points of stacks.
        /// </summary>
        public static readonly double EqualTolerance = 0.1;

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            // Only drain pipes take part. With none, the method returns null rather than an empty
            // IssueModel.
            List<WaterPipe> allPipes = _data.Get<WaterPipe>().FindAll(t => t.IsDrainPipe());

            if (!allPipes.Any())
            {
                return null;
            }

            // These are the elements whose id on a branch counts as an existing check opening:
            // pipe-interface valves, traps, sanitary terminals and floor drains. HasCheckHole
            // compares only their ids.
            List<GraphicElement> checkHoles = _data.Get<Valve>().FindAll(t => t.ValveType == ValveType.PipeInterface).ToList<GraphicElement>();
            checkHoles.AddRange(_data.Get<Trap>());
            checkHoles.AddRange(_data.Get<SanitaryTerminal>());
            checkHoles.AddRange(_data.Get<FloorDrain>());
            List<PipeFitting> pipeFittings = _data.Get<PipeFitting>();

            //检查水平干管和排水立管的连接处
            List<HVResultItem> hvItems = CheckHVPipe(allPipes, pipeFittings, checkHoles);

            //检查弯头和H管
            List<PipeFitting> fittings = pipeFittings.FindAll(t => t.FittingType == PipeFittingType.PipeElbowDJ || t.FittingType == PipeFittingType.HPipe);

            //1.检查弯头 2.乙字管 3.排出管与排水立管连接的四通 4.H管
            List<Tuple<PipeFitting, List<WaterPipe>>> vitems = CheckFittingVPipe(fittings, checkHoles, allPipes);

            #region 检查水平干管和排水立管的连接处

            var hDesc = new Description("排水立管上连接排水横支管的楼层未设检查口", false);

            // Junction items are reported on the upper branch's first vertical pipe, with the
            // horizontal pipe attached. The message uses the storey chosen by
            // GetResultItemStoreyId.
            foreach (HVResultItem result in hvItems.FindAll(t => t.IsHorizontalPipe))
            {
                var result_Std = new IssueCaseInfo("2", hDesc);
                WaterPipe vPipe = result.UpBranchInfo.FirstVPipe;
                Storey storey = StoreyUtils.GetStorey(result.StoreyId);
                List<GraphicElement> associateComps = new List<GraphicElement>() { result.MainPipe };
                var description = new Description(storey.StoreyName + "层排水立管上连接排水横支管的楼层未设检查口", false);
                Component geoCompon = IssueModelUtils.GetComponent(vPipe, description, associateComps, null);
                issueDic.AddComponent(result_Std, geoCompon);
            }
            #endregion

            #region 弯头等问题
            Description bDesc = new Description("排水立管拐弯处和乙字管的上部未设检查口；", false);

            // Items whose lower branch came from the offset fallback are reported with the bend
            // message.
            foreach (HVResultItem result in hvItems.FindAll(t => !t.IsHorizontalPipe))
            {
                var result_Std = new IssueCaseInfo("2", bDesc);
                WaterPipe vPipe = result.UpBranchInfo.FirstVPipe;
                Storey storey = StoreyUtils.GetStorey(result.StoreyId);
                List<GraphicElement> associateComps = new List<GraphicElement>() { result.MainPipe };
                var description = new Description(storey.StoreyName + "层排水立管拐弯处未设检查口；", false);
                Component geoCompon = IssueModelUtils.GetComponent(vPipe, description, associateComps, null);
                issueDic.AddComponent(result_Std, geoCompon);
            }

            // For elbow fittings, each vertical pipe rising from the fitting without an opening on
            // its branch gets its own issue in that pipe's storey.
            foreach (Tuple<PipeFitting, List<WaterPipe>> vtuple in vitems.FindAll(t => t.Item1.FittingType == PipeFittingType.PipeElbowDJ))
            {
                foreach (WaterPipe pipe in vtuple.Item2)
                {
                    Storey storey = pipe.GetStorey();
                    var result_Std = new IssueCaseInfo("2", bDesc);
                    List<GraphicElement> associateComps = new List<GraphicElement>() { vtuple.Item1 };
                    var description = new Description(storey.StoreyName + "层排水立管乙字管的上部未设检查口；", false);
                    Component compon = IssueModelUtils.GetComponent(pipe, description, associateComps, null);
                    issueDic.AddComponent(result_Std, compon);
                }
            }

            Description hDesc1 = new Description("排水立管设有H管，检查口未设置在H管件的上边；", false);

            // H-pipe fittings are reported the same way, using the H-pipe message.
            foreach (Tuple<PipeFitting, List<WaterPipe>> vtuple in vitems.FindAll(t => t.Item1.FittingType == PipeFittingType.HPipe))
            {
                foreach (WaterPipe waterPipe in vtuple.Item2)
                {
                    var result_Std = new IssueCaseInfo("2", hDesc1);
                    Storey storey = waterPipe.GetStorey();
                    List<GraphicElement> associateComps = new List<GraphicElement> { vtuple.Item1 };
                    var description = new Description(storey.StoreyName + "层排水立管设有H管，检查口未设置在H管件的上边；", false);
                    Component compon = IssueModelUtils.GetComponent(waterPipe, description, associateComps, null);
                    issueDic.AddComponent(result_Std, compon);
                }
            }

            #endregion
            return new IssueModel(issueDic, null);
        }

        /// <summary>
        /// Only pipes kept by GetMainBranchPipes are searched, and only the non-vertical ones serve
        /// as the horizontal pipe of an item.
        /// </summary>
        private List<HVResultItem> CheckHVPipe(List<WaterPipe> allPipes, List<PipeFitting> pipeFittings,
            List<GraphicElement> checkHoles)
        {
            List<WaterPipe> waterPipes = GetMainBranchPipes(allPipes);

            List<HVResultItem> result = new List<HVResultItem>();

            List<WaterPipe> hpipes = waterPipes.FindAll(t => !t.IsVerticalPipe());

            var map = WaterPipeMap.GetInstance();
            foreach (WaterPipe hpipe in hpipes)
            {
                // Each path from the horizontal pipe becomes a BranchInfo. A pipe with no paths is
                // skipped.
                List<List<long>> branches = map.GetAllBranches(hpipe.Id);

                if (!branches.Any())
                {
                    continue;
                }

                List<BranchInfo> waterBranchInfos = branches.Select(t => new BranchInfo(t, waterPipes)).ToList();
                var hVItem = new HVResultItem(waterBranchInfos, hpipe, waterPipes);
                if (!hVItem.HasValue)
                {
                    continue;
                }

                // The storey must be fixed before the opening check, because openings are filtered
                // to that storey.
                hVItem.StoreyId = GetResultItemStoreyId(hVItem, waterBranchInfos, checkHoles);
                List<GraphicElement> filterHoles = checkHoles.FindAll(t => t.StoreyId == hVItem.StoreyId);
                // Any opening id on the upper branch means the junction already has a check
                // opening, so it is not reported.
                if (HasCheckHole(hVItem.UpBranchInfo.Branch, filterHoles))
                {
                    continue;
                }

                result.Add(hVItem);
            }

            // Removes duplicate junctions. Each junction item is taken out and compared with all
            // remaining items. If one matches, the item stays removed and idx steps back so the
            // item that slid into this slot is examined next; otherwise it is put back at the same
            // index. Bend items are never removed here.
            for (var idx = 0; idx < result.Count; idx++)
            {
                HVResultItem curTuple = result[idx];
                if (curTuple.IsHorizontalPipe)
                {
                    result.Remove(curTuple);
                    List<long> upBranch = curTuple.UpBranchInfo.Branch;
                    bool item1 = result.Any(t => HasShareBranch(upBranch, curTuple.StoreyId, t));
                    if (item1)
                    {
                        //与上一个相同
                        idx--;
                    }
                    else
                    {
                        result.Insert(idx, curTuple);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 存在共同树枝、不同树叶
        /// </summary>
        /// <param name="upBranch"></param>
        /// <param name="upBranchStoreyId"></param>
        /// <param name="testItem"></param>
        /// <returns></returns>
        private bool HasShareBranch(List<long> upBranch, long? upBranchStoreyId, HVResultItem testItem)
        {
            // Matches when testItem is a junction on the same storey and its lower branch holds
            // the same ids as upBranch, both without their first entry and with order ignored.
            // Example: [a,5,7] against lower branch [b,7,5] both give "5,7".
            bool result = false;
            if (testItem.IsHorizontalPipe     
                && upBranchStoreyId == testItem.StoreyId)
            {
                var item1Branch = testItem.DownBranchInfo.Branch;
                var sharebranches1 = upBranch.Skip(1).ToList();
                sharebranches1.Sort();
                var s1 = string.Join(",", sharebranches1);
                var sharebranches2 = item1Branch.Skip(1).ToList();
                sharebranches2.Sort();
                var s2 = string.Join(",", sharebranches2);
                result = (s1 == s2);
            }
            return result;
        }

        private long? GetResultItemStoreyId(HVResultItem hVResultItem, List<BranchInfo> branchInfos, List<GraphicElement> checkHoles)
        {
            BranchInfo upBranch = hVResultItem.UpBranchInfo;
            BranchInfo downBranch = hVResultItem.DownBranchInfo;
            //选择下方连接的那一个竖直干管，可能是透气管
            List<BranchInfo> findVBInfos = branchInfos.FindAll(testc => testc.BranchOuterId != upBranch.BranchOuterId && testc.BranchOuterId != downBranch?.BranchOuterId);
            // Only when exactly one other branch remains, besides the upper and lower ones, is its
            // last element used to place the item.
            long? storeyId = null;
            if (findVBInfos.Count == 1)
            {
                // The last id is looked up among the opening elements. A floor drain is placed by
                // the nearest storey to its own Z, any other element by its StoreyId, and an id
                // that matches nothing yields null.
                long? lastId = findVBInfos.FirstOrDefault()?.Branch.LastOrDefault();
                GraphicElement graphic = checkHoles.FirstOrDefault(t => t.Id == lastId);
                if (graphic is FloorDrain)
                {
                    FloorDrain floorDrain = graphic as FloorDrain;
                    Point3d? point3d = JsonConverter.ToPoint3d(floorDrain.StrLocation);
                    storeyId = StoreyUtils.GetNearestStorey(point3d.Value.Z)?.Id;
                }
                else
                {
                    storeyId = graphic?.StoreyId;
                }
            }
            // Falls back to the horizontal pipe's storey.
            return storeyId ?? hVResultItem.MainPipe.StoreyId;
        }

        /// <summary>
        /// 查找分支中的第一根管线，可限定为竖直管
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="waterPipes"></param>
        /// <param name="isVPipe"></param>
        /// <returns></returns>
        private static Tuple<WaterPipe, List<long>> FindFirstPipe(List<long> branch, List<WaterPipe> waterPipes,
            bool isVPipe = false)
        {
            // Starts at index 1 and passes over ids that match no pipe in waterPipes. The branch
            // is returned unchanged beside the pipe found.
            WaterPipe firstPipe = null;
            for (var i = 1; i < branch.Count; i++)
            {
                long id = branch[i];
                WaterPipe pipe = waterPipes.FirstOrDefault(t => t.Id == id);
                if (pipe == null)
                {
                    continue;
                }
                if (isVPipe)
                {
                    if (!pipe.IsVerticalPipe())
                    {
                        continue;
                    }

                    firstPipe = pipe;
                    break;
                }
                firstPipe = pipe;
                break;
            }

            return new Tuple<WaterPipe, List<long>>(firstPipe, branch);
        }

        private List<Tuple<PipeFitting, List<WaterPipe>>> CheckFittingVPipe(List<PipeFitting> bhFittings,
            List<GraphicElement> checkHoles, List<WaterPipe> waterPipes)
        {
            var result = new List<Tuple<PipeFitting, List<WaterPipe>>>();
            foreach (PipeFitting pipeFitting in bhFittings)
            {

                // Keeps only branches whose first pipe is vertical with its bottom at or above the
                // fitting's Z, which are the pipes leaving the fitting upward.
                Point3d fittingLoc = JsonConverter.ToPoint3d(pipeFitting.StrLocation).Value;
                List<Tuple<WaterPipe, List<long>>> conPipes = GetConnectPipes(pipeFitting, waterPipes)
                    .FindAll(t =>
                     {
                         bool b = false;
                         WaterPipe p = t.Item1;
                         if (p.IsVerticalPipe())
                         {
                             b = p.GetPipeSegment3d().GetBottomZ().IsNotLess(fittingLoc.Z);
                         }

                         return b;
                     });

                // Openings are restricted to the fitting's storey, and each kept branch is checked
                // along its whole id list.
                List<GraphicElement> filterHoles = checkHoles.FindAll(t => t.IsSameStorey(pipeFitting));

                var vPipes = new List<WaterPipe>();

                foreach (Tuple<WaterPipe, List<long>> conPipe in conPipes)
                {
                    if (!HasCheckHole(conPipe.Item2, filterHoles))
                    {
                        vPipes.Add(conPipe.Item1);
                    }
                }

                // A fitting is recorded only when at least one such pipe has no opening on its
                // branch.
                if (vPipes.Any())
                {
                    result.Add(new Tuple<PipeFitting, List<WaterPipe>>(pipeFitting, vPipes));
                }
            }

            return result;
        }

        /// <summary>
        /// 获取连接的管线
        /// </summary>
        /// <param name="pipeFitting"></param>
        /// <param name="waterPipes"></param>
        /// <returns></returns>
        private List<Tuple<WaterPipe, List<long>>> GetConnectPipes(PipeFitting pipeFitting,
            List<WaterPipe> waterPipes)
        {
            // Paths with no pipe after their first entry are dropped.
            return WaterPipeMap.GetInstance().GetAllBranches(pipeFitting.Id).Select(t => FindFirstPipe(t, waterPipes))
                .Where(t => t.Item1 != null).ToList();
        }

        /// <summary>
        /// True if any id in the branch, including the first, is an opening element's id. An empty
        /// branch gives false.
        /// </summary>
        private bool HasCheckHole(List<long> branch, List<GraphicElement> checkHoles)
        {
            bool hashole = false;
            foreach (long id in branch)
            {
                hashole = checkHoles.Any(testc => testc.Id == id);
                if (hashole)
                {
                    break;
                }
            }

            return hashole;
        }

        /// <summary>
        /// Covers the drain pipes tree by tree. Pipes are visited from the lowest bottom Z upward,
        /// and each pipe not yet in a built tree becomes the root of a new tree from WaterPipeMap.
        /// That tree's pipe ids are marked as seen, the tree is tagged, and its main pipes are
        /// collected.
        /// </summary>
        private List<WaterPipe> GetMainBranchPipes(List<WaterPipe> allPipes)
        {
            List<WaterPipe> waterPipes = new List<WaterPipe>();

            WaterPipeMap map = WaterPipeMap.GetInstance();

            IOrderedEnumerable<WaterPipe> downToUpWaterPipes = allPipes.OrderBy(t => t.GetPipeSegment3d().GetBottomZ());
            List<long> bfsids = new List<long>();
            var pipeIds = allPipes.Select(t => t.Id);
            foreach (WaterPipe pipe in downToUpWaterPipes)
            {
                if (bfsids.Contains(pipe.Id))
                {
                    continue;
                }

                ElementsTreeNode elementsTree = map.CreateElementsTree(pipe.Id);
                // Marking the ids before moving on stops the same network from being rebuilt from
                // one of its higher pipes.
                bfsids.AddRange(GeTreePipeIds(elementsTree, pipeIds));
                SetMainBranch(elementsTree, allPipes);
                waterPipes.AddRange(GetMainPipes(elementsTree, allPipes));
            }

            return waterPipes;
        }

        /// <summary>
        /// 根据横管树状结构获取横管管线
        /// </summary>
        /// <param name="elementsTree"></param>
        /// <param name="allPipes"></param>
        /// <returns></returns>
        private List<WaterPipe> GetMainPipes(ElementsTreeNode elementsTree, List<WaterPipe> allPipes)
        {
            List<WaterPipe> pipes = new List<WaterPipe>();
            foreach (ElementsTreeNode child in elementsTree.GetAllNodes())
            {
                // Nodes without a TagInfo are skipped.
                if (!(child.Tag is TagInfo setTag))
                {
                    continue;
                }
                foreach (long id in child.Current)
                {
                    WaterPipe pipe = allPipes.FirstOrDefault(t => t.Id == id);
                    if (pipe == null)
                    {
                        continue;
                    }

                    // All pipes of a main-branch node are kept.
                    if (setTag.IsMainBranch)
                    {
                        pipes.Add(pipe);
                        continue;
                    }
                    // For other nodes only the first matching pipe is tested, and isVPipe holds
                    // true for a non-vertical pipe. The pipe is kept if it is not vertical or its
                    // top rises above the second-last storey. Either way, the rest of the node is
                    // ignored.
                    bool isVPipe = !pipe.IsVerticalPipe();
                    bool isTopInRoof = IsPipeTopInRoofStorey(pipe);
                    if (!isVPipe && !isTopInRoof)
                    {
                        break;
                    }
                    pipes.Add(pipe);
                    break;
                }
            }
            return pipes;
        }

        /// <summary>
        /// 测试管线的顶部在屋顶层
        /// </summary>
        /// <param name="waterPipe"></param>
        /// <returns></returns>
        private bool IsPipeTopInRoofStorey(WaterPipe waterPipe)
        {
            bool result = false;
            double topZ = waterPipe.GetPipeSegment3d().GetTopZ();
            List<Storey> storeys = StoreyUtils.GetStoreys();
            // With fewer than two storeys the result is false. Otherwise top Z is compared with
            // the elevation of the second-to-last storey in the list from GetStoreys.
            if (storeys.Count >= 2)
            {
                Storey last2Storey = storeys[storeys.Count - 2];
                result = topZ.IsGreater(last2Storey.Elevation);
            }

            return result;
        }

        private List<long> GeTreePipeIds(ElementsTreeNode elementsTreeNode, IEnumerable<long> waterPipes)
        {
            // Intersect also drops duplicate ids.
            return elementsTreeNode.GetAllNodes().SelectMany(t => t.Current).Intersect(waterPipes).ToList();
        }

        /// <summary>
        /// Tags the tree bottom-up. Children are tagged first, recursively unless already tagged.
        /// This node then gets a Z range covering its own pipes and all its children.
        /// </summary>
        private void SetMainBranch(ElementsTreeNode elementsTree, List<WaterPipe> waterPipes)
        {
            List<TagInfo> finishedTagInfos = new List<TagInfo>();
            foreach (ElementsTreeNode node in elementsTree.Nodes)
            {
                TagInfo tag = node.Tag as TagInfo;
                if (tag != null)
                {
                    finishedTagInfos.Add(tag);
                    continue;
                }

                SetMainBranch(node, waterPipes);
                tag = node.Tag as TagInfo;
                if (tag != null)
                {
                    finishedTagInfos.Add(tag);
                }
            }

            if (finishedTagInfos.Any())
            {
                TagInfo tagInfo = GetLeafTagInfo(elementsTree, waterPipes);
                finishedTagInfos.Add(tagInfo);
                double minZ = finishedTagInfos.Min(t => t.MinZ);
                double maxZ = finishedTagInfos.Max(t => t.MaxZ);
                // With exactly one child (two tags), the flag is inherited from that child. With
                // two or more children it is recomputed as main when the lowest and highest Z fall
                // in different storeys by GetStoreyByZ. So a main flag only starts at a fork
                // spanning storeys.
                bool isMain = finishedTagInfos.Any(t => t.IsMainBranch == true);
                if (finishedTagInfos.Count > 2)
                {
                    isMain = (StoreyUtils.GetStoreyByZ(minZ) != StoreyUtils.GetStoreyByZ(maxZ));
                }
                elementsTree.Tag = new TagInfo(maxZ, minZ, isMain);
                return;
            }
            // A node without children gets only its own pipes' range and is never main.
            elementsTree.Tag = GetLeafTagInfo(elementsTree, waterPipes);
        }

        /// <summary>
        /// 叶子结点信息
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="waterPipes"></param>
        /// <returns></returns>
        private TagInfo GetLeafTagInfo(ElementsTreeNode leaf, List<WaterPipe> waterPipes)
        {
            List<long> branch2 = leaf.Current.ToList();

            // If no id in the node matches a pipe, the range stays at MinValue/MaxValue, which
            // leaves the parent's Min and Max unchanged.
            double upz = double.MinValue;

            double downz = double.MaxValue;
            foreach (long id in branch2)
            {
                WaterPipe pipe2 = waterPipes.FirstOrDefault(testc => testc.Id == id);
                if (pipe2 == null)
                {
                    continue;
                }

                double pipeUpz = pipe2.GetPipeSegment3d().GetTopZ();
                double pipeDownz = pipe2.GetPipeSegment3d().GetBottomZ();
                upz = Math.Max(upz, pipeUpz);
                downz = Math.Min(downz, pipeDownz);
            }

            return new TagInfo(upz, downz, false);
        }
    }
}
