/*
 * First decides whether the building falls under a category that needs fire pump adapters. If it
 * does, every MEP system whose name contains the indoor hydrant system text gets a Yes or No
 * component. The result depends only on whether any FirePumpAdapter carries that system's Id as
 * its MepSystemId, and all components share one issue case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using LegendId = FENBEVO.IDBCommon.LegendId;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.4.1")]
    public class Check5_4_1 : ClauseInspector
    {

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var dic = new IssueDic();
            var mepSystems = _data.Get<MepSystem>();

            if (!IsRequiredBuilding(_data, mepSystems, out string buildingStr)) {
                // Returns boolean false, not null or an IssueModel, when no category applies.
                return false;
            }

            var FireQraterSys = mepSystems.FindAll(s => s.Name.Contains("室内消火栓给水系统"));
            var FirePumpAdapters = _data.Get<FirePumpAdapter>();
            var description = new Description(buildingStr + "的室内消火栓给水系统应设置消防水泵接合器", false);
            foreach (var mepSys in FireQraterSys)
            {
                var MyFirePumpAdapters = FirePumpAdapters.FindAll(f => mepSys.Id == f.MepSystemId);
                // A single matching adapter is enough for Yes.
                var flag = MyFirePumpAdapters.Any();
                var cpResult = flag ? ComponentResult.Yes : ComponentResult.No;
                var status = flag ? "满足" : "不满足";
                var description1 = new Description(mepSys.Name + "应设置消防水泵接合器，" + status + "要求", false);
                var component = IssueModelUtils.GetComponent(cpResult, mepSys, description1, MyFirePumpAdapters);
                dic.AddComponent(new IssueCaseInfo("0", description), component);


            }
            return new IssueModel(dic);

        }

        /// <summary>
        /// Categories are tried in order and the first match fixes buildingStr, so a high-rise
        /// residence is reported as a high-rise civil building.
        /// </summary>
        private bool IsRequiredBuilding(IDataFilter data, List<MepSystem> mepSystems, out string buildingStr) {
            buildingStr = string.Empty;

            var checkMepSystemName = new List<String> { "室内消火栓给水系统", "喷淋给水系统" };
            // Keeps systems whose name contains either the hydrant or the sprinkler text; these
            // matter only for the residence case.
            var FireHvrSrcSys = mepSystems.FindAll(s => checkMepSystemName.Any(f => s.Name.Contains(f)));



            var nUgFloort = StoreyUtils.GetOvergroundStoreyCount();
            var nUnFloor =StoreyUtils.GetUndergroundStoreys().Count;
            var bInfo = BuildingInfoUtils.GetDefaultBuildingInfo(data);


            BuildingInfoUtils.GetArchitectureArea(bInfo);

            if (BuildingInfoUtils.IsHighCivil(bInfo))
            {
                buildingStr = "高层民用建筑";
                return true;
            }

            if(BuildingInfoUtils.IsResidence(bInfo) && FireHvrSrcSys.Any()) {
                buildingStr = "设有消防给水的住宅";
                return true;
            }

            // Needs strictly more than five overground storeys: six qualifies, five does not; the
            // underground case likewise needs three or more.
            if (BuildingInfoUtils.IsCivil(bInfo) && nUgFloort > 5)
            {
                buildingStr = "超过五层的其他多层民用建筑";
                return true;
            }

            if (nUnFloor > 2)
            {
                buildingStr = "超过2层的地下或半地下建筑(室)";
                return true;
            }
            return false;

        }
    }
}
