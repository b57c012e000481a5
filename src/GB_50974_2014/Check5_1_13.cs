/*
 * Checks the valves on the suction and discharge pipes of each fire pump and records an issue for
 * each required valve that is missing or lacks a required feature. For each fire pump it takes a
 * pump or pump-room space on the same storey and looks up the pipes attached to the pump in the
 * shared WaterPipeMap. FireProtectionUtils.FindPipe then picks one inlet and one outlet pipe from
 * those. For each side, the pipe branch holding that pipe is turned into a range of ids, and those
 * ids are matched against valve dictionaries built once before the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.1.13")]
    public class Check5_1_13 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            List<Space> useSpaceCategories = new List<Space>();
            useSpaceCategories.AddRange(_data.GetSpaces(SpaceCategory.Pump, SpaceCategory.PumpRoom));
            // Returns null rather than an empty IssueModel when the model has no pump or pump-room
            // spaces, so no result is produced at all.
            if (!useSpaceCategories.Any()) { return null; }
            List<Pump> pumps = PumpUtils.GetFirePump();
            var waterPipeMap = WaterPipeMap.GetInstance();
            List<Valve> valves = _data.Get<Valve>();
            // ToDictionary throws on a repeated key, so valve ids must be unique. Each dictionary
            // holds one valve type, so an id from a branch range can be classified with a single
            // lookup.
            var mgzfDic = valves.Where(x => x.ValveType == ValveType.闸阀).ToDictionary(x => x.Id);
            var agzfDic = valves.Where(x => x.ValveType == ValveType.暗杆阀门).ToDictionary(x => x.Id);
            var dfDic = valves.Where(x => x.ValveType == ValveType.蝶阀).ToDictionary(x => x.Id);
            // Both plain and silent check-valve types count as check valves for the discharge-side
            // rule.
            var zhfDic = valves.Where(x => x.ValveType == ValveType.止回阀 || x.ValveType == ValveType.消声止回阀).ToDictionary(x => x.Id);
            foreach (var pump in pumps)
            {
                var storey = StoreyUtils.GetStorey(pump);
                // Only the first matching space on the pump's storey is used; a pump on a storey
                // with no such space is skipped.
                var space = useSpaceCategories.Where(x => StoreyUtils.IsSameStorey(x, pump)).FirstOrDefault();
                if (space == null) { continue; }
                var point = IDBGeometryUtils.GetBoundingBox(space).Center.To2d();
                // A pump with no entry in the connection map has no attached pipes and is skipped.
                if (!waterPipeMap.CntInfo.ContainsKey(pump.Id)) { continue; }
                var pipeIds = waterPipeMap.CntInfo[pump.Id];
                var pumpLocation = pump.StrLocation.ToPoint2d().Value;
                // The space centre and its distance to the pump are passed to FindPipe, which sets
                // inPipe and outPipe by ref. Either may stay null, and that side is then not
                // checked.
                double maxDis = point.Distance(pumpLocation);
                WaterPipe inPipe = null, outPipe = null;
                FireProtectionUtils.FindPipe(waterPipeMap.PipeDic, point, pipeIds, maxDis, ref inPipe, ref outPipe);
                var members = waterPipeMap.GetAllBranches(pump.Id);
                // A pump whose connections yield no branches is skipped before either side is
                // examined.
                if (!members.Any()) { continue; }
                if (inPipe != null)
                {
                    // Only the first branch that contains the chosen pipe is used; if no branch
                    // contains it, that side reports nothing.
                    var newMembers = members.FirstOrDefault(x => x.Contains(inPipe.Id));
                    if (newMembers != null)
                    {
                        // The range mixes pipe and valve ids. Pipe ids become elems, which are
                        // attached to every issue on this side as related elements. The same ids
                        // are matched against the valve dictionaries below.
                        var ids = FireProtectionUtils.GetValveRange(waterPipeMap, newMembers);
                        List<GraphicElement> elems = new List<GraphicElement>();
                        foreach (var pipeId in ids)
                        {
                            if (waterPipeMap.PipeDic.ContainsKey(pipeId))
                            {
                                elems.Add(waterPipeMap.PipeDic[pipeId]);
                            }
                        }
                        IEnumerable<Valve> sRanmgzfs = ids.FindAll(x => mgzfDic.ContainsKey(x)).Select(x => mgzfDic[x]);
                        IEnumerable<Valve> sRanagzfs = ids.FindAll(x => agzfDic.ContainsKey(x)).Select(x => agzfDic[x]);
                        IEnumerable<Valve> sRandfs = ids.FindAll(x => dfDic.ContainsKey(x)).Select(x => dfDic[x]);
                        bool mgzfExist = sRanmgzfs.Any();
                        bool agzfExist = sRanagzfs.Any();
                        bool dfExist = sRandfs.Any();
                        // An issue is raised only when none of the three accepted valve types is
                        // present. A gate valve by itself satisfies the suction side with no
                        // further checks.
                        if (!mgzfExist && !agzfExist && !dfExist)
                        {
                            var rule = new Description("消防水泵的吸水管上未设置明杆闸阀，未设置带自锁装置的蝶阀，且未设置设有开启刻度和标志的暗杆阀门");
                            var description = new Description(string.Format("{0}层消防水泵的吸水管上未设置明杆闸阀，未设置带自锁装置的蝶阀，且未设置设有开启刻度和标志的暗杆阀门", storey.StoreyName));
                            var component = IssueModelUtils.GetComponent(inPipe, description, elems, null);
                            issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                        }
                        else
                        {
                            if (dfExist)
                            {
                                // Only the first butterfly valve in the range is tested for a
                                // self-lock; any others are not examined.
                                var df = sRandfs.First();
                                if (!df.HasSelfLock)
                                {
                                    var rule = new Description("消防水泵的吸水管上的蝶阀未设置自锁装置");
                                    var description = new Description(string.Format("{0}层消防水泵的吸水管上的蝶阀未设置自锁装置", storey.StoreyName));
                                    var component = IssueModelUtils.GetComponent(df, description, elems, null);
                                    issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                                }
                            }
                            if (agzfExist)
                            {
                                // As with the butterfly valve, only the first concealed-stem valve
                                // is tested for an opening scale and mark.
                                var agzf = sRanagzfs.First();
                                if (!agzf.HasOpenTickMark)
                                {
                                    var rule = new Description("消防水泵的吸水管上的暗杆阀门未设有开启刻度和标志");
                                    var description = new Description(string.Format("{0}层消防水泵的吸水管上的暗杆阀门未设有开启刻度和标志", storey.StoreyName));
                                    var component = IssueModelUtils.GetComponent(agzf, description, elems, null);
                                    issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                                }
                            }
                        }
                    }
                }
                if (outPipe != null)
                {
                    var newMembers = members.FirstOrDefault(x => x.Contains(outPipe.Id));
                    if (newMembers != null)
                    {
                        var ids = FireProtectionUtils.GetValveRange(waterPipeMap, newMembers);
                        List<GraphicElement> elems = new List<GraphicElement>();
                        foreach (var pipeId in ids)
                        {
                            if (waterPipeMap.PipeDic.ContainsKey(pipeId))
                            {
                                elems.Add(waterPipeMap.PipeDic[pipeId]);
                            }
                        }
                        IEnumerable<Valve> sRanmgzfs = ids.FindAll(x => mgzfDic.ContainsKey(x)).Select(x => mgzfDic[x]);
                        IEnumerable<Valve> sRanzhfs = ids.FindAll(x => zhfDic.ContainsKey(x)).Select(x => zhfDic[x]);
                        IEnumerable<Valve> sRandfs = ids.FindAll(x => dfDic.ContainsKey(x)).Select(x => dfDic[x]);
                        bool mgzfExist = sRanmgzfs.Any();
                        bool zhfExist = sRanzhfs.Any();
                        bool dfExist = sRandfs.Any();
                        // The check-valve test is independent of the gate/butterfly test, so one
                        // discharge pipe can raise two issues.
                        if (!zhfExist)
                        {
                            var rule = new Description("消防水泵的出水管上未设止回阀");
                            var description = new Description(string.Format("{0}层消防水泵的出水管上未设止回阀", storey.StoreyName));
                            var component = IssueModelUtils.GetComponent(outPipe, description, elems, null);
                            issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                        }
                        if (!mgzfExist && !dfExist)
                        {
                            var rule = new Description("消防水泵的出水管上未设明杆闸阀或带自锁装置的蝶阀");
                            var description = new Description(string.Format("{0}层消防水泵的出水管上未设明杆闸阀或带自锁装置的蝶阀", storey.StoreyName));
                            var component = IssueModelUtils.GetComponent(outPipe, description, elems, null);
                            issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                        }
                        else if (dfExist)
                        {
                            var df = sRandfs.First();
                            if (!df.HasSelfLock)
                            {
                                var rule = new Description("消防水泵的出水管上的蝶阀未设置自锁装置");
                                var description = new Description(string.Format("{0}层消防水泵的出水管上的蝶阀未设置自锁装置", storey.StoreyName));
                                var component = IssueModelUtils.GetComponent(df, description, elems, null);
                                issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                            }
                        }
                    }
                }
            }
            // Every issue uses case "0" keyed by its rule text, so findings with the same rule are
            // grouped together in the returned model.
            return new IssueModel(issueDic);
        }
    }
}
