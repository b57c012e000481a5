/*
 * Checks every slope of a road area against a numeric slope limit, written with or without a
 * percent sign. Match keys on entity and attribute names only, not on the element type. Check
 * strips the percent sign and requires the owning LandBlock and at least one entrance of that
 * block at least 4 wide (IsFireLane). It then compares each RoadSlope value with the limit. Each
 * failing slope becomes its own error component, built by the local GetComponent with a cloud
 * annotation.
 */
using System;
using System.Collections.Generic;
using FENBEVO.DesignRule;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 车道，坡度，消防车道
    /// </summary>
    public class RoadSlopeChecker : EAOpAVChecker
    {
        public override List<string> Entities { get; } = new List<string> {"车道", "道路", "消防车道"};

        public override List<string> Attributes { get; } = new List<string> {"坡度"};

        public override Type ParentType => typeof(LandBlockRoadArea);

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            var entitys = new List<string> {"车道", "道路", "消防车道"};
            var attributes = new List<string> {"坡度"};
            return av.Type == "number" && entitys.Contains(ea.Entity) && attributes.Contains(ea.Attribute);
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op,
            CheckOptions options)
        {
            var res = new CheckResult();
            var road = element as LandBlockRoadArea;
            if (road != null)
            {
                // Block lookup by LandBlockId; a null block ends the check further down.
                var block = GlobalDataFilter._data.Get<LandBlock>().Find(c => c.Id == road.LandBlockId);
                // Number and unit are joined so a percent sign, full- or half-width, written in
                // either one is found; for example Name "8" and Unit "％" become "8", keeping "％"
                // as the unit sign.
                var avName = $"{av.Name}{av.Unit}";
                var unitSign = av.Unit;
                // The full-width sign is tested first. If both signs appear, only the full-width
                // one is removed, so parsing fails and the empty result is returned.
                if (avName.Contains("％"))
                {
                    avName = avName.Replace("％", "");
                    unitSign = "％";
                }
                else if (avName.Contains("%"))
                {
                    avName = avName.Replace("%", "");
                    unitSign = "%";
                }

                double value;
                var isParseSuccess = double.TryParse(avName, out value);
                var fireLane = IsFireLane(road);
                // The slope rule is applied only when the block has a wide enough entrance.
                // Otherwise, and on a bad number or missing block, the result is returned with no
                // Result set.
                if (!isParseSuccess || block == null || !fireLane)
                {
                    return res;
                }

                var allMatch = true;
                foreach (var slope in road.GetSlopes())
                {
                    // The parsed number is used as is, with no unit conversion, against
                    // slope.Value.
                    var isMatch = slope.Value.Compare(value, op.Name);
                    var flag = isMatch ? "满足" : "不满足";
                    IssueAnnotation annotation = null;
                    if (!isMatch)
                    {
                        // Description is overwritten for each failing slope, so the result keeps
                        // the text of the last failing one while each component keeps its own.
                        res.Description =
                            $"{ea.Entity}的{ea.Attribute}为{slope.Value:0.##}{unitSign}，{flag}{op.Name}{value:0.##}{unitSign}的要求";
                        var componentResult = ComponentResult.Error;
                        annotation = AnnotationUtils.GetCloudAnnotation(slope, 4.0);
                        var component = GetComponent(componentResult, slope, res.Description, annotation);
                        res.Components.Add(component);
                    }

                    // Result is set on each slope and stays false once any slope has failed,
                    // while every failing slope still adds a component; with no slopes Result is
                    // never set.
                    allMatch = allMatch && isMatch;
                    res.Result = allMatch;
                }
            }

            return res;
        }

        /// <summary>
        /// Builds a component for one slope, or returns null when there is no description. The Name
        /// shows the value rounded to two places with a half-width percent sign, e.g. 8.126 gives
        /// "坡度8.13%". An annotation is attached only when it reports itself valid.
        /// </summary>
        private static Component GetComponent
        (ComponentResult result, RoadSlope mainObject, string componentDesc, IssueAnnotation annotation = null)
        {
            if (string.IsNullOrEmpty(componentDesc))
            {
                return null;
            }

            var slop = UnitUtils.RoundAwayFromZero(mainObject.Value, 2);

            return new Component
            {
                Id = mainObject.Id.ToString(),
                ViewableId = mainObject.DbId.ToString(),
                Guid = Guid.NewGuid().ToString(),
                UserLabel = "坡度",
                Description = componentDesc,
                Name = $"坡度{slop}%",
                Annotation = annotation != null && annotation.IsVaild() ? annotation : null,
                Type = ComponentType.Object,
                Result = result
            };
        }

        /// <summary>
        /// 道路所在地块是否有宽度不小于minWidth的出入口
        /// </summary>
        private bool IsFireLane(LandBlockRoadArea road, double minWidth = 4.0)
        {
            var res = false;
            // A road with no LandBlockId is never a fire lane. Otherwise, any entrance of the same
            // block whose Width is not less than minWidth (4.0 by default) makes it one.
            if (road.LandBlockId != null)
            {
                res = GlobalDataFilter._data.Get<LandBlockEntrance>().Where(c => c.LandBlockId == road.LandBlockId && c.Width.IsNotLess(minWidth)).Any();
            }
            return res;
        }
    }
}
