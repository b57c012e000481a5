/*
 * Checks clause 3.6.1 by comparing each fire water pool's storage with the water demand computed
 * from its extended properties. Storage is effective water depth times room area. Indoor and
 * outdoor pools read different property types, and only pools whose stored volume falls short
 * produce an issue.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    /// <summary>
    /// GB50974-2014-3.6.1	消防水池的有效容积应满足在火灾延续
    /// 时间内消防用水总和的要求。消防用水总和应按本规范第3.5.2~
    /// 3.5.6条的规定经计算确定。
    /// </summary>
    [ClauseIndex(Number = "GB 50974-2014-3.6.1")]
    public class Check3_6_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issues = new IssueDic();
            //消防水池
            List<Space> fireWaterPools = new List<Space>();
            fireWaterPools.AddRange(_data.GetSpaces(SpaceCategory.室内消防水池));
            fireWaterPools.AddRange(_data.GetSpaces(SpaceCategory.室外消防水池));
            // No pools at all returns null, whereas pools that all pass return an empty
            // IssueModel.
            if (!fireWaterPools.Any()) return null;


            foreach (Space room in fireWaterPools)
            {
 
                Description des = new Description(room.Name + "有效容积偏小");
                double waterNeedVolume;
                double realVolume;
                // A space in both categories takes this indoor branch.
                if (room.Is(SpaceCategory.室内消防水池))
                {
                    IndoorFirePoolInfo indoorFirePoolInfo = room.GetExtendProperty<IndoorFirePoolInfo>();
                    // Example: hydrant 40 × 2 plus sprinkler 30 × 1 gives 110, and times 3.6 gives
                    // 396 m³; a pool of depth 3 over 120 m² holds 360 m³ and is reported.
                    waterNeedVolume = (indoorFirePoolInfo.HydrantDesignFlow * indoorFirePoolInfo.HydrantFireDuration
                        + indoorFirePoolInfo.SprinklerDesignFlow * indoorFirePoolInfo.SprinklerFireDuration) * 3.6;
                    realVolume = indoorFirePoolInfo.EffectiveWaterDepth * room.Area;
                }
                else
                {
                    FirePoolInfo outdoorFirePoolInfo = room.GetExtendProperty<FirePoolInfo>();
                    // Outdoor pools count the hydrant term only, with no sprinkler demand.
                    waterNeedVolume = outdoorFirePoolInfo.HydrantDesignFlow * outdoorFirePoolInfo.HydrantFireDuration * 3.6;
                    realVolume = outdoorFirePoolInfo.EffectiveWaterDepth * room.Area;
                }
                
                // Both sides are rounded to two decimals before comparing, so a shortfall under
                // 0.005 m³ can vanish, and the message shows the rounded values.
                double result = UnitUtils.RoundAwayFromZero(waterNeedVolume, 2);
                double actual = UnitUtils.RoundAwayFromZero(realVolume, 2);
                if (actual < result)
                {

                    Description detail = new Description($"位于{room.GetStorey().StoreyName}层的{room.Name}的有效容积实际值为{actual}m³，理论值为{result}m³，不满足消防用水要求");
                    Component component = IssueModelUtils.GetComponent(room, detail);

                    issues.AddComponent(new IssueCaseInfo("2", des), component);
                }
            }

            return new IssueModel(issues); ;
        }
    }
}
