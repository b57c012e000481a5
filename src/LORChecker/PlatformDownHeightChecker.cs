/*
 * Checks the vertical clearance below a stair platform (楼梯平台) for EOS rules using the "至..垂直高度"
 * operator. Check parses the required height and gets a dictionary of elements from
 * StairUtils.GetPlatformDownBeamsDic. For each key it measures a limit height within the room
 * containing the platform, against slabs, platforms and steps. The smallest height is compared
 * with the requirement. The matching entry's value and the limiting element are attached to the
 * result.
 */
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
    /// <summary>
    /// 平台与梯梁之间的距离
    /// </summary>
    public class PlatformDownHeightChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => null;
        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            if (element is Platform platform)
            {
                if (eos.Op.Name == "至..垂直高度" && eos.Entity.GetMainEntity() == "楼梯平台")
                {
                    return true;
                }
            }
            return false;
        }
        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult checkResult = new CheckResult();
            if (!TextValueParser.Instance.TryParse(av.Name + av.Unit, MeasureType.Length, out MeasureValue measureValue))
            {
                return checkResult;
            }
            if (!measureValue.ConvertToIDBDefault(out double idbMeasureValue))
            {
                return checkResult;
            }

            if (element is Platform platform)
            {
                var platformDownBeamsDic = StairUtils.GetPlatformDownBeamsDic(platform);
                if (!platformDownBeamsDic.Any())
                {
                    return checkResult;
                }

                // lenmin starts at MaxValue, so the first measured height always replaces it; with
                // heights 2300.4 then 2150.0 the result is 2150.0 and the related objects come
                // from the second entry.
                double lenmin = double.MaxValue;
                var clearances = new List<GraphicElement>();
                foreach (var item in platformDownBeamsDic)
                {
                    // The room lookup does not depend on the loop item, so it finds the same room
                    // on each pass; if there is no such room, the check returns with nothing set.
                    var space = GlobalDataFilter._data.GetRooms().Find(o => platform.IsInSpace(o, true));
                    if (space == null)
                    {
                        return checkResult;
                    }

                    var limitElements = new List<GraphicElement>();
                    limitElements.AddRange(GlobalDataFilter._data.Get<Slab>());
                    limitElements.AddRange(GlobalDataFilter._data.Get<Platform>());
                    limitElements.AddRange(GlobalDataFilter._data.Get<Step>());
                    // Any entry whose limit height cannot be measured ends the whole check rather
                    // than being skipped.
                    if (!CheckUtils.CheckGraphicElementInLimitHeight(item.Key, idbMeasureValue, RelationOption.LessThan, space, limitElements, out Segment3d limitHeightResult, out GraphicElement clearance))
                    {
                        return checkResult;
                    }

                    // Rounded away from zero to one decimal, e.g. 2149.95 becomes 2150.0, before
                    // it competes for the minimum.
                    var lengthAppxmateAwayFromZero = limitHeightResult.GetLength().RoundAwayFromZero(1);

                    if (DoubleExtend.IsLess(lengthAppxmateAwayFromZero, lenmin))
                    {
                        lenmin = lengthAppxmateAwayFromZero;
                        clearances = new List<GraphicElement>
                        {
                            item.Value,
                            clearance
                        };
                    }
                }

                var opName = eos.Op.Name;
                var result = DoubleExtend.Compare(lenmin, idbMeasureValue, op.Name, 1e-6);
                var resultString = result ? "满足" : "不满足";

                // The operator text is split around the sub-entity's main entity with "的" to build
                // the wording. Both heights are printed through Mm2MString with two decimals.
                var splitEOSOpName = RuleUtils.SplitEOSOpName(opName, eos.SubEntity.GetMainEntity(), "的");
                var eos1 = eos.Entity as EntityRelation;
                checkResult.Description = eos1.Entity + eos1.Relation + splitEOSOpName + "为" + lenmin.Mm2MString(2) + "，" + resultString + op.Name + idbMeasureValue.Mm2MString(2) + "的要求";
                checkResult.Result = result;
                checkResult.RelatedObjects.AddRange(clearances);
            }

            return checkResult;
        }
    }
}
