/*
 * Checks the plan angle formed by consecutive steps ("上、下两级所形成的平面角度") for Step elements with
 * scalloped steps. Check gets each scalloped step's curves from StairUtils and reads the central
 * angle of each one's first curve as an Arc2d. It converts that angle from radians to degrees and
 * keeps the smallest. The rule value is parsed as a plain number and compared with that minimum
 * using the rule operator.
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
    public class ScallopedStepCentralAngleChecker : EAOpAVChecker
    {
        public override Type ParentType => typeof(Step);

        public override List<string> Entities { get; } = new List<string>
                                                         {
                                                             "梯段"
                                                         };

        public override List<string> Attributes { get; } = new List<string>
                                                           {
                                                               "上、下两级所形成的平面角度"
                                                           };

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            return element is Step && ea.Attribute == "上、下两级所形成的平面角度";
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            var checkResult = new CheckResult();

            if (element is Step step)
            {
                var allScallopedStepsCurve2ds = StairUtils.GetAllScallopedStepsCurve2ds(step);
                // With no scalloped steps the result is returned with Result and Description
                // unset.
                if (!allScallopedStepsCurve2ds.Any())
                {
                    return checkResult;
                }

                // Starting at MaxValue lets the first angle always win. E.g. arcs of 0.2 and 0.18
                // rad give about 11.459° and 10.313°, stored as 11.46 and 10.31, and the second is
                // kept.
                var centralAngle = double.MaxValue;
                foreach (var oup in allScallopedStepsCurve2ds)
                {
                    var angle = (oup.First() as Arc2d).GetCentralAngle() * 180 / Math.PI;
                    // The unrounded angle is tested against the stored rounded minimum, and only
                    // the stored value is rounded to two decimals.
                    if (DoubleExtend.IsLess(angle, centralAngle))
                        centralAngle = angle.RoundAwayFromZero(2);
                }

                // Only av.Name is parsed and av.Unit is not read, so the number is taken directly
                // as degrees.
                if (!double.TryParse(av.Name, out double value))
                {
                    return checkResult;
                }

                var result = DoubleExtend.Compare(centralAngle, value, op.Name, 1e-6);
                var resultString = result ? "满足" : "不满足";

                var unit = "°";
                checkResult.Description = $"{ea.Entity}{ea.Attribute}为{centralAngle}{unit}，{resultString}{op.Name}{value}{unit}的要求";
                checkResult.Result = result;
            }

            return checkResult;
        }
    }
}
