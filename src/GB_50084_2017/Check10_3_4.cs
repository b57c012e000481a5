/*
 * Checks each high-level fire water tank's outlet pipes against three requirements: a check valve
 * is present, a check valve lies before an alarm valve's inlet, and the pipe diameter is at least
 * 100. A pipe counts as an outlet if it starts at the tank, or if it ends at the tank with its low
 * end near the tank bottom. For each such pipe, the valves are collected from the pipe's branches
 * that do not lead back into the tank, using the shared WaterPipeMap instance. Every tank and
 * outlet pair always gets clause-one and clause-three results. It gets a clause-two result only
 * when both kinds of valve were found.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50084_2017
{
    /// <summary>
    /// GB 50084-2017-10.3.4
    /// </summary>
    [ClauseIndex(Number = "GB 50084-2017-10.3.4")]
    public class Check10_3_4 : ClauseInspector
    {
        /// <summary>
        /// Returns null when the model has no tanks. Otherwise it returns an IssueModel, which
        /// stays empty if no pipe qualifies as an outlet.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var allTanks = _data.Get<HighFireWaterTank>();

            //当前楼层模型不存在高位消防水箱
            if (!allTanks.Any())
                return null;

            var allWaterPipes = _data.Get<WaterPipe>();

            //筛选高效止回阀
            var checkValves = _data.Get<Valve>().FindAll(c => c.ValveType == ValveType.HighPerformanceCheck);
            //筛选报警阀
            var alarmValves = _data.Get<Valve>().FindAll(a => a.ValveType == ValveType.Alarm);

            //获取管道上下游关系
            var map = WaterPipeMap.GetInstance();
            // All three clauses file their components under case id "0". They are told apart only
            // by the clause description passed with each IssueCaseInfo.
            var iDic = new IssueDic();

            var clauseOneDescription = new Description("高位消防水箱的出水管应设止回阀。", false);
            var clauseTwoDescription = new Description("高位消防水箱的出水管应设止回阀，并应与报警阀入口前管道连接。", false);
            var clauseThreeDescription = new Description("高位消防水箱的出水管管径应经计算确定，且不应小于100mm。", false);

            // Every tank is tested against every pipe, so a pipe touching two tanks is judged once
            // for each tank.
            foreach (var highFireTank in allTanks)
            {
                var tankBoungingBox = highFireTank.GetBoundingBox();
                foreach (var pipe in allWaterPipes)
                {
                    var segments = new List<Segment3d>();
                    segments.Add(pipe.StrLocation.ToSegment3d());

                    if (segments == null)
                        continue;

                    //判断管道是否出自水箱
                    if (pipe.FromId != highFireTank.Id)
                    {
                        //判断管道是否指向水箱
                        if (pipe.ToId != highFireTank.Id)
                            continue;

                        //判断水箱出水管
                        var z = LineUtils.GetBottomZ(segments.First());

                        // A pipe that flows into the tank still counts as an outlet if its lowest
                        // point is within 300 above the tank's bounding-box bottom. For example,
                        // with Min.Z = 5000, a bottom Z of 5300 passes, while 5301 skips the pipe.
                        if (!z.IsNotGreater(tankBoungingBox.Min.Z + 300, 0.01))
                            continue;
                    }

                    List<Valve> downCheckValves = new List<Valve>();
                    List<Valve> downAlarmValves = new List<Valve>();
                    var diameter = pipe.NorminalDiameter;
                    // Each branch is a list of element ids reachable from this pipe. The code
                    // treats a lower index as earlier along the branch, and clause two relies on
                    // that ordering.
                    var branches = map.GetAllBranches(pipe.Id);
                    var elementIds = new List<long>();
                    foreach (var branch in branches)
                    {
                        // Branches containing the tank id are ignored, so valves on the path back
                        // through the tank are not credited to this outlet.
                        if (!branch.Exists(i => i == highFireTank.Id))
                        {
                            foreach (var elementId in branch)
                            {
                                // The id list is deduplicated, because branches that share a trunk
                                // repeat the same elements.
                                if (!elementIds.Exists(e => e == elementId))
                                    elementIds.Add(elementId);
                            }
                        }
                    }

                    // Valves are matched by id against the pre-filtered lists, so only
                    // high-performance check valves and alarm valves are counted.
                    foreach (var elementId in elementIds)
                    {
                        downAlarmValves.AddRange(alarmValves.FindAll(a => a.Id == elementId));
                        downCheckValves.AddRange(checkValves.FindAll(c => c.Id == elementId));
                    }

                    //第一条文检查
                    var isCheck1Ok = downCheckValves.Any();
                    // Clause one passes if any check valve was found. In that case the found
                    // valves are attached to the component; if none were found, the list is empty.
                    var tank1Description = new Description("高位消防水箱的出水管", false);
                    tank1Description.Append(isCheck1Ok ? "设置了" : "未设置", "");
                    tank1Description.Append("止回阀", "");
                    var tank1Component = IssueModelUtils.GetComponent(isCheck1Ok ? ComponentResult.Ok : ComponentResult.Ng, highFireTank, tank1Description, downCheckValves);
                    iDic.AddComponent(new IssueCaseInfo("0", clauseOneDescription), tank1Component);

                    // Without at least one valve of each kind, no clause-two component is produced
                    // for this pipe.
                    if (downCheckValves.Any() && downAlarmValves.Any())
                    {
                        //第二条文检查
                        bool isCheck2Ok = false;
                        // These placeholders are replaced by the first matching pair. They are
                        // reported only when that pair exists.
                        var willCheckComponent = new Valve();
                        var notYetGetComponent = new Valve();
                        foreach (var ids in branches)
                        {
                            if (!ids.Exists(i => i == highFireTank.Id))
                            {
                                var checkValveList = downCheckValves.FindAll(c => ids.Exists(i => i == c.Id));
                                foreach (var checkValve in checkValveList)
                                {
                                    var alarmValveList = downAlarmValves.FindAll(a => ids.Exists(i => i == a.Id));
                                    foreach (var alarmValve in alarmValveList)
                                    {
                                        // A pair passes only if both valves share one branch and
                                        // the check valve comes first. For example, in the branch
                                        // [pipe, A, C, K], a check valve at C (index 2) before an
                                        // alarm valve at K (index 3) passes; reversed, it fails.
                                        isCheck2Ok = ids.Exists(i => i == checkValve.Id) && ids.Exists(a => a == alarmValve.Id) && (ids.FindIndex(i => i == checkValve.Id) < ids.FindIndex(i => i == alarmValve.Id));
                                        if (isCheck2Ok)
                                        {
                                            willCheckComponent = checkValve;
                                            notYetGetComponent = alarmValve;
                                            break;
                                        }
                                    }

                                    if (isCheck2Ok)
                                        break;
                                }

                                // The three nested breaks stop the search at the first passing
                                // pair, so only that pair is reported.
                                if (isCheck2Ok)
                                    break;
                            }
                        }

                        var tank2Description = new Description("高位消防水箱的出水管上的止回阀", false);
                        tank2Description.Append(isCheck2Ok ? "设置在了" : "未设置在", "");
                        tank2Description.Append("报警阀入口之前的管道上", "");
                        // When no pair is ordered correctly, the reported components are the tank
                        // and the check and alarm valves found downstream.
                        var tank2Component = IssueModelUtils.GetComponent(isCheck2Ok ? ComponentResult.Ok : ComponentResult.Ng, isCheck2Ok ? (IDBObject)willCheckComponent : highFireTank, tank2Description, isCheck2Ok ? new List<IDBObject> { notYetGetComponent } : downCheckValves.Concat<IDBObject>(downAlarmValves).ToList());
                        // On success the check valve is the main component and the alarm valve is
                        // attached. On failure the tank is the main component, with every
                        // downstream check valve and alarm valve attached.
                        iDic.AddComponent(new IssueCaseInfo("0", clauseTwoDescription), tank2Component);
                    }

                    // The diameter passes if it is at least 100 within a 0.1 tolerance. For
                    // example, 100 passes and 80 fails. The description formats the value with
                    // ToMmString.
                    var isDiameterOk = diameter.IsNotLess(100, 0.1);
                    var clauseThreeStr = "高位消防水箱的出水管的管径为" + diameter.ToMmString() + "，";
                    var tank3Description = new Description(clauseThreeStr, false);
                    tank3Description.Append(isDiameterOk ? "不小于" : "小于", "");
                    tank3Description.Append("规范要求的100mm", "");
                    // The clause-three component is the pipe itself, not the tank, so each outlet
                    // pipe carries its own diameter result.
                    var tank3Component = IssueModelUtils.GetComponent(isDiameterOk ? ComponentResult.Ok : ComponentResult.Ng, pipe, tank3Description);
                    iDic.AddComponent(new IssueCaseInfo("0", clauseThreeDescription), tank3Component);
                }
            }

            return new IssueModel(iDic);
        }
    }
}
