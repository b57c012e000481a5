/*
 * Checks that each firefighting emergency light is mounted where the clause allows, and returns
 * null when there are no such lights. A light passes when any one of three tests holds. It may be
 * hosted by a slab, ceiling or roof. It may be hosted by a wall at least 2200 above its storey's
 * elevation. Or a safety door may have it as an upper element. Each light is recorded as passing
 * or failing under case "2" with one shared heading.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
  namespace GB_50016_2014
  {
    /// <summary>
    /// 10.3.4 消防应急照明灯应设置在出口的顶部、墙面的上部或顶棚上。
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-10.3.4")]
    #region Check10_3_4
    public class Check10_3_4 : ClauseInspector
    {
      /// <summary>
      /// 检查是否满足规范条款。
      /// </summary>
      /// <param name="_data">包含建筑模型数据的数据过滤器。</param>
      /// <param name="_rule">当前检查条目对应的校审条文规则。</param>
      /// <returns>返回校审结果。</returns>
      public override object Inspect(IDataFilter _data, InspectRule _rule)
      {
        var eLights = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.Firefighting);
        if (!eLights.Any())
          return null;

        var emergelightHosts = new List<GraphicElement>();
        emergelightHosts.AddRange(_data.Get<Slab>());
        emergelightHosts.AddRange(_data.Get<Ceiling>());
        emergelightHosts.AddRange(_data.Get<Roof>());

        var eWalls = _data.Get<Wall>();
        var eAllDoors = _data.Get<Door>();

        var eRooms = _data.GetRooms();
        // Only doors that CheckUtils selects as safety doors from all doors and rooms are used for
        // the above-exit test.
        List<Door> eDoors = CheckUtils.GetSafetyDoors(eAllDoors, eRooms);

        //创建issue字典对象
        var issueDic = new IssueDic();

        //创建issue
        var issue = new Description("消防应急照明灯应设置在出口的顶部、墙面的上部或顶棚上", false);
        foreach (var emergeLight in eLights)
        {
          var issueDes = new Description("消防应急照明灯", false);

          Point3d emergeLightLocation = emergeLight.StrLocation.ToPoint3d().Value;
          double emergeLightLevel = StoreyUtils.GetStorey(emergeLight.StoreyId).Elevation;
          // The height is measured from the storey elevation in the same units as the location;
          // for example, elevation 3000 and Z 5400 give 2400, which passes, while Z 5000 gives
          // 2000, which fails.
          var isNearWall = eWalls.Any(w => w.Id == emergeLight.HostId && (emergeLightLocation.Z - emergeLightLevel) >= 2200.0);
          var isNexttoHost = emergelightHosts.Any(o => o.Id == emergeLight.HostId);
          // The door test does not look at the host, so a light hosted elsewhere can still pass
          // through a door.
          var isNextToDoor = eDoors.Any(o => DoorUtils.IsDoorHasUpperGraphicElement(o, emergeLight));
          var result = isNearWall || isNexttoHost || isNextToDoor;

          issueDes.Append(result ? "" : "未", "");
          issueDes.Append("设置在出口的顶部、墙面的上部或顶棚上", "");
          var component = IssueModelUtils.GetComponent(result ? ComponentResult.True : ComponentResult.False, emergeLight, issueDes, null);
          issueDic.AddComponent(new IssueCaseInfo("2", issue, LegendId.False, ViewType.Plan), component);
        }

        //issue模型
        return new IssueModel(issueDic);
      }
    }
    #endregion
  }
}
