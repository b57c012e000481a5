/*
 * Checks the fittings on each domestic feed water pump's piping. The suction pipe must have a gate
 * valve. The outlet pipe must have a pressure gauge, a maintenance valve, and a check valve or
 * pump multi-function control valve. For each pump it finds a pump room or tank on the same
 * storey, uses its centre to tell the inlet pipe from the outlet pipe, and walks the branches that
 * WaterPipeMap reports from the pump. Valves and gauges are matched by Id against dictionaries
 * built once before the loop. Each missing fitting becomes a component under case "2" in a single
 * IssueDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    [ClauseIndex(Number = "GB 50015-2019-3.9.8")]
    public class Check3_9_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //获取生活给水水泵
            var waterPump = PumpUtils.GetFeedWaterPump();
            if (!waterPump.Any())
            {
                // With no pumps the method returns null rather than an empty IssueModel.
                return null;
            }

            IssueDic issueDic = new IssueDic();

            //管网拓扑
            WaterPipeMap map = WaterPipeMap.GetInstance();

            //生活水泵泵房
            var space = _data.GetSpaces(SpaceCategory.生活水泵房);

            //水箱
            var tanks = _data.Get<Tank>();

            //闸阀

            var ValveOfGate = _data.Get<Valve>()
                    .Where(x => x.ValveType == ValveType.闸阀
                    || x.ValveType == ValveType.水泵出水口
                    || x.ValveType == ValveType.水泵进水口)
                    .ToDictionary(x => x.Id);

            //止回阀或水泵多功能控制阀
            var ValueOfGateCheck = _data.Get<Valve>()
                        .Where(x => x.ValveType == ValveType.止回阀
                        || x.ValveType == ValveType.水泵出水口
                        || x.ValveType == ValveType.水泵控时器)
                        .ToDictionary(x => x.Id);

            //压力表
            var pressureMeter = _data.GetDict<PressureMeter>();

            #region 定义描述

            // ValveType.水泵出水口 is in both ValveOfGate and ValueOfGateCheck, so one such valve
            // satisfies both outlet valve checks; ToDictionary throws if two valves share an Id.
            Description descOfNoPressureMeter = new Description("水泵的出水管上未装设压力表");
            Description descOfNoRestoration = new Description("水泵的出水管上未装设检修阀门");
            Description descOfNoGateCheck = new Description("水泵的出水管上未装设止回阀或水泵多功能控制阀");
            Description descOfNoGate = new Description("自灌式吸水的水泵吸水管上未装设阀门");

            #endregion

            foreach (var pump in waterPump)
            {
                Storey storey = pump.GetStorey();

                // Only the first pump room and the first tank on the pump's storey are considered.
                Space space1 = space.FirstOrDefault(x => x.IsSameStorey(pump));
                Tank tank = tanks.FirstOrDefault(x => x.IsSameStorey(pump));

                Point2d? centerpoint = null;

                if (space1 != null)
                {
                    centerpoint = space1.GetBoundingBox()?.Center.To2d();
                }

                if (tank != null)
                {
                    // Assigned after the space, so a tank on the same storey takes precedence over
                    // the pump room; a tank whose bounding box is null leaves the centre null.
                    centerpoint = tank.GetBoundingBox()?.Center.To2d();
                }

                // Without a room or tank centre the inlet and outlet cannot be told apart, so the
                // pump is skipped.
                if (centerpoint == null)
                {
                    continue;
                }
                // 与水泵连接的拓扑结构
                List<long> cntInfo = map.CntInfo[pump.Id];

                // 泵房或水箱中心点
                Point2d central = centerpoint.Value;

                // 水泵位置
                Point2d location = pump.StrLocation.ToPoint2d().Value;

                // This distance, the centre and the pump's connections go to FindPipe, which sets
                // inPipe and outPipe by reference; either may stay null and its check is then
                // skipped.
                double locationToPump = central.Distance(location);

                //水泵的进水管和出水管
                WaterPipe inPipe = null;
                WaterPipe outPipe = null;

                // 找出水泵连接的进水管和出水管
                FireProtectionUtils.FindPipe(map.PipeDic, centerpoint.Value, cntInfo, locationToPump, ref inPipe, ref outPipe);

                // 获取所有的水泵支路
                List<List<long>> branches = map.GetAllBranches(pump.Id);
                // A pump with no branches gets no checks, even if an inlet or outlet pipe was
                // found.
                if (!branches.Any())
                {
                    continue;
                }

                //检查吸水管
                if (inPipe != null)
                {
                    //获取进水口的所有支路
                    var inPipeBranches = branches.FindAll(x => x.Contains(inPipe.Id)).Select(x => FireProtectionUtils.GetValveRange(map, x)).ToList();

                    //如果在支路上找不到闸阀就说明未设置
                    if (!FindInBranches(inPipeBranches, ValveOfGate))
                    {
                        // Only branches through inPipe, each trimmed by GetValveRange, were
                        // searched; their pipes are collected to highlight together with inPipe.
                        List<GraphicElement> relatedObj = new List<GraphicElement>();

                        // Branch Ids that are not pipes, such as valves, are skipped; a pipe that
                        // lies on several branches is added once per branch.
                        inPipeBranches.ForEach(x => x.Where(id => map.PipeDic.ContainsKey(id)).ToList().ForEach(id => relatedObj.Add(map.PipeDic[id])));

                        Description desc = new Description($"{storey.StoreyName}层生活水泵的水泵吸水管上未设置闸阀");
                        Component component = IssueModelUtils.GetComponent(inPipe, desc, relatedObj);
                        issueDic.AddComponent(new IssueCaseInfo("2", descOfNoGate), component);
                    }
                }

                //检查出水管
                if (outPipe != null)
                {
                    //取支路时排除压力表所在支路的分叉点
                    List<long> excludeCnt = GetExcludeCnt(map, branches, pressureMeter);
                    //获取出水管的所有支路
                    var outBranches = branches.FindAll(x => x.Contains(outPipe.Id));
                    // Branches that end at a pressure gauge are dropped here; the rest are used to
                    // highlight related pipes and for the valve checks. The gauge check below uses
                    // the unfiltered branches,
                    // so a gauge at the end of a branch still counts.
                    var outPipeBranches = outBranches
                                                    .Where(x => !pressureMeter.ContainsKey(x.Last()))
                                                    .Select(x => FireProtectionUtils.GetValveRange(map, x, excludeCnt)).ToList();

                    // Built from the filtered, trimmed outlet branches and shared by all three
                    // outlet issues of this pump.
                    List<GraphicElement> relatedObj = new List<GraphicElement>();
                    outPipeBranches.ForEach(x => x.Where(id => map.PipeDic.ContainsKey(id)).ToList().ForEach(id => relatedObj.Add(map.PipeDic[id])));

                    //如果在支路上找不到压力表就说明未设置
                    if (!FindInBranches(outBranches, pressureMeter))
                    {
                        Description desc = new Description($"{storey.StoreyName}层生活水泵的出水管上未设置压力表");
                        Component component = IssueModelUtils.GetComponent(outPipe, desc, relatedObj);
                        issueDic.AddComponent(new IssueCaseInfo("2", descOfNoPressureMeter), component);
                    }

                    //如果在支路上找不到检修阀就说明未设置
                    if (!FindInBranches(outPipeBranches, ValveOfGate))
                    {
                        // The maintenance valve test reuses ValveOfGate, the same set the suction
                        // check uses.
                        Description desc = new Description($"{storey.StoreyName}层生活水泵的出水管上未设置检修阀门");
                        Component component = IssueModelUtils.GetComponent(outPipe, desc, relatedObj);
                        issueDic.AddComponent(new IssueCaseInfo("2", descOfNoRestoration), component);
                    }

                    //如果在支路上找不到止回阀或水泵多功能阀就说明未设置
                    if (!FindInBranches(outPipeBranches, ValueOfGateCheck))
                    {
                        // Reported only when no trimmed outlet branch holds a valve from
                        // ValueOfGateCheck.
                        Description desc = new Description($"{storey.StoreyName}层生活水泵的出水管上未设置止回阀或水泵多功能控阀");
                        Component component = IssueModelUtils.GetComponent(outPipe, desc, relatedObj);
                        issueDic.AddComponent(new IssueCaseInfo("2", descOfNoGateCheck), component);
                    }
                }
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 获得需排除的节点，即以压力表结尾的支路上的分叉点
        /// </summary>
        private List<long> GetExcludeCnt(WaterPipeMap map, List<List<long>> branches, Dictionary<long, PressureMeter> pmDic)
        {
            // Example: for a branch [pump, p1, t1, p2, gauge] whose last Id is in pmDic and where
            // t1 has three entries in CntInfo, t1 is returned; a gauge branch with no node of more
            // than two connections adds nothing.
            List<long> list = new List<long>();
            foreach (var branche in branches)
            {
                if (pmDic.ContainsKey(branche.Last()))
                {
                    long id = -1L;
                    // The whole branch is scanned and id is overwritten at each fork, so the fork
                    // nearest the gauge end is kept.
                    foreach (var item in branche)
                    {
                        // More than two connections marks a fork; nodes missing from CntInfo are
                        // ignored.
                        if (map.CntInfo.ContainsKey(item) && map.CntInfo[item].Count > 2)
                        {
                            id = item;
                        }
                    }
                    if (id != -1L)
                    {
                        // The same fork can be added more than once when several gauge branches
                        // pass through it.
                        list.Add(id);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 根据支路拓扑在给定字典中检查目标
        /// </summary>
        private bool FindInBranches<T>(List<List<long>> branches, Dictionary<long, T> dic) where T : GraphicElement
        {
            // Returns true at the first Id that is a key in dic; an empty branch list gives false,
            // which the caller reports as a missing fitting.
            foreach (var branche in branches)
            {
                foreach (var id in branche)
                {
                    if (dic.ContainsKey(id))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
