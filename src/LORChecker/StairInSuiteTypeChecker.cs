/*
 * Judges whether a stair lies inside a suite, for rules stating that a stair belongs to a suite
 * type, an evacuation stair or an evacuation passage. Location is found by testing the stair
 * against every SUITE space. That answer is used directly for the suite case and inverted for the
 * two evacuation cases.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class StairInSuiteTypeChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => new EOSRelation("属于")
        {
            Entities = new System.Collections.Generic.List<string>() { RuleContent.楼梯 },
            SubEntities = new System.Collections.Generic.List<string> { RuleContent.套型, RuleContent.疏散用楼梯, RuleContent.疏散通道 },
        };
        protected override bool Match(object element, EOS eos, AttributeValue av) =>
            element is Stair &&
            ((OpTriple)eos).Op.Name == "属于" &&
            (eos.SubEntity.GetMainEntity() == RuleContent.套型 || eos.SubEntity.GetMainEntity() == RuleContent.疏散用楼梯 || eos.SubEntity.GetMainEntity() == RuleContent.疏散通道);
        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            // opResult is true when IsEqualString's verdict on the operator agrees with av being
            // "true". For example, both true or both false give true.
            bool opResult = RuleUtils.IsEqualString(op.Name) == (av.Name == "true");

            GraphicElement g = element as GraphicElement;
            bool isInSuite = GlobalDataFilter._data.GetSpaces(SpaceCategory.SUITE).Any(o => SpaceUtils.IsInSpace(g, o));

            bool checkResult = false;
            if (eos.SubEntity.GetMainEntity() == RuleContent.套型)
            {
                checkResult = isInSuite == opResult;
            }
            else if (eos.SubEntity.GetMainEntity() == RuleContent.疏散用楼梯 || eos.SubEntity.GetMainEntity() == RuleContent.疏散通道)
            {
                // Here being outside every suite counts as belonging, so a stair inside a suite
                // fails when opResult is true.
                checkResult = !(isInSuite == opResult);
            }

            var strCheck = checkResult ? "" : "不";
            result.Description = $"{eos.Entity.GetMainEntity()}{strCheck}{((OpTriple)eos).Op.Name}{eos.SubEntity.GetMainEntity()}";
            result.Result = checkResult;
            return result;
        }
    }
}
