/*
 * Checks the width of a land-block road area against a numeric rule value given for "宽度", "净宽" or
 * "净宽度". Check finds the owning LandBlock and the road section with the minimum width, converts
 * the rule value into the millimetre scale and compares them, passing Compare a 0.001 tolerance. A
 * failure adds one error component on the block, with a width annotation whose tag repeats the
 * entity, attribute and measured width.
 */
using System;
using System.Collections.Generic;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 道路宽度
    /// </summary>
    public class RoadWidthChecker : EAOpAVChecker
    {
        public override List<string> Entities { get; } = new List<string> {"地块道路"};

        public override List<string> Attributes { get; } = new List<string> {"净宽度", "宽度", "净宽"};

        public override Type ParentType => typeof(LandBlockRoadArea);

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            var attributes = new List<string> {"宽度", "净宽", "净宽度"};
            return av.Type == "number" && element is LandBlockRoadArea && attributes.Contains(ea.Attribute);
        }

        protected override CheckResult Check
        (object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            var res = new CheckResult
                {LegendId = LegendId.CONSTRUCTION_REGULATIONS};
            var road = element as LandBlockRoadArea;
            if (road != null)
            {
                var block = GlobalDataFilter._data.Get<LandBlock>().Find(c => c.Id == road.LandBlockId);
                double value;
                var isParseSuccess = double.TryParse(av.Name, out value);
                var road_ = road.GetMinWidthRoad();
                // A bad number, missing block or no minimum-width road returns the result without
                // Result set.
                if (!isParseSuccess || block == null || road_ == null)
                {
                    return res;
                }

                MeasureUnit mu = MeasureUnitFactory.GetUnit(MeasureType.Length, av.Unit);
                double originVal;
                // Converts into the same scale as road_.Width. For example, 4 with unit m becomes
                // 4000, which Mm2M prints back as 4m. An unknown unit or failed conversion stops
                // the check.
                if (mu == null || !MeasureValue.Convert(mu, value, (int) UnitDecimalLength.DecimalMillimeter, out originVal))
                {
                    return res;
                }

                //当前道路的净宽
                var width = road_.Width;
                // Unlike the radius check, Compare is given a 0.001 tolerance here.
                var isMatch = width.Compare(originVal, op.Name, 0.001);
                var flag = isMatch ? "满足" : "不满足";
                IssueAnnotation annotation = null;
                if (!isMatch)
                {
                    res.Description = $"{ea.Entity}的{ea.Attribute}为{width.Mm2M():0.##}m，{flag}{op.Name}{originVal.Mm2M():0.##}m的要求";
                    var componentResult = ComponentResult.Error;
                    // tagStr is the short label shown on the annotation. For example, a width of
                    // 3500 ends in "=3.5m".
                    var tagStr = $"{ea.Entity}{ea.Attribute}={width.Mm2M():0.##}m";
                    annotation = AnnotationUtils.GetRoadWidthAnnotation(road_, tagStr);
                    var component = IssueModelUtils.GetComponent(componentResult, block, res.Description, null, annotation);
                    res.Components.Add(component);
                }

                res.LegendId = LegendId.CONSTRUCTION_REGULATIONS;
                res.Result = isMatch;
            }

            return res;
        }
    }
}
