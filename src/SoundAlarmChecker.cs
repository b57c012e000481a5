/*
 * Checks whether a fire alarm has a voice prompt function or a voice synchronizer, for rules of
 * the form entity "设置" sub-entity with a bool value. Check reads the matching flag on the
 * FireAlarm and writes a sentence saying whether the feature is present. It passes when that flag
 * equals the expected presence.
 */
using System;
using System.Collections.Generic;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class SoundAlarmChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => new EOSRelation("设置")
        {
            Entities = new List<string> {"火灾声警报器"},
            SubEntities = new List<string> {"语音提示功能", "语音同步器"},
        };


        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            var subEntities = new List<string> {"语音提示功能", "语音同步器"};
            return element is FireAlarm && eos.Op.Name == "设置" && subEntities.Contains(eos.SubEntity.GetMainEntity());
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            var res = new CheckResult();
            var alarm = element as FireAlarm;
            if (alarm != null)
            {
                var isBool = av.Type == "bool"; // 判断属性值是否为bool类型
                // Presence is expected when RuleUtils.IsEqualString(op.Name) agrees with the value
                // being "true". For example, an equality operator with value "false" expects the
                // feature to be absent.
                var isExpect = (RuleUtils.IsEqualString(op.Name) == (av.Name == "true"));
                var subEntity = eos.SubEntity.GetMainEntity();
                // A value that is not bool leaves the result with no Description and no Result.
                if (isBool)
                {
                    var hasfunction = false;
                    // A sub-entity matching neither name leaves hasfunction false.
                    if (subEntity == "语音提示功能")
                    {
                        hasfunction = alarm.CanVoicePrompt;
                    }
                    else if (subEntity == "语音同步器")
                    {
                        hasfunction = alarm.HasVoiceSynchronizer;
                    }

                    var t1 = hasfunction ? "有" : "没有";
                    res.Description = eos.Entity.GetMainEntity() + t1 + eos.Op.Name + subEntity;
                    res.Result = (hasfunction == isExpect);
                    return res;
                }
            }

            return res;
        }
    }
}
