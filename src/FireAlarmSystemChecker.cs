/*
 * Checks, storey by storey, whether a building has an automatic fire alarm system. A storey counts
 * as having one only when it holds at least one FireAlarm and at least one FireSensor. Match
 * admits a BuildingInformation whose sub-entity is 火灾自动报警系统. Check derives from the operator and
 * the boolean value whether the system is required. It then adds one compliant or violated
 * component per storey, with text saying which of the two device kinds that storey has.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.DesignRule;
    using FENBEVO.IDBCommon;
    using FENBEVO.IDBModel.DataDefinition;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 包含消防报警系统“设置”的规则
    /// </summary>
    public class FireAlarmSystemChecker : EOSOpAVChecker
    {
        /// <summary>
        /// 实体、实体属性之间的关系
        /// </summary>
        public override EOSRelation EntityRelation => new EOSRelation("设置")
        {
            Entities = new List<string> { "建筑" },
            SubEntities = new List<string> { "火灾自动报警系统" }
        };

        #region Protected Methods

        /// <summary>
        /// 是否匹配
        /// </summary>
        ///
        /// <param name="element">检验对象</param>
        /// <param name="eos">实体 - 属性 - 标识符</param>
        /// <param name="av">属性值</param>
        /// <returns>是否匹配</returns>
        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            return element is BuildingInformation && eos.SubEntity.GetMainEntity() == "火灾自动报警系统";
        }

        /// <summary>
        /// 检查
        /// </summary>
        ///
        /// <param name="element">检验对象</param>
        /// <param name="eos">实体 - 属性 - 标识符</param>
        /// <param name="av">属性值</param>
        /// <param name="op">运算符</param>
        /// <param name="options">检验选项</param>
        /// <returns>检验结果</returns>
        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            var result = new CheckResult();
            var isBoolValue = av.Type == "bool";
            var setOpRelation = eos.Op.Name;
            var mainEntity = eos.Entity.GetMainEntity();
            // Expected presence is true when RuleUtils.IsEqualString(op.Name) gives the same truth
            // value as the value being "true"; both true or both false mean the system should be
            // present.
            var isAlarmSystemSet = RuleUtils.IsEqualString(op.Name) == (av.Name == "true"); // 与“应设置”对应的准确值
            if (!(element is BuildingInformation && setOpRelation == "设置" && isBoolValue))
            {
                return result;
            }

            var storeys = StoreyUtils.GetBuildingStoreys();
            if (!storeys.Any())
            {
                // With no storeys the method returns null rather than an empty result, so callers
                // see two different outcomes here.
                return null;
            }

            var fireAlarms = GlobalDataFilter._data.Get<FireAlarm>();
            var fireSensors = GlobalDataFilter._data.Get<FireSensor>();
            // Lookups keyed by StoreyId let each storey test for alarms and sensors without
            // rescanning the lists.
            var storeyAlarmDict = fireAlarms.ToLookup(x => x.StoreyId);
            var storeyAlarmSensor = fireSensors.ToLookup(x => x.StoreyId);
            foreach (var storey in storeys)
            {
                var desc = new Description($"{mainEntity}中的{storey.StoreyName}", false);
                // 是否有报警器
                var desc1 = storeyAlarmDict.Contains(storey.Id) ? "有" : "未";
                desc.Append($"{desc1}设置火灾报警器，", "");
                // 是否有探测器
                var desc2 = storeyAlarmSensor.Contains(storey.Id) ? "有" : "未";
                desc.Append($"{desc2}设置火灾探测器", "");
                // 实际设置情况与要求比较
                var physicsResult = storeyAlarmDict.Contains(storey.Id) && storeyAlarmSensor.Contains(storey.Id);
                var expectedResult = physicsResult == isAlarmSystemSet;
                var component = IssueModelUtils.GetComponent(expectedResult ? ComponentResult.Compliant : ComponentResult.Violated, storey, desc, null, null);
                result.Components.Add(component);
            }
            return result;
        }

        #endregion Protected Methods
    }
}
