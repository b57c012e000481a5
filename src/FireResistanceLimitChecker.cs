/*
 * Checks a component's fire-resistance rating against a time value taken from the rule. The value
 * and unit text are parsed together as a time measure and converted to the default unit. The
 * result is compared with the element's FireResistanceRating. The rating is then converted into
 * the rule's own unit for the description.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm
{
    public class FireResistanceLimitChecker : EAOpAVChecker
    {
        public override List<string> Entities { get; } = new List<string>();

        public override List<string> Attributes { get; } = new List<string>() { "耐火极限" };

        public override System.Type ParentType => null;

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            // Entities is empty and ParentType is null, so this test alone decides applicability:
            // a GraphicComponent, a numeric value and the attribute "耐火极限".
            return element is GraphicComponent gc && av.Type == "number" && ea.Attribute == "耐火极限";
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av,
            Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            // Name and unit are joined into one text; for example "1.5" and "h" become "1.5h".
            var textValue = av.Name + av.Unit;
            if (!TextValueParser.Instance.TryParse(textValue, MeasureType.Time, out MeasureValue optionMeasure))
                return result;

            if (!optionMeasure.ConvertToIDBDefault(out double optionValue))
                return result;

            double? duration = null;
            // Only these six element types supply a rating. Any other element leaves duration null
            // and takes the "无法判断" branch.
            if (element is Slab slab)
            {
                duration = slab.FireResistanceRating;
            }
            else if (element is Wall wall)
            {
                duration = wall.FireResistanceRating;
            }
            else if (element is Roof roof)
            {
                duration = roof.FireResistanceRating;
            }
            else if (element is Step step)
            {
                duration = step.FireResistanceRating;
            }
            else if (element is Platform platform)
            {
                duration = platform.FireResistanceRating;
            }
            else if (element is AirDuct airDuct)
            {
                duration = airDuct.FireResistanceRating;
            }
            else
            {
                //暂不支持其他图元的取值
            }

            if (duration.HasValue)//有取值的图元
            {
                // Both sides are in the default time unit here, so the rule's unit does not change
                // the outcome.
                bool judge = duration.Value.Compare(optionValue, op.Name);
                string ju = judge ? "满足" : "不满足";
                // A failed back-conversion returns before Result is set, so Result stays false
                // even when judge was true.
                if (!new MeasureValue() { Unit = MeasureUnitFactory.GetIdbDefaultUnit(MeasureType.Time)
                    , Value = duration.Value }.Convert(optionMeasure.Unit, out double durationValue))
                    return result;
                result.Description = $"{ea.Entity}的{ea.Attribute}为{durationValue}{av.Unit}，{ju}{op.Name}{av.Name}{av.Unit}的要求";
                result.Result = judge;
            }
            else
            {
                // Result is left false; only the description reports that no value was available.
                result.Description = $"无法判断{ea.Entity}的{ea.Attribute}";
                //有判断条件而无取值的图元
            }
            return result;
        }
    }
}
