/*
 * Counts a land block's entrances, leaving out garage entrances, and compares the count with a
 * number from the rule. For "双向出入口" only entrances wider than 7 are counted. Match requires a
 * LandBlock, a sub-entity containing "出入口", operator "设置" and a numeric value. When options ask
 * for components, Check builds one main component for the block. The entrances become its numbered
 * related components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class LandEntranceChecker : EOSOpAVChecker
    {
        /// <summary>
        /// Expression-bodied, so each access returns a fresh relation object.
        /// </summary>
        public override EOSRelation EntityRelation => new EOSRelation("设置")
        {
            Entities = new List<string> { "地块" },
            SubEntities = new List<string> { "出入口" }
        };

        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            List<string> entrances = new List<string>() { "出入口" };
            // Null entity or sub-entity names are rejected first; the later Contains call on
            // subEntity needs a non-null string.
            if (eos.Entity.GetMainEntity() == null) return false;
            string subEntity = eos.SubEntity.GetMainEntity();
            if (subEntity == null) return false;
            return element is LandBlock landBlock
                && entrances.Any(o => subEntity.Contains(o))
                && eos.Op.Name == "设置"
                && av.Type == "number";
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            var subEntity = eos.SubEntity.GetMainEntity();
            if (element is LandBlock landblock)
            {
                double optionCount;
                bool judge = double.TryParse(av.Name, out optionCount);
                // A non-numeric or negative target returns an empty result, with Result false.
                if (!judge || optionCount < 0)
                {
                    return result;
                }
                var landBlockEntrances = GetLandBlockEntrances(landblock.Id);
                double itemCount = landBlockEntrances.Count;
                // Only wide entrances count here. For example, widths 6, 8 and 9 give itemCount 2
                // instead of 3.
                if (subEntity == "双向出入口")
                {
                    itemCount = landBlockEntrances
                        .Where(c => c.Width.IsGreater(7)).Count();
                }

                var comparison = itemCount.Compare(optionCount, op.Name);
                string moreOrLess = comparison ? "满足" : "不满足";
                var opName = op.Name;
                // "contains" is shown as ">=" only in the description; the comparison above still
                // used op.Name.
                if (opName == "contains")
                    opName = ">=";
                result.Description = $"{eos.Entity.GetMainEntity()}{eos.Op.Name}了{itemCount}{av.Unit}{subEntity}，{moreOrLess}{opName}{optionCount}{av.Unit}的要求";

                // Only the Then preset sets NeedComponent, so If clauses produce no component.
                if (options.NeedComponent)
                {
                    var cRes = comparison ? ComponentResult.Hit : ComponentResult.Miss;
                    var component = this.GetComponent(cRes, landblock, result.Description, landBlockEntrances);
                    result.Components.Add(component);
                }
                result.Result = comparison;
            }
            return result;
        }

        private List<LandBlockEntrance> GetLandBlockEntrances(long landId)
        {
            return GlobalDataFilter._data.Get<LandBlockEntrance>()
                .FindAll(c => c.LandBlockId == landId
                && !c.EntranceType.Contains("车库"));
        }

        private Component GetComponent(ComponentResult result, IDBObject mainObject, string componentDesc, IList<LandBlockEntrance> relatedObject, IssueAnnotation annotation = null)
        {
            // An empty description yields no component. Check always passes a non-empty one,
            // because its template contains literal text.
            if (string.IsNullOrEmpty(componentDesc))
            {
                return null;
            }
            Component component = new Component()
            {
                Id = mainObject.GetComponentId(),
                ViewableId = mainObject.GetViewableId(),
                Guid = mainObject.Guid,
                UserLabel = mainObject.UserLabel,
                Description = componentDesc,
                Annotation = annotation?.IsVaild() == true ? annotation : null
            };
            component.Type = ComponentType.Main;
            var dispName = mainObject.GetDisplayName();
            // The display name falls back to UserLabel when it is empty.
            if (string.IsNullOrEmpty(dispName))
            {
                dispName = mainObject.UserLabel;
            }
            component.Name = dispName;
            var id = 1;
            if (relatedObject != null && relatedObject.Any())
            {
                var componentKeys = new List<ComponentKey>();
                foreach (var item in relatedObject)
                {
                    // Entrances that are null, or share the main object's Id, are not listed as
                    // related.
                    if (item == null || item.Id == mainObject.Id)
                    {
                        continue;
                    }
                    var key = new ComponentKey { Id = item.GetComponentId(), ViewableId = item.GetViewableId() };
                    // Duplicates are skipped according to ComponentKey's equality.
                    if (componentKeys.Contains(key))
                    {
                        continue;
                    }
                    var types = item.GetEntranceType().Select(t => t.DbId).ToList();
                    if (types.Any())
                    {
                        key.CombinedElements = string.Join(";", types);
                    }
                    // Numbering advances only for accepted keys. For example, three entrances with
                    // the second a duplicate give "出入口1" and "出入口2".
                    key.Name = $"出入口{id++}";
                    componentKeys.Add(key);
                }
                // Null rather than an empty list when no related key was accepted.
                component.RelatedComponents = componentKeys.Any() ? componentKeys : null;
            }

            component.Result = result;
            return component;
        }
    }
}
