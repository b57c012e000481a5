/*
 * When the project is a nursery or kindergarten, reports every non-empty storey that carries
 * reclaimed-water pipes. For each storey, the matching pipes are collected. If any exist, a
 * component is added for the storey that highlights those pipes together with the storey's slabs.
 * Storeys without such pipes add nothing, so a compliant project yields an IssueModel with no
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// JGJ 39-2016-6.1.12A 托儿所、幼儿园不应设置中水系统。
    /// </summary>
    [ClauseIndex(Number = "JGJ 39-2016-6.1.12A")]
    public class Check6_1_12A : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            // The nursery test runs before any data is read, so other projects get null rather
            // than an empty model.
            if (!SchoolUtils.IsNurserySchool())
            {
                return null;
            }
            List<Slab> slabs = _data.Get<Slab>();
            List<WaterPipe> waterPipes = _data.Get<WaterPipe>();
            Description rule = new Description("托儿所、幼儿园不应设置中水系统");
            foreach (var storey in StoreyUtils.GetStoreys())
            {
                if (StoreyUtils.IsEmpty(storey))
                {
                    continue;
                }
                List<WaterPipe> waterPipesOnStorey = waterPipes.FindAll(t => t.MepSystemType == MEPSystemType.MidWaterSys && StoreyUtils.IsOnStorey(t, storey));
                if (!waterPipesOnStorey.Any())
                {
                    continue;
                }
                // Slabs are selected by storey from the full slab list, then the offending pipes
                // are appended after them.
                List<GraphicElement> relatedElements = slabs.Where(t => StoreyUtils.IsOnStorey(t, storey)).ToList<GraphicElement>();
                relatedElements.AddRange(waterPipesOnStorey);
                // 设置规范错误
                Description descriptor = new Description(storey.StoreyName + "设置了中水系统");
                var component = IssueModelUtils.GetComponent(storey, descriptor, relatedElements);
                issueDic.AddComponent(new IssueCaseInfo("0", rule, LegendId.MidWaterSys), component);
            }
            return new IssueModel(issueDic);
        }
    }
}
