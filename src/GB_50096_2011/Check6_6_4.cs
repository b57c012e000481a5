/*
 * For each public-corridor space, builds its space graph and asks CheckUtils.CheckAisleWidth for a
 * clear width against 1200 mm. It then records every corridor, passing or not, with a valid,
 * invalid or unclear result under one shared issue case. Non-residences and models without
 * corridors return null.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-6.6.4")]
    public class Check6_6_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (BuildingInfoUtils.IsResidence(building) == false)
            {
                return null;
            }

            ///输出结果
            IssueDic issueDic = new IssueDic();
            int expectedWidth = 1200;
            var aisles = _data.GetSpaces(SpaceCategory.PublicCorridor);
            if (!aisles.Any()) return null;
            var rooms = _data.GetRooms();
            var doors = _data.Get<Door>();
            Description narrowMessage = new Description($"供轮椅通行的走道和通道净宽小于1．20m", false);
            // One case object is shared by all corridors, so every component groups under the same
            // narrow-width heading, whatever its own result.
            IssueCaseInfo issueCaseInfo =
                new IssueCaseInfo("0", narrowMessage, LegendId.LEGEND_COMPONENT_RESULT_INVALID);
            foreach (var aisle in aisles)
            {
                var aisleGraph = ModelGraph.GetSpaceGraph(aisle);

                var result = CheckUtils.CheckAisleWidth(aisleGraph, expectedWidth, doors, out var clearWidth,
                    out var messageAnnotation);

                Description msg = new Description($"供轮椅通过的走道最小净宽为", false);
                ComponentResult componentResult = ComponentResult.LEGEND_COMPONENT_RESULT_INVALID;
                // The outcome depends on both the returned flag and clearWidth. A flag of true
                // with a width of 0 or less is unclear, while true with 1150 is invalid and with
                // 1250 valid. A flag of false with a positive width is reported valid without
                // comparing it to 1200, and with 0 or less it is unclear.
                if (result)
                {
                    if (clearWidth <= 0d)
                    {
                        componentResult = ComponentResult.LEGEND_COMPONENT_RESULT_UNCLEAR;
                        msg = new Description($"无法计算走道最小净宽", false);
                    }
                    else
                    {
                        if (clearWidth < expectedWidth)
                        {
                            componentResult = ComponentResult.LEGEND_COMPONENT_RESULT_INVALID;
                            msg.Append(UnitUtils.Mm2MRoundString(clearWidth, 3) + @"，小于1.2m的规范要求");
                        }
                        else
                        {
                            componentResult = ComponentResult.LEGEND_COMPONENT_RESULT_VALID;
                            msg.Append(UnitUtils.Mm2MRoundString(clearWidth, 3) + @"，不小于1.2m的规范要求");
                        }
                    }
                }
                else
                {
                    if (clearWidth > 0d)
                    {
                        componentResult = ComponentResult.LEGEND_COMPONENT_RESULT_VALID;
                        msg.Append(UnitUtils.Mm2MRoundString(clearWidth, 3) + @"，不小于1.2m的规范要求");
                    }
                    else
                    {
                        componentResult = ComponentResult.LEGEND_COMPONENT_RESULT_UNCLEAR;
                        msg = new Description($"无法计算走道最小净宽", false);
                    }
                }

                // The other spaces of the corridor's graph, excluding the corridor itself, are
                // attached as related elements, together with the annotation returned by the width
                // check.
                var componen = IssueModelUtils.GetComponent(
                    componentResult,
                    aisle,
                    msg,
                    aisleGraph.AllSpaces.Where(s => s.Id != aisle.Id).Select(s => s as GraphicElement).ToList(),
                    messageAnnotation);

                issueDic.AddComponent(issueCaseInfo,
                    componen
                );
            }

            return new IssueModel(issueDic);
        }
    }
}
