/*
 * Flags drainage pipes that run through spaces or elements they must not cross. Inspect returns
 * null when the model has no water pipes. Otherwise it narrows them to drain pipes and runs four
 * crossing checks through CrossCheckUtils.CheckPipeCrossGraphicElement: elevator machine and
 * electrical rooms; flue and air shafts together with deformation joints; living and dining rooms;
 * and storage rooms. Each hit becomes a component under case "2" with a per-storey message and the
 * crossed element highlighted. All components are gathered in one IssueDic and returned as an
 * IssueModel.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    /// GB 50015-2019-4.4.1 生活排水管道不得敷设在对卫生、安全或生产工艺等有妨碍和较高卫生要求的厂房内或车间内。
    /// </summary>
    [ClauseIndex(Number = "GB 50015-2019-4.4.1")]
    public class Check4_4_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            List<WaterPipe> waterPipeList = _data.Get<WaterPipe>();
            // Only a model with no water pipes returns null here. If pipes exist but none is a
            // drain pipe, the four checks find nothing and an IssueModel with no issues is
            // returned instead.
            if(!waterPipeList.Any())
            {
                return null;
            }
            // The cast to DistributionFlowElement lets the same list be passed to every crossing
            // check below.
            List<DistributionFlowElement> waterPipeDrainList = waterPipeList.FindAll(t => WaterPipeUtils.IsDrainPipe(t)).ConvertAll(p => (DistributionFlowElement)p);
            //电梯机房和电气机房空间
            List<Space> spaceList = new List<Space>();
            spaceList.AddRange(_data.GetSpaces(SpaceCategory.ElevatorMachineRoom));
            // Electrical rooms come from RoomUtils without going through _data, while every other
            // space set is read through the data filter.
            spaceList.AddRange(RoomUtils.GetAllElectricRooms());
            List<Space> forbiddenRooms1 = _data.GetSpaces(SpaceCategory.FlueShaft, SpaceCategory.AirShaft);
            List<Space> forbiddenRooms2 = _data.GetSpaces(SpaceCategory.LivingRoom, SpaceCategory.Dining);
            List<Space> forbiddenSpaces3 = _data.GetSpaces(SpaceCategory.StorageRoom);
            List<DeformationJoint> deformationJointList = _data.Get<DeformationJoint>();
            //检查 排水管穿过空间
            Description desc = new Description("排水管道敷设在食品和贵重商品仓库、通风小室、电气机房和电梯机房内", false);
            // Each result pairs the offending pipe with the bounding-box item of the element it
            // crosses, so a pipe crossing two rooms yields two results and two components.
            foreach (Tuple<DistributionFlowElement, MinBoundaryBoxItem> result in CrossCheckUtils.CheckPipeCrossGraphicElement(waterPipeDrainList, spaceList, (t => t.Name)))
            {
                DistributionFlowElement pipe = result.Item1;
                Storey storey = pipe.GetStorey();
                List<GraphicElement> highlightItems = new List<GraphicElement> { result.Item2.Entity };
                // The storey name prefixes the message; a pipe on storey "3F" crossing an element
                // displayed as "X" reads "3F层排水管道敷设在X内".
                Description d1 = new Description(storey.StoreyName + "层排水管道敷设在" + result.Item2.Display + "内", false);
                Component comp = IssueModelUtils.GetComponent(pipe, d1, highlightItems);
                // All four checks register under case id "2" and differ only in the Description
                // handed to IssueCaseInfo.
                issueDic.AddComponent(new IssueCaseInfo("2", desc, LegendId.NONE, ViewType.NONE), comp);
            }
            //检查 排水管穿过变形缝
            Description crossDesc = new Description("排水管道穿过变形缝、烟道和风道", false);
            // Shaft hits and deformation-joint hits are merged into one list so both are reported
            // under the single crossDesc.
            List<Tuple<DistributionFlowElement, MinBoundaryBoxItem>> results2 = CrossCheckUtils.CheckPipeCrossGraphicElement(waterPipeDrainList, forbiddenRooms1, (t => t.Name));
            // Joints are passed TypeName as the selector where the space checks pass Name.
            results2.AddRange(CrossCheckUtils.CheckPipeCrossGraphicElement(waterPipeDrainList, deformationJointList, (t => t.TypeName)));
            foreach (Tuple<DistributionFlowElement, MinBoundaryBoxItem> result in results2)
            {
                DistributionFlowElement pipe = result.Item1;
                Storey storey = pipe.GetStorey();
                List<GraphicElement> highlightItems = new List<GraphicElement> { result.Item2.Entity };
                Description d1 = new Description(storey.StoreyName + "层排水管道穿过" + result.Item2.Display, false);
                Component comp = IssueModelUtils.GetComponent(pipe, d1, highlightItems);
                issueDic.AddComponent(new IssueCaseInfo("2", crossDesc, LegendId.NONE, ViewType.NONE), comp);
            }
            //检查 排水管、通气管不得穿越住户客厅、餐厅
            Description crossDesc2 = new Description("排水管、通气管不得穿越住户客厅、餐厅", false);
            // Living and dining rooms are checked with the same pattern, using the "穿越" wording in
            // each message.
            foreach (Tuple<DistributionFlowElement, MinBoundaryBoxItem> result in CrossCheckUtils.CheckPipeCrossGraphicElement(waterPipeDrainList, forbiddenRooms2, (t => t.Name)))
            {
                DistributionFlowElement pipe = result.Item1;
                Storey storey = pipe.GetStorey();
                List<GraphicElement> highlightItems = new List<GraphicElement> { result.Item2.Entity };
                Description d1 = new Description(storey.StoreyName + "层排水管道穿越" + result.Item2.Display, false);
                Component comp = IssueModelUtils.GetComponent(pipe, d1, highlightItems);
                issueDic.AddComponent(new IssueCaseInfo("2", crossDesc2, LegendId.NONE, ViewType.NONE), comp);
            }
            //检查 排水管道不宜穿越橱窗、壁柜，不得穿越贮藏室
            Description crossDesc3 = new Description("排水管道不宜穿越橱窗、壁柜，不得穿越贮藏室", false);
            // Only StorageRoom spaces are queried for this check, and the message wording matches
            // the living-room check.
            foreach (Tuple<DistributionFlowElement, MinBoundaryBoxItem> result in CrossCheckUtils.CheckPipeCrossGraphicElement(waterPipeDrainList, forbiddenSpaces3, (t => t.Name)))
            {
                DistributionFlowElement pipe = result.Item1;
                Storey storey = pipe.GetStorey();
                List<GraphicElement> highlightItems = new List<GraphicElement> { result.Item2.Entity };
                Description d1 = new Description(storey.StoreyName + "层排水管道穿越" + result.Item2.Display, false);
                Component comp = IssueModelUtils.GetComponent(pipe, d1, highlightItems);
                issueDic.AddComponent(new IssueCaseInfo("2", crossDesc3, LegendId.NONE, ViewType.NONE), comp);
            }
            return new IssueModel(issueDic);
        }
    }
}
