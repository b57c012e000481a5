/*
 * Checks the width or tread depth of scalloped steps at a distance written inside the attribute
 * text, e.g. "离扶手…处的踏步深度". Check extracts that distance and its unit and converts them to the
 * default length unit. It then takes the first scalloped step's two arcs and moves the first arc's
 * endpoints that distance toward the second arc. Through the moved points it builds an arc about
 * the second arc's centre. That arc's length, in the requirement's unit, is compared with the
 * requirement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FENBEVO.DesignRule;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class ScallopedStepWidthChecker : EAOpAVChecker
    {
        public override Type ParentType => typeof(Step);

        public override List<string> Entities { get; } = new List<string>
                                                         {
                                                             "梯段"
                                                         };

        /// <summary>
        /// Attributes is empty; eligible attributes are recognised in Match by prefix and suffix,
        /// since the middle of the text carries a variable distance.
        /// </summary>
        public override List<string> Attributes { get; } = new List<string>
                                                           {
                                                           };

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            return element is Step
                   && (ea.Attribute.StartsWith("离扶手") && ea.Attribute.EndsWith("处的踏步深度")
                       || ea.Attribute.StartsWith("转角距扶手中心") && ea.Attribute.EndsWith("处宽度"));
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            var checkResult = new CheckResult();

            if (element is Step step)
            {
                // The first pattern keeps only digits and dots, the second only lowercase ASCII
                // letters; e.g. "离扶手550mm处的踏步深度" yields "550" and "mm".
                var sMeasureValue = Regex.Replace(ea.Attribute, "[^\\d.\\d]", "");
                var sUnit = Regex.Replace(ea.Attribute, "[^a-z]+", "");
                if (!double.TryParse(sMeasureValue, out double measureValue))
                {
                    return checkResult;
                }

                var measureType = MeasureType.Length;
                var measureValueWithUnit = new MeasureValue()
                {
                    Unit = MeasureUnitFactory.GetUnit(measureType, sUnit),
                    Value = measureValue
                };

                var measureValueDefaultUnit = MeasureUnitUtils.GetDefaultUnit(measureType);

                // The embedded distance must convert into the default length unit before it can
                // offset model geometry.
                if (!measureValueWithUnit.Convert(measureValueDefaultUnit, out double converValue))
                {
                    return checkResult;
                }

                var allScallopedStepsCurve2ds = StairUtils.GetAllScallopedStepsCurve2ds(step);
                if (!allScallopedStepsCurve2ds.Any())
                {
                    // With no scalloped steps, or a first step without exactly two arcs, null is
                    // returned rather than a CheckResult.
                    return null;
                }

                var arcCurves = allScallopedStepsCurve2ds.First().FindAll(o => o is Arc2d);
                if (arcCurves.Count != 2)
                {
                    return null;
                }

                var arc1 = arcCurves[0] as Arc2d;
                var arc2 = arcCurves[1] as Arc2d;

                // translateDir runs from arc1's end to arc2's start and translateDir2 from arc1's
                // start to arc2's end, so each endpoint of arc1 moves by the converted distance
                // toward the matching end of arc2.
                var translateDir = new Vector2d(arc1.GetEndPoint(), arc2.GetStartPoint());
                translateDir.Normalize();
                var translateDir2 = new Vector2d(arc1.GetStartPoint(), arc2.GetEndPoint());
                translateDir2.Normalize();
                var point1 = arc1.GetEndPoint().Translated(translateDir * converValue);
                var point2 = arc1.GetStartPoint().Translated(translateDir2 * converValue);

                // The measured arc is centred on arc2's centre and keeps arc2's direction; its
                // length, rounded to a whole number in the default unit, is the measured value.
                var arc3 = new Arc2d(arc2.GetCenterPoint(), point1, point2, arc2.IsClockwise());

                var calculateLength = arc3.GetLength().RoundAwayFromZero(0);

                if (!TextValueParser.Instance.TryParse(av.Name + av.Unit, measureType, out MeasureValue avMeasureValue))
                {
                    return checkResult;
                }

                var value = avMeasureValue.Value;

                // The calculated length is converted into the requirement's own unit while value
                // stays as written; e.g. if the default unit is mm and the rule reads "0.22m", 230
                // becomes 0.23 compared with 0.22.
                if (!MeasureValue.Convert(measureValueDefaultUnit, calculateLength, avMeasureValue.Unit, out double calculateLength2))
                {
                    return checkResult;
                }

                var result = DoubleExtend.Compare(calculateLength2, value, op.Name, 1e-6);
                var resultString = result ? "满足" : "不满足";

                var unit = avMeasureValue.Unit.EN;
                checkResult.Description = $"{ea.Entity}{ea.Attribute}为{calculateLength2}{unit}，{resultString}{op.Name}{value}{unit}的要求";
                checkResult.Result = result;
            }

            return checkResult;
        }
    }
}
