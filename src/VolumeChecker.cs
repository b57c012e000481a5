/*
 * Checks the building's total volume against a numeric limit in a design rule. Match accepts only
 * a BuildingInformation element whose rule attribute is "体积" with a "number" value. Check parses
 * that value, converts it through the rule's volume unit, compares the volume from
 * CheckUtils.GetVolume under the rule operator, and records a description plus, on failure, an
 * annotated component.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.DesignRule;
    using FENBEVO.IDBCommon;
    using FENBEVO.IDBModel.DataDefinition;
    using FENBEVO.IDBModel.MeasureUnits;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 建筑体积检查
    /// </summary>
    public class VolumeChecker : EAOpAVChecker
    {
        /// <summary>
        /// 父实体类型
        /// </summary>
        public override Type ParentType
        {
            get { return typeof(BuildingInformation); }
        }

        /// <summary>
        /// 实体名称
        /// </summary>
        public override List<string> Entities { get; } = new List<string>() { "建筑" };

        /// <summary>
        /// 属性名称
        /// </summary>
        public override List<string> Attributes { get; } = new List<string>() { "体积" };

        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            // All three conditions must hold. Another attribute name or a non-number value type
            // leaves the element to other checkers.
            return element is BuildingInformation && ea.Attribute == "体积" && av.Type == "number";
        }

        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            // A value that does not parse, an unknown unit, a failed conversion or an unavailable
            // volume all return the bare CheckResult. Result is not set and there is no
            // description.
            if (!double.TryParse(av.Name, out double value))
            {
                return result;
            }
            MeasureUnit unit = MeasureUnitFactory.GetUnit(MeasureType.Volume, av.Unit);
            if (unit is null || !MeasureValue.Convert(unit, value, 1, out double standard))
            {
                return result;
            }
            double? volume = CheckUtils.GetVolume();
            if (!volume.HasValue)
            {
                return result;
            }
            // The comparison operator comes from op.Name, and 0.001 is passed as the tolerance.
            bool passed = DoubleExtend.Compare(volume.Value, standard, op.Name, 0.001);
            string satisfy = passed ? "满足" : "不满足";
            // The format "0.##" keeps at most two decimals and drops trailing zeros. For example,
            // a volume of 1234.567 prints as 1234.57 and a limit of 1000 prints as 1000.
            result.Description = string.Format("{0}的{1}为{2:0.##}m3，{3}{4}{5:0.##}m3的要求", ea.Entity, ea.Attribute, volume.Value, satisfy, op.Name, standard);
            // An annotation is requested only when the check failed. A component is added only
            // when that annotation is non-null, so passing checks never add components.
            if (options.NeedComponent)
            {
                IssueAnnotation annotation = null;
                if (!passed)
                {
                    annotation = AnnotationUtils.GetAnnotation(element, ea, av);
                }
                if (annotation != null)
                {
                    Component component = IssueModelUtils.GetComponent(passed ? ComponentResult.Pass : ComponentResult.Fail, element as IDBObject, result.Description, null, annotation);
                    result.Components.Add(component);
                }
            }
            result.Result = passed;
            return result;
        }
    }
}
