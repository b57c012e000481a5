/*
 * Checks a land-block road area's turning radius against a numeric rule value. Match accepts only
 * number-typed values for the "转弯半径" attribute on a LandBlockRoadArea. Check looks up the owning
 * LandBlock, takes the road section with the minimum radius, converts the rule value into the
 * millimetre scale and compares that radius with it. A failure adds one error component on the
 * block, carrying a radius annotation.
 */
using System;
using System.Collections.Generic;
using FENBEVO.DesignRule;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using FENBEVO.IDBCommon;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 道路转弯半径
    /// </summary>
    public class RoadRadiusChecker : EAOpAVChecker
    {
        public override List<string> Entities { get; } = new List<string> {"地块道路"};

        public override List<string> Attributes { get; } = new List<string> {"转弯半径"};

        public override Type ParentType => typeof(LandBlockRoadArea);

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            var attributes = new List<string> {"转弯半径"};
            return av.Type == "number" && element is LandBlockRoadArea && attributes.Contains(ea.Attribute);
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op,
            CheckOptions options)
        {
            var res = new CheckResult {LegendId = LegendId.CIVIL_CONSTRUCTION_REGULATIONS};
            var road = element as LandBlockRoadArea;
            if (road != null)
            {
                // The block is found by the road's LandBlockId in the global data and later hosts
                // the error component.
                var block = GlobalDataFilter._data.Get<LandBlock>().Find(c => c.Id == road.LandBlockId);
                double value;
                var isParseSuccess = double.TryParse(av.Name, out value);
                var road_ = road.GetMinRadiusRoad();
                // A non-numeric value, no owning block or no minimum-radius road returns the
                // result without setting Result.
                if (!isParseSuccess || block == null || road_ == null)
                {
                    return res;
                }

                //如果为消防车道的时候，如果计算的道路宽度不满足4米，则不检查转弯半径。

                var isFire = (road_.Width).IsNotLess(4);

                // For a fire-lane rule, a minimum-radius road whose Width fails IsNotLess(4) is
                // not checked, and the result is returned without Result set.
                if (ea.Entity.Contains("消防车道") && !isFire)
                {
                    return res;
                }

                MeasureUnit mu = MeasureUnitFactory.GetUnit(MeasureType.Length, av.Unit);
                double originVal;
                // The rule value is converted into the scale used by MinRadius. For example, 9
                // with unit m becomes 9000, which Mm2M later prints back as 9m. An unknown unit or
                // failed conversion stops the check.
                if (mu == null || !MeasureValue.Convert(mu, value, (int) UnitDecimalLength.DecimalMillimeter, out originVal))
                {
                    return res;
                }

                var radius = road_.MinRadius;
                // op.Name holds the comparison operator text, applied as radius against originVal.
                var isMatch = radius.Compare(originVal, op.Name);
                var flag = isMatch ? "满足" : "不满足";
                IssueAnnotation annotation = null;
                // Only a failing comparison writes a Description and a component; on success only
                // Result is set.
                if (!isMatch)
                {
                    res.Description = $"{ea.Entity}的{ea.Attribute}为{radius.Mm2M():0.##}m，{flag}{op.Name}{originVal.Mm2M():0.##}m的要求";
                    var componentResult = ComponentResult.Error;
                    annotation = AnnotationUtils.GetRoadRadiusAnnotation(road_);
                    var component = IssueModelUtils.GetComponent(componentResult, block, res.Description, null, annotation);
                    res.Components.Add(component);
                }

                res.Result = isMatch;
            }

            return res;
        }
    }
}
