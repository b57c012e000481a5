/*
 * Checks the valves on the inlet and outlet pipes of each stabilized pressure pump returned by
 * PumpUtils. The water pipes are first turned into an undirected graph over the element ids at
 * their ends. That graph is held as a list of ids, an id-to-row index and a boolean adjacency
 * matrix. For each pump inside a mechanical space, FindPipe picks its inlet and outlet pipes, and
 * the element at the far end of each is tested against the valve sets. Every gap becomes an issue
 * component in one IssueDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.3.5")]
    public class Check5_3_5 : ClauseInspector
    {

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var dic = new IssueDic();
            var pumps = PumpUtils.GetStabilizedPressurePump();
            // The check stops with null, not an empty model, when there are no pumps, no water
            // pipes or no pump rooms.
            if (!pumps.Any()) { return null; }


            var water_pipes = _data.Get<WaterPipe>();
            // ToDictionary throws if two pipes share an Id; the same holds for the valve and pump
            // dictionaries below.
            var ori_water_pipes = water_pipes.ToDictionary(x => x.Id, x => x);
            if (!water_pipes.Any()) { return null; }

            var spaces = new List<Space>();
            spaces.AddRange(_data.GetSpaces(SpaceCategory.Pump, SpaceCategory.PoolWaterPumpRoom));
            if (!spaces.Any()) { return null; }

            var mecheSpcs = _data.GetSpaces(SpaceCategory.Mechenical);

            var ori_valves = _data.Get<Valve>();
            // BDValve goes into both sets, so one such valve at the outlet end meets both the gate
            // and the check requirement.
            var bright_rod_gate_valves = ori_valves.Where(x => x.ValveType == ValveType.BrightRodGateValve || x.ValveType == ValveType.BDValve).ToDictionary(x => x.Id, x => x);
            var noise_check_valves = ori_valves.Where(x => x.ValveType == ValveType.NoiseCheckValve || x.ValveType == ValveType.BDValve).ToDictionary(x => x.Id, x => x);

            var ori_pumps = pumps.ToDictionary(x => x.Id, x => x);

            // Maps each element id found at either end of a pipe to the ids of the pipes touching
            // it, so pumps and valves both become keys.
            var pump_valve_ids = new Dictionary<long, List<long>>();
            foreach (var pipe in water_pipes)
            {
                if (pipe.FromId != null)
                    pump_valve_ids.AddToDict((long)pipe.FromId, pipe.Id);
                if (pipe.ToId != null)
                    pump_valve_ids.AddToDict((long)pipe.ToId, pipe.Id);
            }

            var objIdList = pump_valve_ids.Keys.ToList();
            // IndexOf is linear, so building this is quadratic in the endpoint count; keys [10,
            // 20] give 10→0 and 20→1.
            var index = objIdList.ToDictionary(x => x, x => objIdList.IndexOf(x));
            var isAdjacent = new bool[objIdList.Count, objIdList.Count];
            foreach (var pipe in water_pipes)
            {
                if (pipe.FromId != null && pipe.ToId != null)
                {
                    // Both directions are set, so a pipe from 10 to 20 marks [0,1] and [1,0]; a
                    // pipe missing an end adds no edge.
                    isAdjacent[index[(long)pipe.FromId], index[(long)pipe.ToId]] = isAdjacent[index[(long)pipe.ToId], index[(long)pipe.FromId]] = true;
                }
            }
            


            var description1 = new Description("稳压泵吸水管未设置明杆闸阀", false);
            var description2 = new Description("稳压泵出水管未设置消声止回阀或明杆闸阀", false);

            foreach (var pump in pumps)
            {
                var space = mecheSpcs.FirstOrDefault(x => SpaceUtils.IsInSpace(pump, x, true));
                // A pump outside every mechanical space, or touching no pipe, is skipped without
                // an issue.
                if (space is null || !pump_valve_ids.ContainsKey(pump.Id)) continue;

                var storey = StoreyUtils.GetStorey(pump);
                // Takes the first pump room on the pump's storey, which need not contain the pump;
                // messages use the mechanical space's name instead.
                var pumpRoom = spaces.FirstOrDefault(x => StoreyUtils.IsSameStorey(x, pump));
                if (pumpRoom is null) continue;

                var roomCenter = Point3dUtils.To2d(IDBGeometryUtils.GetBoundingBox(pumpRoom).Center);
                var pipeIds = pump_valve_ids[pump.Id];
                var distance = roomCenter.Distance(JsonConverter.ToPoint2d(pump.StrLocation).Value);

                WaterPipe inletPipe = null;
                WaterPipe outletPipe = null;
                // Either pipe may stay null, and that side then goes unchecked.
                FireProtectionUtils.FindPipe(ori_water_pipes, roomCenter, pipeIds, distance, ref inletPipe, ref outletPipe);

                if (inletPipe != null)
                {
                    var inletOtherId = inletPipe.FromId == pump.Id ? inletPipe.ToId : inletPipe.FromId;
                    if (!inletOtherId.HasValue || !bright_rod_gate_valves.ContainsKey(inletOtherId.Value))
                    {
                        var message = new Description("位于" + storey.StoreyName + "层的" + space.Name + "内稳压泵的吸水管未设置明杆闸阀", false);
                        var Component = IssueModelUtils.GetComponent(inletPipe, message, new List<GraphicElement> { pump });
                        dic.AddComponent(new IssueCaseInfo("2", description1), Component);
                    }
                }

                if (outletPipe != null)
                {
                    var outletOtherId = outletPipe.FromId == pump.Id ? outletPipe.ToId : outletPipe.FromId;
                    // && binds tighter than ||, so this fires when the outlet has no far end or
                    // that end is neither a gate valve nor a check valve.
                    if (!outletOtherId.HasValue || !bright_rod_gate_valves.ContainsKey(outletOtherId.Value) && !noise_check_valves.ContainsKey(outletOtherId.Value))
                    {
                        var message = new Description("位于" + storey.StoreyName + "层的" + space.Name + "内稳压泵的出水管未设置明杆闸阀和消声止回阀", false);
                        var Component = IssueModelUtils.GetComponent(outletPipe, message, new List<GraphicElement> { pump });
                        dic.AddComponent(new IssueCaseInfo("2", description2), Component);
                    }
                    else if (!bright_rod_gate_valves.ContainsKey(outletOtherId.Value) || !noise_check_valves.ContainsKey(outletOtherId.Value))
                    {
                        var hasGateValve = bright_rod_gate_valves.ContainsKey(outletOtherId.Value);
                        var missingValves = hasGateValve ? noise_check_valves : bright_rod_gate_valves;
                        var foundValves = hasGateValve ? bright_rod_gate_valves : noise_check_valves;
                        var missingName = hasGateValve ? "消声止回阀" : "明杆闸阀";

                        var found = false;
                        // The far end came from a pipe endpoint, so it is always a key of index.
                        var valveIndex = index[outletOtherId.Value];
                        for (int k = 0; k < objIdList.Count; k++)
                        {
                            // Only direct neighbours count: gate valve 20 piped to check valve 30
                            // passes, but a valve two pipes away does not.
                            if (isAdjacent[k, valveIndex] && missingValves.ContainsKey(objIdList[k]))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            var message = new Description("位于" + storey.StoreyName + "层的" + space.Name + "内稳压泵的出水管未设置" + missingName, false);
                            // foundValves is sure to hold the far-end valve here, so it is
                            // attached beside the pump.
                            var Component = IssueModelUtils.GetComponent(outletPipe, message, new List<GraphicElement> { pump, foundValves[outletOtherId.Value] });
                            dic.AddComponent(new IssueCaseInfo("2", description2), Component);
                        }
                    }
                }
            }
            return new IssueModel(dic);
        }
    }
}
