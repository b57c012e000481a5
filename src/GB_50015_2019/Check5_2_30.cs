/*
 * Flags horizontal gravity rainwater pipes at least 15 m long whose branches reach both a riser
 * whose bottom is at or above the pipe's level and a riser going below it, when no check hole is
 * found on those branches. Inspect gathers the rainwater pipes and check-hole valves, and
 * CheckHVPipe walks each long pipe's branches from the shared WaterPipeMap. The helpers pick each
 * branch's first pipe, compare riser bottoms with the pipe's start height and look for check-hole
 * ids. Each failing pipe becomes one component under case "2", with its length shown in metres.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    /// 5.2.30 建筑物内的雨水管道应按下列要求设置检查口和清扫口
    ///(3)当重力流雨水管道的悬吊管长度大于15m时，应设置中间检查口；当悬吊管上设置雨水斗时，应设置在悬吊管起端。
    /// </summary>
    [ClauseIndex("GB 50015-2019-5.2.30")]
    public class Check5_2_30 : ClauseInspector
    {
        /// <summary>
        /// 提示管长度
        /// </summary>
        private const double DrainPipeLength = 15000;//有单位转换的放到前面
        /// <summary>
        /// Returns null when the model has no rainwater pipes, otherwise an IssueModel that may
        /// hold no components.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //错误字典
            IssueDic failDic = new IssueDic();
            //所有的雨水管道
            List<WaterPipe> waterPipes = _data.Get<WaterPipe>().FindAll(t => t.MepSystemType == MEPSystemType.雨水系统);
            if (!waterPipes.Any())
            {
                return null;
            }
            //所有的检查口
            List<Valve> checkHoles = _data.Get<Valve>().FindAll(t => t.ValveType == ValveType.检查口);
            //所有的管件
            List<PipeFitting> pipeFittings = _data.Get<PipeFitting>();
            //不满足条件的悬吊管
            var pipeDownList = CheckHVPipe(waterPipes, pipeFittings, checkHoles);
            //遍历
            Description issue = new Description("重力流雨水排水系统中长度大于15m的雨水悬吊管，未设检查口");
            foreach (var item in pipeDownList)
            {
                var pipe = item.Item1;
                List<GraphicElement> graphicElements = new List<GraphicElement>();
                // Lengths are in millimetres; e.g. 18234 is shown as 18.23 m.
                string value = string.Format("重力流雨水排水系统中悬吊管长度{0} m,大于15m，未设检查口", UnitUtils.Mm2MRound(item.Item2, 2));
                Description iss = new Description(value);
                Component com = IssueModelUtils.GetComponent(pipe, iss, graphicElements);
                // All failing pipes share one clause-level issue; each component carries its own
                // length text.
                failDic.AddComponent(new IssueCaseInfo() { CaseName = "2", Issue = issue }, com);
            }
            return new IssueModel(failDic);
        }

        /// <summary>
        /// 查找不满足条件的悬吊管
        /// </summary>
        /// <param name="waterPipes"></param>
        /// <param name="pipeFittings"></param>
        /// <param name="checkHoles"></param>
        /// <returns></returns>
        private List<Tuple<WaterPipe, double>> CheckHVPipe(List<WaterPipe> waterPipes, List<PipeFitting> pipeFittings, List<Valve> checkHoles)
        {
            List<Tuple<WaterPipe, double>> results = new List<Tuple<WaterPipe, double>>();
            var hPipes = waterPipes.FindAll(t => !WaterPipeUtils.IsVerticalPipe(t));
            var map = WaterPipeMap.GetInstance();
            foreach (var waterPipe in hPipes)
            {
                var seg = JsonConverter.ToSegment3d(waterPipe.StrLocation);
                //大于15米的横管
                if (seg.GetLength().IsNotLess(DrainPipeLength) && waterPipe.GravityDrainageSystem)
                {
                    // The start point's height is the reference level for every riser comparison
                    // on this pipe.
                    double z = seg.StartPoint.Z;
                    //对每条和它相连的管子进行检测
                    //过滤出有悬立管的管道分支和对应的水平管
                    var branchPairList = map.GetAllBranches(waterPipe.Id)
                        .Select(t => FindFirstPipe(t, waterPipes)).Where(t => t.Item1 != null)
                        .GroupBy(t => t.Item1)
                        .Select(t => t.FirstOrDefault()).ToList();
                    // Branches were reduced to their first pipe and deduplicated by it above; only
                    // those whose first pipe is vertical are kept here.
                    var vPipist = branchPairList.FindAll(t => WaterPipeUtils.IsVerticalPipe(t.Item1));
                    // The pipe needs at least one such riser whose bottom is at or above z.
                    if (vPipist.FindAll(t => IsVPipeThanZ(t.Item1, z)).Any())
                    {
                        ///含有标高比最低管还低的悬立管
                        ///每个悬立管向下都要找到下一个悬立管或者水管，如果是悬立管继续，如果是水管查检查口2
                        bool allHasPipe = branchPairList.All(t => !HasDownPipe(t.Item2, waterPipes, z));
                        // Continues only if some branch reaches a vertical pipe ending below z.
                        if (!allHasPipe)
                        {
                            //如果没有和水平管相连的悬立管
                            //  那么和这些悬吊管相连的检查口上下楼层
                            var storey = StoreyUtils.GetStoreyByZ(z);
                            var curCHoles = checkHoles.FindAll(t => t.StoreyId == storey.Id);
                            // Reported when no two of those risers share a plan start point and no
                            // branch has a check hole before its first pipe, counting only check
                            // holes on the storey containing z.
                            if ((!IsConnectHorizontalPipe(vPipist))
                                && !branchPairList.Any(testc => HasCheckHole(testc, curCHoles)))
                            {
                                results.Add(new Tuple<WaterPipe, double>(waterPipe, seg.GetLength()));
                            }
                        }
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// 距离较近的横管连接
        /// </summary>
        /// <param name="vPipes"></param>
        /// <returns></returns>
        private bool IsConnectHorizontalPipe(List<Tuple<WaterPipe, List<long>>> vPipes)
        {
            // E.g. two risers starting at (1000, 2000) in plan form a group of two and make this
            // true; groups of three or more do not count.
            return vPipes.Select(t => WaterPipeUtils.GetPipeSegment3d(t.Item1).StartPoint)
                .Select(t => t.To2d()).GroupBy(t => t, new Point2dComparer())
                .Any(testc => testc.Count() == 2);//可能有坐标点非常接近的雨水管
        }
        /// <summary>
        /// 立管底部标高是否不低于指定标高
        /// </summary>
        /// <param name="waterPipe"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        private bool IsVPipeThanZ(WaterPipe waterPipe, double z)
        {
            // E.g. a bottom at 3000 with z of 3000 returns true, so a riser ending at the pipe's
            // level is not treated as going down.
            return waterPipe.GetPipeSegment3d().GetBottomZ().IsNotLess(z);
        }
        /// <summary>
        /// Returns the first id after index 0 matching a rainwater pipe, paired with the whole
        /// branch; with no match the pipe is null and the caller drops the pair.
        /// </summary>
        private Tuple<WaterPipe, List<long>> FindFirstPipe(List<long> branch, List<WaterPipe> waterPipes)
        {
            WaterPipe subPipe = null;
            //排除掉第一个，第一个是自身
            for (int i = 1; i < branch.Count; i++)
            {
                var id = branch[i];
                var testpipe = waterPipes.FirstOrDefault(t => t.Id == id);
                if (testpipe != null)
                {
                    subPipe = testpipe;
                    break;
                }
            }
            return new Tuple<WaterPipe, List<long>>(subPipe, branch);
        }


        private bool HasDownPipe(List<long> branch, List<WaterPipe> waterPipes, double z)
        {
            bool hasDownPipe = false;
            //排除掉第一个，第一个是自身
            for (int i = 1; i < branch.Count; i++)
            {
                var id = branch[i];
                var testpipe = waterPipes.FirstOrDefault(t => t.Id == id);
                // Ids matching no rainwater pipe are skipped; the first vertical rainwater pipe
                // ending below z stops the scan.
                if (testpipe != null && testpipe.IsVerticalPipe() && !IsVPipeThanZ(testpipe, z))
                {
                    hasDownPipe = true;
                    break;
                }
            }
            return hasDownPipe;
        }

        private bool HasCheckHole(Tuple<WaterPipe, List<long>> branch, List<Valve> checkHoles)
        {
            //是否有穿插的检查口
            bool hasCheckHole = false;
            // The scan includes index 0 and stops at the branch's first pipe, so only check holes
            // between the suspended pipe and that pipe count.
            foreach (var id in branch.Item2)
            {
                hasCheckHole = checkHoles.Any(testc => testc.Id == id);
                //有或者当前检查口
                if (hasCheckHole || id == branch.Item1.Id)
                {
                    break;
                }
            }
            return hasCheckHole;
        }
    }
}
