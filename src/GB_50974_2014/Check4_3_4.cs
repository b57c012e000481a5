/*
 * Compares each room's and atrium's effective fire pool volume, area times effective water depth
 * rounded to two decimals, with a minimum. The minimum is 50 when every water pipe in the data
 * belongs to the fire hydrant system and 100 otherwise, and each room below it is reported.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    /// <summary>
    /// 4.3.4 消防水池有效容积：仅用于消火栓系统时不应小于50m³，其他情况不应小于100m³
    /// </summary>
    [ClauseIndex(Number = "GB 50974-2014-4.3.4")]
    public class Check4_3_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var dic = new IssueDic();

            var rooms = new List<Space>();
            rooms.AddRange(_data.GetSpaces(SpaceCategory.Room, SpaceCategory.Atrium));//获取所有房间和中庭
            // With no rooms or atria the result is null, not an empty IssueModel.
            if (!rooms.Any()) return null;

            var systemTypes = _data.Get<WaterPipe>().Select(x => x.MepSystemType).Distinct();
            // The limit is chosen once for the whole data set, not per room. With no pipes the
            // count is 0, so the 100 limit applies.
            var onlyFireHydrant = systemTypes.Count() == 1 && systemTypes.First() == MEPSystemType.FireHydrantSystem;
            //消火栓系统就大于50，否则给消火栓和自动喷水灭火系统就大于100
            var max = onlyFireHydrant ? 50 : 100;
            var subject = onlyFireHydrant ? new Description("室内/室外消防水池仅用于消火栓系统，有效容积小于50m³",false) : new Description("室内/室外消防水池有效容积小于100m³", false);
            foreach (var room in rooms)
            {
                var pool = room.GetExtendProperty<FirePoolInfo>();
                var volume = room.Area * pool.EffectiveWaterDepth;
                var result = UnitUtils.RoundAwayFromZero(volume, 2);
                // For example, 20 m² × 2.2 m = 44 is below 50 even in the hydrant-only case, while
                // 30 m² × 3 m = 90 is flagged only when other systems are present.
                if (result < max)
                {
                    var description = onlyFireHydrant ? new Description($"位于{room.GetStorey().StoreyName}层的{room.Name}仅用于消火栓系统，有效容积实际值为{result}m³，小于50m³", false) :
                        new Description($"位于{room.GetStorey().StoreyName}层的{room.Name}的有效容积实际值为{result}m³，小于100m³",false);
                    var comp = room.GetComponent(description, null, null);
                    dic.AddComponent(new IssueCaseInfo("2", subject, LegendId.DIB_002, ViewType.IDB_DrawingBoard), comp);
                }
            }
            return new IssueModel(dic);
        }
    }
}
