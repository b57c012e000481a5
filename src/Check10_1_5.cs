/*
 * Checks the backup-power duration of every emergency, firefighting and evacuation light against
 * one minimum required time derived from the building's data. The minimum starts at 0.5 h. It
 * becomes 1.5 h for civil buildings taller than 100 m, or 1.0 h for large public buildings, large
 * underground buildings, and medical or elder buildings. A second, separate chain picks the reason
 * text that prefixes the shared issue heading. Each light's converted time is compared with the
 * minimum, and the light is recorded as passing or failing under that one heading.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
  namespace GB_50016_2014
  {
    [ClauseIndex(Number = "GB 50016-2014-10.1.5")]
    public class Check10_1_5 : ClauseInspector
    {
      /// <summary>
      /// 检查是否满足规范条款
      /// </summary>
      /// <param name="_data">包含建筑模型数据的数据过滤器</param>
      /// <param name="_rule">当前检查条目对应的校审条文规则</param>
      /// <returns>返回校审结果</returns>
      public override object Inspect(IDataFilter _data, InspectRule _rule)
      {
        //获取规范中需要的数据   
        //默认要求的照明时间为 0.5 小时
        double customTime = 0.5;
        var buildInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
        double buildHeight = BuildingInfoUtils.GetBuildingHeight(buildInfo);
        string customTimeReason = string.Empty;
        // The first matching branch wins, so a 120 m civil building gets 1.5 h even if it is also
        // medical, because the else-if branch is never reached.
        if (BuildingInfoUtils.IsCivil(buildInfo) && buildHeight > 100.0)
        {
          customTime = 1.5;
          customTimeReason = "建筑高度大于100m的民用";
        }
        else if (BuildingInfoUtils.IsPublic(buildInfo) && buildInfo.TotalArea > 100000 ||
          BuildingInfoUtils.IsUndergroundBuilding(buildInfo) && buildInfo.TotalArea > 20000 ||
          BuildingInfoUtils.IsMedical(buildInfo) ||
          BuildingInfoUtils.IsElder(buildInfo))
          customTime = 1.0;
        // This chain runs independently of the time chain above, so it can replace the reason
        // already set for a tall civil building; when nothing matches, the reason set above is
        // kept, which is empty unless the civil branch ran.
        if (BuildingInfoUtils.IsPublic(buildInfo) && buildInfo.TotalArea > 100000)
          customTimeReason = "总建筑面积大于100000m2的公共";
        else if (BuildingInfoUtils.IsUndergroundBuilding(buildInfo) && buildInfo.TotalArea > 20000)
          customTimeReason = "总建筑面积大于20000m2的地下、半地下建筑";
        else if (BuildingInfoUtils.IsMedical(buildInfo))
          customTimeReason = "医疗";
        else if (BuildingInfoUtils.IsElder(buildInfo))
          customTimeReason = "老年人";

        // Only these three lighting types are checked, so other lights never produce a component.
        var eLights = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.Emergency
            || o.LightingType == LightingType.Firefighting
            || o.LightingType == LightingType.Evacuation);

        //创建issue字典对象
        var issueDic = new IssueDic();

        //创建issue
        var issue = new Description(customTimeReason + "建筑内消防应急照明和灯光疏散指示标志的备用电源的连续供电时间应符合规范规定", false);
        foreach (var light in eLights)
        {
          // The converted value is reported in hours in the message below, so it is compared
          // directly with the hour-based minimum.
          MeasureUnitUtils.Convert(light.EmergencyPowerSupplyTime, MeasureType.Time, 3, out double currentTime);
          // The tolerance lets a light with exactly the required time pass, for example 0.5
          // against 0.5 is not less.
          bool isLess = DoubleExtend.IsLess(currentTime, customTime, 1e-6);
          var issueDes = new Description($"{light.LightingType.ToDescription()}的备用电源的连续供电时间为{currentTime}h，", false);
          issueDes.Append(isLess ? "小于" : "不小于", "");
          issueDes.Append("规范规定的" + customTime.ToString("#0.0") + "h", "");
          var component = IssueModelUtils.GetComponent(isLess ? ComponentResult.False : ComponentResult.True, light, issueDes, null);
          // Every light, passing or failing, is added under case "0" with the same heading
          // description.
          issueDic.AddComponent(new IssueCaseInfo("0", issue, LegendId.False, ViewType.Plan), component);
        }

        //issue模型
        return new IssueModel(issueDic);
      }
    }
  }
}
