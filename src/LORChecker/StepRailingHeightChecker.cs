/*
 * Checks that a step has the handrails a rule requires and that they are tall enough. The step's
 * railings are gathered from all model railings, and their count is compared with the required
 * number. The lowest handrail height is then compared with the rule value converted to
 * millimetres. Both comparisons use the same operator. Either one failing makes the result fail,
 * and both outcomes are written into the description.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class StepRailingHeightChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => new EOSRelation("设置")
        {
            Entities = new System.Collections.Generic.List<string>() { RuleContent.台阶 },
            SubEntities = new System.Collections.Generic.List<string> { RuleContent.栏杆扶手 },
        };
        protected override bool Match(object element, EOS eos, AttributeValue av) =>
            element is Step && 
            eos.Entity.GetMainEntity() == RuleContent.台阶 && 
            ((OpTriple)eos).Op.Name == RuleContent.设置 && 
            eos.SubEntity.GetMainEntity() == RuleContent.栏杆扶手 && 
            eos.Entity is FENBEVO.DesignRule.EntityRelation && 
            eos.SubEntity is FENBEVO.DesignRule.EntityAttribute;
        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            if (!(element is Step s)) return result;
            var railings = GlobalDataFilter._data.Get<Railing>();
            var railing = StairUtils.GetRailings(s, railings);

            bool checkResult = true;
            var des = new Description(eos.Entity.GetMainEntity() + ((OpTriple)eos).Op.Name);
            if (eos.Entity is FENBEVO.DesignRule.EntityRelation ro && eos.SubEntity is FENBEVO.DesignRule.EntityAttribute rj)
            {
                double num = 0;
                string unit = string.Empty;
                // Only the 两侧 relation sets a required count. Otherwise num stays 0 with no unit,
                // so the count is compared against zero. For example, with 两侧 and one railing
                // found, 1 is compared with 2.
                if (ro.Relation == RuleContent.两侧)
                {
                    num = 2;
                    unit = "个";
                }
                var a = railing.Count();
                bool result3 = DoubleExtend.Compare(a, num, op.Name);
                if (!result3) checkResult = false;
                var r3 = result3 ? RuleContent.满足 : RuleContent.不满足;
                string subEntityName = eos.SubEntity.GetMainEntity();
                des.Append($"{a}{unit}{subEntityName}，{r3}{((OpTriple)eos).Op.Name}{op.Name}{num}{unit}{subEntityName}的要求");

                // With no railings the height check is skipped, and only the count outcome is
                // reported.
                if (railing.Any())
                {
                    // Starting from double.MaxValue ensures the first railing's height replaces
                    // it, so the minimum always comes from a real railing.
                    double minRailingHeight = double.MaxValue;
                    foreach (var r in railing)
                    {
                        if (DoubleExtend.IsLess(r.HandrailHeight, minRailingHeight))
                        {
                            minRailingHeight = r.HandrailHeight;
                        }
                    }

                    // A rule value that is not numeric, or a unit that is unknown or cannot be
                    // converted, returns the fresh CheckResult, dropping the count findings
                    // already built.
                    if (!double.TryParse(av.Name, out var v))
                    {
                        return result;
                    }
                    var avUnit = MeasureUnitFactory.GetUnit(MeasureType.Length, av.Unit);
                    if (avUnit == null || !MeasureValue.Convert(avUnit, v, GlobalUnits.MM, out var nv))
                    {
                        return result;
                    }
                    bool result4 = DoubleExtend.Compare(minRailingHeight, nv, op.Name);
                    if (!result4) checkResult = false;
                    var r4 = result4 ? RuleContent.满足 : RuleContent.不满足;
                    des.Append($"{eos.SubEntity.GetMainEntity()}的{rj.Attribute}为{UnitUtils.Mm2MString(minRailingHeight)}，{r4}{op.Name}{UnitUtils.Mm2MString(nv)}的要求", Separator.Dot);
                }
            }
            result.Description = des.ToString();
            // RelatedObjects lists every railing found, even when none meets the height.
            result.RelatedObjects.AddRange(railing);
            result.Result = checkResult;
            return result;
        }
    }
}
