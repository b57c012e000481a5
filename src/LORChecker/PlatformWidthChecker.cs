/*
 * Checks the clear width (净宽) of a stair Platform against a required length. Check parses the
 * requirement and converts it to the default unit. It passes the requirement to
 * StairUtils.GetPlatformWidthSeg3d to get a width segment and its parent elements. The segment
 * length is compared with the requirement using the rule operator, and the parents are attached as
 * related objects.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FENBEVO.DesignRule;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class PlatformWidthChecker : EAOpAVChecker
    {
        public override Type ParentType => typeof(Platform);
        #region IDesignRuleChecker成员

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            return element is Platform && ea.Attribute == "净宽";
        }
        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult checkResult = new CheckResult();

            var sMeasureValue = av.Name + av.Unit;
            // Parse or conversion failure sets Result false and returns before any geometry is
            // touched.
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

            if (element is Platform platform)
            {
                // The required value itself is the second argument here, where
                // PlatformCompareStepWidthChecker passes the stair's flight clearance.
                var widthSeg3d = StairUtils.GetPlatformWidthSeg3d(platform, idbMeasureValue, out List<GraphicElement> widthParents);
                // A null segment returns the result unchanged, with no description.
                if (widthSeg3d == null)
                {
                    return checkResult;
                }

                // Rounded away from zero to one decimal, e.g. 1099.96 becomes 1100.0 before
                // comparison.
                var length = widthSeg3d.GetLength().RoundAwayFromZero(1);
                var result = DoubleExtend.Compare(length, idbMeasureValue, op.Name, 1e-6);
                var resultString = result ? "满足" : "不满足";
                // The measured length is printed through Mm2MRoundString with two decimals and
                // midpoints away from zero, while the requirement is echoed exactly as written in
                // the rule.
                var description = $"{ea.Entity}的{ea.Attribute}为{length.Mm2MRoundString(2, MidpointRounding.AwayFromZero)}，{resultString}{op.Name}{sMeasureValue}的要求";
                checkResult.Description = string.IsNullOrEmpty(checkResult.Description) ? description : checkResult.Description + "; " + description;                
                checkResult.Result = result;
                checkResult.RelatedObjects.AddRange(widthParents);
            }

            return checkResult;
        }

        public override List<string> Entities { get; } = new List<string>
        {
            "平台"
        };

        public override List<string> Attributes { get; } = new List<string>
        {
            "净宽"
        };
        #endregion
    }
}
