/*
 * Checks each room and atrium as a fire pool against a replenishment-time limit and an inlet pipe
 * diameter limit. The effective volume is area times effective water depth, and the room is
 * flagged when that volume exceeds 2000 and the rounded replenishment time exceeds 96. The check
 * then takes a fire-protection end pipe with an end inside the room and follows the connected pipe
 * chain through GetBranch, using the shared WaterPipeMap connection data. Each pipe on that chain
 * is flagged when it is below 100 or below a diameter computed from the volume, and all findings
 * go into one IssueDic returned as an IssueModel.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    /// <summary>
    /// 4.3.3 消防水池补水时间不应大于96h，补水管管径应计算确定。进水管管径不应小于100mm且不应小于计算值
    /// </summary>
    [ClauseIndex(Number = "GB 50974-2014-4.3.3")]
    public class Check4_3_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var dic = new IssueDic();

            var rooms = new List<Space>();
            rooms.AddRange(_data.GetSpaces(SpaceCategory.Room, SpaceCategory.Atrium));//获取所有房间和中庭
            // With no rooms or atria the check returns null instead of an empty IssueModel.
            if (!rooms.Any()) return null;

            // Only fire protection pipes can be the inlet pipe; the meters are kept so branch
            // walks stop at a water meter.
            var pipes = _data.Get<WaterPipe>().FindAll(x => x.MepSystemType == MEPSystemType.FireProtectionSystem);
            var meters = _data.Get<WaterFlowMeter>();
            var map = WaterPipeMap.GetInstance();

            var maxWaterVolume = 2000;
            var maxTime = 96;

            var waterVolSubject = new Description("消防水池补水时间大于96h",false);
            var diaSubject = new Description("消防水池进水管管径小于100mm", false);

            foreach (var room in rooms)
            {
                var storey = room.GetStorey();
                var pool = room.GetExtendProperty<FirePoolInfo>();
                var waterVol = room.Area * pool.EffectiveWaterDepth;
                var resultWaterVol = UnitUtils.RoundAwayFromZero(waterVol, 2);
                var resultTime = UnitUtils.RoundAwayFromZero(pool.ReplenishmentTime, 1);
                // Both conditions must hold: 600 m² × 3.5 m = 2100 with a replenishment time of
                // 100.04, rounded to 100.0, is flagged, while a 1500 m³ pool with 120 h is not.
                if (resultWaterVol > maxWaterVolume && resultTime > maxTime)//室内/室外消防水池有效总容积大于2000m³且补水时间大于96h
                {
                    var subject_vol = new Description($"{storey.StoreyName}层室内/室外消防水池有效总容积大于2000m3，补水时间为{resultTime}h，大于96h", false);
                    var comp_vol = room.GetComponent(subject_vol, null, null);
                    dic.AddComponent(new IssueCaseInfo("2", waterVolSubject, LegendId.DIB_002, ViewType.IDB_DrawingBoard), comp_vol);
                }

                // The computed diameter grows with the square root of the volume divided by a
                // fixed constant. It is converted to millimetres and rounded to one decimal, and
                // is used only for the comparison and the message text.
                var value = UnitUtils.M2MmRound(Math.Sqrt(waterVol) / Math.Sqrt(203472), 1, MidpointRounding.AwayFromZero);
                // Only the first end pipe with an end inside the room is used, so a room with
                // several inlets is checked along one chain.
                var endPipe = pipes.FirstOrDefault(x => x.IsEndWaterPipe() && IsPipeInsideRoom(x, room));//找到消防水池插入的管
                if (endPipe != null)
                {
                    var branch = GetBranch(map, endPipe, meters);//找到支路
                    foreach (var pipe in branch)
                    {
                        var dia = UnitUtils.RoundAwayFromZero(pipe.NorminalDiameter, 1);//公称直径
                        // A pipe under 100 gets only the 100 mm message even if it is also below
                        // the computed value; the computed-value check applies only from 100
                        // upward.
                        if (dia < 100)
                        {
                            var subject_dia = new Description($"{storey.StoreyName}层室内/室外消防水池进水管管径计算值为{value}mm，实际值为{dia}mm，小于100mm", false);
                            // The room is passed as a related element so the issue shows the pipe
                            // together with its pool.
                            var comp_dia = pipe.GetComponent(subject_dia, new List<GraphicElement>() { room }, null);
                            dic.AddComponent(new IssueCaseInfo("2", diaSubject, LegendId.DIB_002, ViewType.IDB_DrawingBoard), comp_dia);
                        }
                        else if (dia < value)
                        {
                            var subject_dia = new Description($"{storey.StoreyName}层室内/室外消防水池进水管管径计算值为{value}mm，实际值为{dia}mm，小于计算值", false);
                            var comp_dia = pipe.GetComponent(subject_dia, new List<GraphicElement>() { room }, null);
                            dic.AddComponent(new IssueCaseInfo("2", diaSubject, LegendId.DIB_002, ViewType.IDB_DrawingBoard), comp_dia);
                        }
                    }
                }
            }

            return new IssueModel(dic);
        }

        private bool IsPipeInsideRoom(WaterPipe pipe, Space room)
        {
            // Only the first two points of the parsed location, taken as the pipe ends, are tested
            // against the room boundary.
            var location = JsonConverter.ToPoint2ds(pipe.StrLocation);
            var boundary = room.GetSpaceBoundary();
            return location[0].IsPointInsideSurface(boundary) || location[1].IsPointInsideSurface(boundary);
        }

        /// <summary>
        /// 根据管道连接信息获取以start为起点的支路,前提该管道图元上未连接水表
        /// </summary>
        /// <param name="map">管道连接信息对象</param>
        /// <param name="start">对应起点的管段</param>
        /// <param name="meters">水表集合</param>
        /// <returns></returns>
        private List<WaterPipe> GetBranch(WaterPipeMap map, WaterPipe start, List<WaterFlowMeter> meters)
        {
            // A start pipe missing from the map yields an empty branch, so no diameter issue is
            // raised for that room.
            if (!map.PipeDic.ContainsKey(start.Id))
                return new List<WaterPipe>();
            var branch = new List<long>() { start.Id };
            var isEnd = false;
            var currentid = start.Id;
            var cntInfo = map.CntInfo;
            // The walk is bounded to as many passes as there are pipes. One pass may advance
            // several steps, because the connector scan continues with the updated current id.
            for (int i = 0; !isEnd && i < map.PipeDic.Count; i++)
            {
                var keys = cntInfo.Keys;
                foreach (var key in keys)
                {
                    var ids = cntInfo[key];
                    if (ids.Contains(currentid))
                    {
                        // A connector that does not join exactly two ids, such as a tee or a dead
                        // end, or a connector that is a water meter, ends the branch.
                        if (ids.Count != 2 || meters.Any(x => x.Id == key))//连接对象不是两端各连一根管段，或连接对象是水表，则停止循环
                        {
                            isEnd = true;
                            break;
                        }
                        currentid = ids[0] == currentid ? ids[1] : ids[0];
                        // Ids already on the branch are not added again when a connector leads
                        // back to a visited pipe.
                        if (!branch.Contains(currentid))
                        {
                            branch.Add(currentid);
                            // Reaching another end pipe ends the walk, and that pipe is included
                            // in the branch.
                            if (map.PipeDic.ContainsKey(currentid) && map.PipeDic[currentid].IsEndWaterPipe())
                            {
                                isEnd = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Ids with no PipeDic entry are dropped, so the result holds known pipes in walk
            // order.
            return branch.Where(x => map.PipeDic.ContainsKey(x)).Select(x => map.PipeDic[x]).ToList();
        }
    }
}
