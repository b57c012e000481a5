/*
 * Checks whether a building has an indoor hydrant system, using a coverage test from CheckUtils.
 * The entity relation advertises the pairing "建筑" / "室内消火栓系统" under "设置". Match checks the same
 * sub-entity and operator on a building element. Check needs a bool value and compares coverage
 * with the expected answer.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm
{
    public class HydrantSystemChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation
        {
            // A new EOSRelation is built on every access, so changes to its lists are not kept.
            get
            {
                return new EOSRelation("设置")
                {
                    Entities = new List<string> {"建筑"},
                    SubEntities = new List<string> { "室内消火栓系统" },
                };
            }
        }

        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            // Match does not test the value type. A non-bool value therefore matches but gets the
            // empty result from Check.
            return element is BuildingInformation &&
             eos.SubEntity.GetMainEntity() == "室内消火栓系统" &&
             eos.Op.Name == "设置";
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            bool valueLogic = av.Type == "bool"; //布尔结果 true/false

            bool designResult = RuleUtils.IsEqualString(op.Name) == (av.Name == "true");
            string mainEntity = eos.Entity.GetMainEntity();
            string subEntity = eos.SubEntity.GetMainEntity();
            if (valueLogic && element is BuildingInformation)
            {
                bool hasCoverage;
                List<Storey> relatedStoreys;
                // The call also fills relatedStoreys, and those storeys are attached to the result
                // whatever the verdict.
                hasCoverage = CheckUtils.CheckHydrantSystem(out relatedStoreys);
                result.RelatedObjects.AddRange(relatedStoreys);
                string ex = hasCoverage ? "有" : "没有";
                result.Description = $"{mainEntity}{ex}{eos.Op.Name}{subEntity}";
                // For example, coverage false with designResult false gives Result true.
                result.Result = hasCoverage == designResult;
                return result;
            }

            return result;
        }
    }
}
