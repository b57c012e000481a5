/*
 * Checks an Elevator's cage against a length rule for the attribute "短边净尺寸". The rule's value and
 * unit are parsed into a length and converted to the model's default unit, then compared with the
 * shorter cage side using the rule operator. Match decides which element and attribute reach
 * Check. Check returns a false result if the requirement text cannot be parsed or converted;
 * otherwise it writes a pass or fail sentence into the CheckResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class ElevatorWidthChecker : EAOpAVChecker
    {
        public override Type ParentType => null;

        #region IDesignRuleChecker成员
        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            return element is Elevator && ea.Attribute == "短边净尺寸";
        }
        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult checkResult = new CheckResult();

            // Value and unit are joined before parsing, e.g. name "1100" and unit "mm" give
            // "1100mm"; the same text is echoed in the description.
            var sMeasureValue = av.Name + av.Unit;
            if (!TextValueParser.Instance.TryParse(sMeasureValue, MeasureType.Length, out MeasureValue measureValue))
            {
                checkResult.Result = false;
                return checkResult;
            }

            if (!measureValue.ConvertToIDBDefault(out double idbMeasureValue))
            {
                checkResult.Result = false;
                return checkResult;
            }

            if (element is Elevator elevator)
            {
                // The shorter cage side governs: for a 1600 by 1400 cage, 1400 is compared with
                // the requirement, with a 1e-6 tolerance passed to the comparison.
                var minLength = Math.Min(elevator.CageLength, elevator.CageWidth);
                var result = DoubleExtend.Compare(minLength, idbMeasureValue, op.Name, 1e-6);
                var resultString = result ? "满足" : "不满足";
                var description = $"{ea.Entity}的{ea.Attribute}为{minLength}mm，{resultString}{op.Name}{sMeasureValue}的要求";
                checkResult.Description = string.IsNullOrEmpty(checkResult.Description) ? description : checkResult.Description + "; " + description;
                checkResult.Result = result;
            }

            return checkResult;
        }

        public override List<string> Entities { get; } = new List<string>
        {
            "电梯"
        };

        public override List<string> Attributes { get; } = new List<string>
        {
            "短边净尺寸"
        };
        #endregion
    }
}
