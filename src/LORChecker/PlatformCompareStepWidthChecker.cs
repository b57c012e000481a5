/*
 * Compares a stair platform's width with the clear width of the stair flight it belongs to, for
 * EOS rules whose entity is 楼梯平台 and whose sub-entity is 楼梯梯段. Check finds the platform's stair
 * among all stairs and reads that stair's flight clearance. It asks StairUtils for a platform
 * width segment based on that clearance. The segment length, rounded to one decimal, is compared
 * with the clearance, and the segment's parent elements become related objects.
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
    /// <summary>
    /// 平台宽度与梯段宽度比较
    /// </summary>
    public class PlatformCompareStepWidthChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => null;
        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            if (element is Platform platform)
            {
                if (eos.Entity.GetMainEntity() == "楼梯平台" && eos.SubEntity.GetMainEntity() == "楼梯梯段")
                {
                    return true;
                }
            }
            return false;
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult checkResult = new CheckResult();
            if (element is Platform platform)
            {
                var stairs = GlobalDataFilter._data.Get<Stair>();
                var stair = platform.GetStair(stairs);
                // The flight clearance is used twice: as input when locating the width segment and
                // as the value compared against, so the rule's AttributeValue plays no part.
                var stepwidth = StairUtils.GetTrdClearance(stair.Id);
                var widthSeg3d = StairUtils.GetPlatformWidthSeg3d(platform, stepwidth, out List<GraphicElement> widthParents);
                if (widthSeg3d == null)
                {
                    return checkResult;
                }

                // Rounded away from zero to one decimal, e.g. 1199.96 becomes 1200.0 before
                // comparison.
                var measure = widthSeg3d.GetLength().RoundAwayFromZero(1);
                var opName = eos.Op.Name;
                // The operator comes from eos.Op here, not from the op parameter.
                var result = DoubleExtend.Compare(measure, stepwidth, opName, 1e-6);
                var resultString = result ? "满足" : "不满足";
                var ea = eos.Entity as EntityAttribute;
                var eaAttribute = eos.SubEntity as EntityAttribute;

                var unit = MeasureUnitUtils.GetDefaultUnit(MeasureType.Length).EN;
                // Both values are printed in the default length unit's EN label, since the measure
                // and the clearance come straight from the model.
                checkResult.Description = $"{ea.Entity}{ea.Attribute}为{measure}{unit}，{resultString}{opName}{eaAttribute.Entity}{eaAttribute.Attribute}为{stepwidth}{unit}的要求";
                checkResult.Result = result;
                checkResult.RelatedObjects.AddRange(widthParents);
            }

            return checkResult;
        }

    }
}
