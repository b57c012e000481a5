/*
 * Checks that each building storey has automatic sprinklers, for a "设置" rule on the building with
 * a bool value. Sprinklers are grouped by StoreyId. Every storey from
 * StoreyUtils.GetBuildingStoreys gets a pass or error component, depending on whether any
 * sprinkler lies on it and whether presence is expected. The overall Result is not set in this
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class SprinklerSystemsChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => new EOSRelation("设置")
        {
            Entities = new List<string> {"建筑"},
            SubEntities = new List<string> {"自动喷水灭火系统"}
        };

        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            return element is BuildingInformation && eos.SubEntity.GetMainEntity() == "自动喷水灭火系统";
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            var res = new CheckResult();

            var isBool = av.Type == "bool";
            var op_ = eos.Op.Name;
            var mainEntity = eos.Entity.GetMainEntity();
            var subEntity = eos.SubEntity.GetMainEntity();
            var isExpect = (RuleUtils.IsEqualString(op.Name) == (av.Name == "true"));

            if (element is BuildingInformation && op_ == "设置" && isBool)
            {
                // With no storeys in the data, the method returns null rather than an empty
                // result.
                if (!GlobalDataFilter._data.Get<Storey>().Any())
                {
                    return null;
                }

                var storeys = StoreyUtils.GetBuildingStoreys();

                // The lookup turns each storey's test into a key check instead of a scan over all
                // sprinklers.
                var sprinklers = GlobalDataFilter._data.Get<Sprinkler>().ToLookup(x => x.StoreyId);
                foreach (var storey in storeys)
                {
                    var hasfunc = sprinklers.Contains(storey.Id);
                    var stateStr = hasfunc ? "有" : "未";
                    var desc = new Description($"{mainEntity}中的{storey.StoreyName}{stateStr}{op_}{subEntity}", false);
                    // A storey passes when presence matches the expectation, so a rule expecting
                    // absence passes storeys without sprinklers.
                    var componentResult = hasfunc == isExpect ? ComponentResult.Pass : ComponentResult.Error;
                    var component = IssueModelUtils.GetComponent(componentResult, storey,desc);
                    res.Components.Add(component);
                }
            }

            return res;
        }
    }
}
