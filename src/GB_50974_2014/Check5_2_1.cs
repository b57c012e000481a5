/*
 * Checks the effective volume of high-level fire water tanks against a minimum that depends on the
 * building category and height. IsRequiredBuilding picks the category label, an optional height
 * prefix and the limit in m3. If no category applies, Inspect stops and returns false instead of
 * an IssueModel. Otherwise, every tank connected to a pipe of a temporary high-pressure fire water
 * system gets a pass or not-pass component whose text states the measured and required volumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.2.1")]
    public class Check5_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            // Returns false, not an IssueModel, when the building falls in none of the categories
            // below.
            if (!IsRequiredBuilding(_data, out var buildingCategory, out var prefixBuildStr, out var effectiveVolumeLimit)) { return false; }
            List<MepSystem> checkMepSystems = _data.Get<MepSystem>()
                .FindAll(s => s.Name.Contains("临时高压消防给水系统"));
            var pipes = _data.Get<WaterPipe>()
                .FindAll(w => checkMepSystems.Any(m => w.MepSystemId == m.Id));
            string description0 = $"{prefixBuildStr}位于{buildingCategory}内的临时高压消防给水系统的高位消防水箱的有效容积";
            var rule = new Description($"{description0}应满足初期火灾消防用水量的要求，不应小于{effectiveVolumeLimit}m3");
            foreach (var hfwTank in _data.Get<HighFireWaterTank>())
            {
                // Tanks connected to none of those pipes produce no component at all, neither pass
                // nor fail.
                if (pipes.Any(w => w.ConnectTo(hfwTank)))
                {
                    double effectiveVolume = UnitUtils.L2CM(hfwTank.EffectiveVolume);
                    // With a limit of 36 m3, a converted volume of 40 gives pass and 30 gives
                    // notpass. The comparison uses IsNotLess, so a volume exactly at the limit
                    // passes.
                    var result = effectiveVolume.IsNotLess(effectiveVolumeLimit.Value) ? ComponentResult.pass : ComponentResult.notpass;
                    string hint0 = result == ComponentResult.pass ? "满足" : "不满足";
                    var description = new Description($"{description0}为{effectiveVolume}m3，应满足初期火灾消防用水量的要求，不应小于{effectiveVolumeLimit}m3，{hint0}要求");
                    var component = IssueModelUtils.GetComponent(result, hfwTank, description);
                    issueDic.AddComponent(new IssueCaseInfo("0", rule), component);
                }
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Tests the categories in order, and the first match sets the outputs and returns true.
        /// Example: a first-class high-rise public building 120 m tall does not pass the 150 test
        /// but passes the 100 test, giving a limit of 50 and the 100 m prefix.
        /// </summary>
        private bool IsRequiredBuilding(IDataFilter data, out string buildingCategory, out string prefixBuildStr, out double? effectiveVolumeLimit)
        {
            buildingCategory = string.Empty;
            prefixBuildStr = string.Empty;
            effectiveVolumeLimit = null;
            var buildInfo = data.GetDefaultBuildingInfo();
            var height = BuildingInfoUtils.GetBuildingHeight(buildInfo);
            if (BuildingInfoUtils.CheckOneHighCivilPublic(buildInfo))
            {
                buildingCategory = "一类高层公共建筑";
                effectiveVolumeLimit = 36;
                if (height.IsGreater(150))
                {
                    prefixBuildStr = "当建筑高度大于150m时，";
                    effectiveVolumeLimit = 100;
                }
                else if (height.IsGreater(100))
                {
                    prefixBuildStr = "当建筑高度大于100m时，";
                    effectiveVolumeLimit = 50;
                }
                return true;
            }
            else if (BuildingInfoUtils.CheckTwoHighCivilPublic(buildInfo) || (BuildingInfoUtils.CheckLowRiseCivilPublic(buildInfo) && !BuildingInfoUtils.CheckSingleStorey(buildInfo)))
            {
                if (BuildingInfoUtils.CheckTwoHighCivilPublic(buildInfo))
                {
                    buildingCategory = "二类高层公共建筑";
                }
                else
                {
                    buildingCategory = "多层公共建筑";
                }
                effectiveVolumeLimit = 18;
                return true;
            }
            else if (BuildingInfoUtils.CheckOneHighCivilResidence(buildInfo))
            {
                buildingCategory = "一类高层住宅";
                effectiveVolumeLimit = 18;
                if (height.IsGreater(100))
                {
                    prefixBuildStr = "当建筑高度大于100m时，";
                    effectiveVolumeLimit = 36;
                }
                return true;
            }
            else if (BuildingInfoUtils.CheckTwoHighCivilResidence(buildInfo))
            {
                buildingCategory = "二类高层住宅";
                effectiveVolumeLimit = 12;
                return true;
            }
            else if (BuildingInfoUtils.CheckLowRiseCivilResidence(buildInfo) && !BuildingInfoUtils.CheckSingleStorey(buildInfo) && height.IsGreater(21))
            {
                buildingCategory = "建筑高度大于21m的多层住宅";
                effectiveVolumeLimit = 6;
                return true;
            }
            return false;
        }
    }
}
