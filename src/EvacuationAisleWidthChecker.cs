/*
 * Checks the clear width of distribution spaces against a length rule. Match admits only a
 * distribution space with the attribute 净宽度. Check parses the rule value and converts it to the
 * default length unit. It then asks CheckUtils.CheckAisleWidth for the smallest width in a
 * SpaceGraph built around the space, using every Door in the global data. Finally it converts that
 * width back into the rule's own unit and compares it by the rule's operator. A parse or
 * conversion failure ends Check with a fresh, unfilled CheckResult.
 */
namespace FENBEVO.IDBAlgorithm
{
    using System;
    using System.Collections.Generic;
    using FENBEVO.DesignRule;
    using FENBEVO.IDBCommon;
    using FENBEVO.IDBModel.DataDefinition;
    using FENBEVO.IDBModel.MeasureUnits;

    /// <summary>
    /// 包含“疏散走道的净宽度”的规则
    /// </summary>
    public class EvacuationAisleWidthChecker : EAOpAVChecker
    {
        #region Public Properties

        /// <summary>
        /// 构件实体
        /// </summary>
        public override List<string> Entities { get; } = new List<string> { "走道", "过道" };

        /// <summary>
        /// 属性
        /// </summary>
        public override List<string> Attributes { get; } = new List<string> { "净宽度" };

        /// <summary>
        /// 父类型
        /// </summary>
        public override Type ParentType => typeof(Space);

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// 是否匹配
        /// </summary>
        ///
        /// <param name="element">检验对象</param>
        /// <param name="ea">实体属性</param>
        /// <param name="av">属性值</param>
        /// <returns>是否匹配</returns>
        protected override bool Match(object element, EntityAttribute ea, AttributeValue av)
        {
            return SpaceUtils.IsGivenSpace(element, SpaceCategory.DistributionSpace) && ea.Attribute == "净宽度";
        }

        /// <summary>
        /// 检查
        /// </summary>
        ///
        /// <param name="element">检验对象</param>
        /// <param name="ea">实体属性</param>
        /// <param name="av">属性值</param>
        /// <param name="op">运算符</param>
        /// <param name="options">检验选项</param>
        /// <returns>检验结果</returns>
        protected override CheckResult Check(object element, EntityAttribute ea, AttributeValue av, Op op, CheckOptions options)
        {
            var result = new CheckResult();
            if (!SpaceUtils.IsGivenSpace(element, SpaceCategory.DistributionSpace, out var distributionSpace))
            {
                return result;
            }
            // Number and unit are joined into one text so the parser reads a single length; for
            // example, Name "1.4" and Unit "m" become "1.4m".
            if (!TextValueParser.Instance.TryParse(av.Name + av.Unit, MeasureType.Length, out var measureValue))
            {
                return result;
            }
            var unitDefault = MeasureUnitUtils.GetDefaultUnit(MeasureType.Length);
            if (!measureValue.Convert(unitDefault, out var avValue))
            {
                return result;
            }
            // The rule's number and unit are kept as written so that the comparison and the
            // description use them; avValue, in the default unit, is only what CheckAisleWidth
            // receives.
            var radio = measureValue.Value;
            var unit = measureValue.Unit;
            var graph = new SpaceGraph(distributionSpace, 1);
            var doors = GlobalDataFilter._data.Get<Door>();
            // Only a failed check that also reports a width of zero stops here; a failed check
            // with a nonzero width is still compared and reported.
            if (!CheckUtils.CheckAisleWidth(graph, avValue, doors, out var minWidth, out var annotation) &&
                minWidth.IsEqual(0, 1e-6))
            {
                return result;
            }
            // The measured width comes back in the default unit and is converted into the rule's
            // unit, so it can be compared directly with radio.
            if (!MeasureValue.Convert(unitDefault, minWidth, unit, out var minWidthUnit))
            {
                return result;
            }
            var isEqual = minWidthUnit.Compare(radio, op.Name, 1e-6);
            var desc1 = isEqual ? "满足" : "不满足";
            var description = $"{ea.Entity}的{ea.Attribute}为{minWidthUnit:0.##}{unit.EN}，{desc1}{op.Name}{radio}{unit.EN}的要求";
            // Components are attached only when the options ask for them; Result and Description
            // are set either way.
            if (options.NeedComponent)
            {
                var reuslt = ComponentResult.Compliant;
                if (!isEqual)
                {
                    reuslt = ComponentResult.Violated;
                }

                var component = IssueModelUtils.GetComponent(reuslt, distributionSpace, description, null, annotation);
                result.Components.Add(component);
            }

            result.Result = isEqual;
            result.Description = description;
            return result;
        }

        #endregion Protected Methods
    }
}
