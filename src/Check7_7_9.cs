/*
 * For every wireway-shaft space, hands all water pipes, pipe fittings, air ducts and duct fittings
 * to a shared CheckUtils routine. That routine records whether pipes unrelated to the shaft pass
 * through the room and adds the result to one issue dictionary under case "2". Returns null when
 * the model has no such shafts.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
  namespace GB_50054_2011
  {
    /// <summary>
    /// 7.7.9 电气竖井内不应敷设与其无关的管道。
    /// </summary>
    [ClauseIndex(Number = "GB 50054-2011-7.7.9")]
    public class Check7_7_9 : ClauseInspector
    {
      /// <summary>
      /// 检查是否满足规范条款。
      /// </summary>
      /// <param name="_data">包含建筑模型数据的数据过滤器。</param>
      /// <param name="_rule">当前检查条目对应的校审条文规则。</param>
      /// <returns>返回校审结果。</returns>
      public override object Inspect(IDataFilter _data, InspectRule _rule)
      {
        //获取房间对象
        var eSpaces = _data.GetSpaces(SpaceCategory.SC_WirewayShaft);
        if (!eSpaces.Any())
          return null;
        // The element lists are widened to their common base types so the shared routine can take
        // pipes and ducts, and their fittings, together.
        var eWaterPipes = _data.Get<WaterPipe>().ToList<DistributionFlowElement>();//获取水管
        var eWaterFittings=_data.Get<PipeFitting>().ToList<FlowFittingElement>();//获取水管管件
        var eAirDucts = _data.Get<AirDuct>().ToList<DistributionFlowElement>();//获取风管
        var eAirFitting = _data.Get<DuctFitting>().ToList<FlowFittingElement>();//获取风管管件

          //创建issue字典对象
        var issueDic = new IssueDic();

        //创建issue
        var issue = new Description("电气竖井内不应设有与其无关的管道", false);
        foreach (var room in eSpaces)
        {
          var roomDes = new Description(room.Name + "内", false);
          // These texts fill the message for the found case, the not-found case and the object
          // phrase, and the routine joins them with the room description.
          var tagText = "设有了";
          var tagText1 = "没有设有";
          var tagText2 = "与其无关的管道";
          CheckUtils.CheckAllRoomsForbiddenCrossingPipes(room, eWaterPipes,eWaterFittings, eAirDucts,eAirFitting, "2", tagText, tagText1,tagText2, issue, roomDes, ref issueDic);
        }

        //issue模型。
        return new IssueModel(issueDic);
      }
    }
  }
}
