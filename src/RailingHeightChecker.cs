/*
 * Checks a railing's clear height against a length value from the rule. The railing's handrail is
 * found among all handrails. CheckUtils then computes the clearance from railing reference
 * entities and that handrail. The clearance is converted into the rule's unit and compared. If
 * components are requested, one is built with the handrail as its related element.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System;
using System.Collections.Generic;
using DR = FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm
{
    public class RailingHeightChecker : EAOpAVChecker
    {
        public override List<string> Entities { get; } = new List<string>() { "栏杆" };

        public override List<string> Attributes { get; } = new List<string>() { "净高" };

        public override Type ParentType => typeof(Railing);

        protected override bool Match(object element, DR.EntityAttribute ea, DR.AttributeValue av)
        {
            return av.Type == "number" && ea.Attribute == "净高" && element is Railing;
        }

        protected override CheckResult Check(object element, DR.EntityAttribute ea, DR.AttributeValue av,
            DR.Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            if (element is Railing railing)
            {
                List<Handrail> handrails = GlobalDataFilter._data.Get<Handrail>();
                // The handrail lookup result is reused twice: for the clearance and as the related
                // element of the component.
                var handrail = CheckUtils.GetHandrail(railing, handrails);

                var entities = CheckUtils.GetRailingReference();
                var designRailingHeight = CheckUtils.GetRailingClearance(railing, entities, handrail);

                var measureType = MeasureType.Length;
                var optionText = av.Name + av.Unit;
                // Name and unit are parsed together as one length text; failure returns an empty
                // result with Result false.
                if (!TextValueParser.Instance.TryParse(optionText, measureType, out MeasureValue optionMeasure))
                    return result;

                var optionValue = optionMeasure.Value;
                // The clearance is assumed to be in the default length unit and is converted into
                // the rule's unit. Both compared numbers then share one unit.
                if (!MeasureValue.Convert(MeasureUnitUtils.GetDefaultUnit(measureType), designRailingHeight, optionMeasure.Unit,
                    out double designHeight))
                    return result;
                // For example, a clearance and a rule value both in the rule's unit are compared
                // with the operator name; no conversion happens afterwards.
                var judge = designHeight.Compare(optionValue, op.Name);
                string moreLess = judge ? "满足" : "不满足";
                var unit = optionMeasure.Unit.EN;
                result.Description = $"{railing.TypeName}{ea.Attribute}为{designHeight}{unit}，{moreLess}{op.Name}{optionValue}{unit}的要求";
                // Only the Then preset sets NeedComponent. Hit or Miss follows the comparison.
                if (options.NeedComponent)
                {
                    var cRes = judge ? ComponentResult.Hit : ComponentResult.Miss;
                    var component = IssueModelUtils.GetComponent(cRes, railing, result.Description,
                        new List<GraphicElement>() { handrail });
                    result.Components.Add(component);
                }
                result.Result = judge;
            }
            return result;
        }
    }
}
