/*
 * Checks the area of a road turnaround against a rule value that may be a single number or a
 * product such as "12×12". TryGetArea turns the value into one area. NormalizeAreaUnit turns a
 * unit like "m×m" into "m2" for the area unit factory. Check converts the area into the default
 * area scale before comparing. The description shows the measured area as the side of an equal
 * square, and a component is added only when the options ask for one.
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
    /// 回车道、回车场
    /// Rule(回车场，面积，12m×12m)
    /// </summary>
    public class TurnaroundChecker : EAOpAVChecker
    {
        /// <summary>
        /// Accepted separators between the two sides: Latin x, X and the multiplication sign.
        /// </summary>
        private static readonly char[] Seps = {'x', 'X', '×'};
        public override List<string> Entities { get; } = new List<string> {"回车道", "回车场"};

        public override List<string> Attributes { get; } = new List<string> {"面积"};

        public override Type ParentType => typeof(RoadTurnaround);

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            var attributes = new List<string> {"面积"};
            return av.Type == "number" && element is RoadTurnaround && attributes.Contains(ea.Attribute);
        }

        /// <summary>
        /// Splits on the separators and drops empty parts. "144" gives 144, "12×12" gives 144, and
        /// "12×" leaves one part, 12. Three or more parts fail with area 0.
        /// </summary>
        private static bool TryGetArea(string valName, out double area)
        {
            var strList = valName.Split(Seps, StringSplitOptions.RemoveEmptyEntries);
            if (strList.Length == 1)
            {
                return double.TryParse(strList[0], out area);
            }

            if (strList.Length == 2)
            {
                var height = 0.0;
                // A failed parse still writes the product into area, but the false return makes
                // Check stop.
                var  isParse = double.TryParse(strList[0], out  var length) && double.TryParse(strList[1], out  height);
                area = length * height;
                return isParse;
            }

            area = 0;
            return false;
        }

        private static string NormalizeAreaUnit(string unit)
        {
            // Null or empty units are returned unchanged and left to the unit factory.
            if (string.IsNullOrEmpty(unit))
            {
                return unit;
            }

            //2021-06-22：回车场有几个默认选项（12m × 12m等），改为下拉框后会导致单位获取错误，需将单位归一化为xx²（原来是由单位解析的公式从而获取xx²）
            var units = unit.Split(Seps, StringSplitOptions.RemoveEmptyEntries);
            // Only the first part is kept, so "m×m" gives "m2"; a plain unit such as "m2" is
            // returned as is.
            if (units.Length == 2)
            {
                return units[0] + "2";
            }

            return unit;
        }

        protected override CheckResult Check
        (object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            var res = new CheckResult();
            var turnaround = element as RoadTurnaround;
            if (turnaround != null)
            {
                // A failed parse or a negative expected or actual area ends the check with no
                // Result.
                if (!TryGetArea(av.Name, out double expectArea) || expectArea.IsLess(0) || turnaround.Area.IsLess(0))
                {
                    return res;
                }

                var unit = NormalizeAreaUnit(av.Unit);
                var mu = MeasureUnitFactory.GetUnit(MeasureType.Area, unit);
                //将属性值归一化到默认单位
                double originArea;
                if (mu == null || !MeasureValue.Convert(mu, expectArea, (int) UnitDecimalArea.DecimalMillimeter,
                    out originArea))
                {
                    return res;
                }

                var isMatch = turnaround.Area.Compare(originArea, op.Name);
                // Dividing by 1,000,000 takes the millimetre-scale area to square metres. For
                // example, 144,000,000 gives 144 and a side of 12.
                var areaInSquareMetres = turnaround.Area / 1000000.0;
                var side = Math.Sqrt(areaInSquareMetres);
                var sideStr = side.ToString("0.##");
                var areaStr = $"{sideStr}×{sideStr}={areaInSquareMetres:0.##}";
                var flag = isMatch ? "满足" : "不满足";
                // The rule value is echoed as written, e.g. "12×12" with its unit, not as the
                // converted number.
                var attrVal = av.Name + av.Unit;
                res.Description = $"{ea.Entity}的{ea.Attribute}为{areaStr}㎡，{flag}{op.Name}{attrVal}的要求";
                // When components are requested, one is added for both pass and failure, and only
                // a failure carries an annotation.
                if (options.NeedComponent)
                {
                    var result = ComponentResult.Pass;
                    IssueAnnotation annotation = null;
                    if (!isMatch)
                    {
                        result = ComponentResult.Error;
                        var tagStr = $"{ea.Entity}的{ea.Attribute} = {sideStr}m×{sideStr}m";
                        annotation = AnnotationUtils.GetAreaAnnotation(turnaround, tagStr);
                    }

                    var component =
                        IssueModelUtils.GetComponent(result, turnaround, res.Description, null, annotation);
                    res.Components.Add(component);
                }

                res.Result = isMatch;
            }

            return res;
        }
    }
}
