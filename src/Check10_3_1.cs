/*
 * Checks that evacuation-indicator lights exist inside the spaces that need them, and returns null
 * without checking when the building is a residence lower than 27 m. Three groups of target
 * objects are collected. The first holds enclosed and smoke-proof staircases with their front
 * rooms, fire-elevator front rooms, refuge spaces and emergency platforms, and refuge storeys. The
 * second holds underground rooms over 100 m². The third holds corridors, and only in public
 * buildings. Each group goes with its own description to CheckEmergeLightsInSpace, which adds one
 * pass or fail component per object to the shared issue dictionary.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
  namespace GB_50016_2014
  {
    /// <summary>
    /// 10.3.1 除建筑高度小于27m的住宅建筑外，民用建筑、厂房和丙类仓库的封闭楼梯间、防烟楼梯间及其前室、消防电梯间的前室或合用前室、避难走道、避难层(间)应设置灯光疏散指示标志。
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-10.3.1")]
    #region Check10_3_1
    public class Check10_3_1 : ClauseInspector
    {
      /// <summary>
      /// 检查是否满足规范条款。
      /// </summary>
      /// <param name="_data">包含建筑模型数据的数据过滤器。</param>
      /// <param name="_rule">当前检查条目对应的校审条文规则。</param>
      /// <returns>返回校审结果。</returns>
      public override object Inspect(IDataFilter _data, InspectRule _rule)
      {
        var issueDic = new IssueDic();

        var buildInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
        var heigth = buildInfo.BuildingHeight;
        // Only heights below 27 m by more than the tolerance are skipped, so a residence of
        // exactly 27.0 m is still checked.
        if (BuildingInfoUtils.IsResidence(buildInfo) && DoubleExtend.IsLess(heigth, 27.0, 1e-6))
        {
          return null;
        }
        //查找灯光疏散指示标志
        var eLights = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.Evacuation).ConvertAll<GraphicElement>(o => o);
        var huecheckRooms = new List<IDBObject>();

        #region 筛选需要检查的房间(封闭楼梯间,防烟楼梯间及其前室,消防电梯前室房间,比他们建筑高度超27m的住宅的这几类分别都大,直接用这个房间筛选)

        var staircases = StaircaseUtils.GetStaircase();
        foreach (var staircase in staircases)
        {
          // Front rooms are gathered only for staircases of these two kinds; other staircases and
          // their front rooms are ignored.
          if (StaircaseUtils.IsEnclosedStaircase(staircase) || StaircaseUtils.IsSmokeProofStairCase(staircase))
          {
            huecheckRooms.Add(staircase);
            var staircaseFrontRooms = FrontRoomUtils.GetFrontRooms(staircase);
            if (staircaseFrontRooms.Any())
              huecheckRooms.AddRange(staircaseFrontRooms);
          }
        }

        var fireElevatorFrontRooms = FrontRoomUtils.GetFireElevatorFrontRoom();
        foreach (var frontRoom in fireElevatorFrontRooms)
        {
          // A fire-elevator front room already collected, for example one shared with a staircase,
          // is matched by Id and not added twice, so it yields a single component.
          if (!huecheckRooms.Any(x => x.Id == frontRoom.Id))
            huecheckRooms.Add(frontRoom);
        }

        // Refuge spaces, emergency platforms and refuge storeys are appended without the Id check.
        huecheckRooms.AddRange(_data.GetSpaces(SpaceCategory.SC_Refuge, SpaceCategory.SC_EmergencyPlatform));
        huecheckRooms.AddRange(StoreyUtils.GetRefugeStoreys());

        //添加描述
        var issue_part1 = "除建筑高度小于27m的住宅建筑外，民用建筑、厂房和丙类仓库的";
        var issueDes = new Description(issue_part1 + "封闭楼梯间、防烟楼梯间及其前室、消防电梯间的前室或合用前室、避难走道、避难层(间)应设置疏散照明", false);
        //判断封闭楼梯间、防烟楼梯间及其前室、消防电梯间的前室或合用前室、避难走道、避难层(间)是否设有疏散照明指示标志。
        CheckEmergeLightsInSpace(huecheckRooms, eLights, issueDes, ref issueDic);
        #endregion
        #region 筛选需要检查的地下或半地下公共活动场所

        //查找地下或半地下层
        var underGroundStoreys = StoreyUtils.GetUndergroundStoreys();
        //查找面积大于100m2的地下或半地下空间
        var undergroundRooms = _data.GetRooms().FindAll(o =>
        {
          // A room qualifies only if it lies on some underground storey and its area exceeds 100
          // by more than the tolerance, so a room of exactly 100 m² is excluded.
          bool result = underGroundStoreys.Any(p => StoreyUtils.IsOnStorey(o, p));
          return result && DoubleExtend.IsGreater(o.Area, 100.0, 1e-6);
        }).ConvertAll<IDBObject>(o => o);
        //添加描述
        var issue_part2 = "除建筑高度小于27m的住宅建筑外，民用建筑、厂房和丙类仓库的";
        var issueDes2 = new Description(issue_part2 + "建筑面积大于100m2的地下或半地下公共活动场所应设置疏散照明", false);
        CheckEmergeLightsInSpace(undergroundRooms, eLights, issueDes2, ref issueDic);
        #endregion
        #region collect 疏散走道
        // Corridors are checked only when the building is public.
        if (BuildingInfoUtils.IsPublic(buildInfo))
        {
          var spaces = _data.GetSpaces(SpaceCategory.SC_Corridor).ConvertAll<IDBObject>(o => o);
          //添加描述
          var issue_part3 = "除建筑高度小于27m的住宅建筑外，民用建筑、厂房和丙类仓库的";
          var issueDes3 = new Description(issue_part3 + "公共建筑内的疏散走道应设置疏散照明", false);
          CheckEmergeLightsInSpace(spaces, eLights, issueDes3, ref issueDic);
        }

        #endregion
        //issue模型
        return new IssueModel(issueDic);
      }
      //检查目标空间内是否设置疏散照明。
      private void CheckEmergeLightsInSpace(List<IDBObject> targetRooms, List<GraphicElement> emergeLights, Description issueDes, ref IssueDic issueDic)
      {
        // Each object gets a name from Space.Name or Storey.StoreyName; any other type is reported
        // with an empty name.
        foreach (var targetRoom in targetRooms)
        {
          string roomName = string.Empty;
          if (targetRoom is Space room)
          {
            roomName = room.Name;
          }
          else if (targetRoom is Storey storey)
          {
            roomName = storey.StoreyName;
          }
          // The object passes when at least one evacuation light lies within its space, and fails
          // otherwise.
          var hasFire = SpaceUtils.IsObjsInBuildSpace(targetRoom, emergeLights);
          var isWell = hasFire ? ComponentResult.True : ComponentResult.False;
          var richTextDecorator = hasFire ? "有" : "没有";
          
          var headInfoDes = new Description(roomName + richTextDecorator + "设置疏散照明", false);
          var component = IssueModelUtils.GetComponent(isWell, targetRoom, headInfoDes);
          // Every object is added under case "0" with the description of the group it came from.
          issueDic.AddComponent(new IssueCaseInfo("0", issueDes, LegendId.False, ViewType.Plan), component);
        }
      }
    }
    #endregion
  }
}
