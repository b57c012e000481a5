/*
 * Checks clause 3.4.6 by passing each fire control room, one at a time, to
 * CheckUtils.CheckAllRoomsForbiddenCrossingPipes together with the model's pipe and electrical
 * routing elements. Air ducts and water pipes with their fittings form one parent/child pair of
 * lists. Cable trays and conduits with their fittings form the other. All four lists are built
 * once and shared by every room. The helper adds its findings to the shared IssueDic by reference,
 * and null is returned when there is no fire control room.
 */
using System.Collections.Generic;
using System.Linq;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 3.4.6	消防控制室内严禁穿过与消防设施无关的电气线路及管路
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-3.4.6")]
    public class Check3_4_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            /* 准备数据 */
            List<Space> allFireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);
            if (!allFireControlRooms.Any())
                return null;

            List<DistributionFlowElement> allParentPipesInside = new List<DistributionFlowElement>();
            allParentPipesInside.AddRange(_data.Get<AirDuct>());
            allParentPipesInside.AddRange(_data.Get<WaterPipe>());
            List<FlowFittingElement> allChildPipesInside = new List<FlowFittingElement>();
            allChildPipesInside.AddRange(_data.Get<DuctFitting>());
            allChildPipesInside.AddRange(_data.Get<PipeFitting>());

            List<DistributionFlowElement> allParentPipesEletric = new List<DistributionFlowElement>();
            allParentPipesEletric.AddRange(_data.Get<CableTray>());
            allParentPipesEletric.AddRange(_data.Get<Conduit>());

            List<FlowFittingElement> allChildPipesElectric = new List<FlowFittingElement>();
            allChildPipesElectric.AddRange(_data.Get<CableTrayFitting>());
            allChildPipesElectric.AddRange(_data.Get<ConduitFitting>());

            IssueDic dic = new IssueDic();

            Description desP = new Description("消防控制室内严禁穿过与消防设施无关的电气线路及管路", false);

            foreach (var fireControlRoom in allFireControlRooms)
            {
                // The per-room point description starts with the room name followed by "内" ("in").
                // The two case phrases mean "crossed" and "did not cross" and are handed to the
                // helper with case "0".
                Description desPoint = new Description(fireControlRoom.Name + "内", false);

                string strCase1 = "穿过了";
                string strCase2 = "没有穿过";
                string containElementNameStr = "与消防设施无关的电气线路及管路";
                CheckUtils.CheckAllRoomsForbiddenCrossingPipes(fireControlRoom, allParentPipesInside, allChildPipesInside, allParentPipesEletric, allChildPipesElectric, "0", strCase1, strCase2, containElementNameStr, desP, desPoint, ref dic);
            }

            /* 返回问题 */
            return new IssueModel(dic);
        }
    }
}
