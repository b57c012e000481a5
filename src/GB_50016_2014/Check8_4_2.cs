/*
 * Checks fire alarm provision storey by storey for high-rise residences, choosing rules by
 * building height, and returns null for any other building. Above 100, each storey needs both an
 * alarm and a sensor. Above 54, that pair is checked in public areas and each private suite on the
 * storey needs a sensor. Otherwise public areas are checked, with mandatory wording when
 * sprinklers sit in public areas. Every storey is also checked for a voice alarm or emergency
 * broadcast in public areas. CheckFireAlarmSystemIsInPublicArea narrows the device lists to public
 * areas, and SetFireAlarmSystemIssueDic writes the pass or fail component.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.4.2")]
    public class Check8_4_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();
            var buildingInfo = _data.GetDefaultBuildingInfo();
            if (!buildingInfo.CheckOneHighCivilResidence() && !buildingInfo.CheckTwoHighCivilResidence())
                return null;
            // height is read once, so every storey falls into the same tier below; for example,
            // 120 takes the first branch, 80 the second and 40 the third.
            double height = buildingInfo.GetBuildingHeight();
            var fireAlarms = _data.Get<FireAlarm>();
            var fireSensors = _data.Get<FireSensor>();
            var sprinklers = _data.Get<Sprinkler>();
            var storeys = StoreyUtils.GetBuildingStoreys();
            var suiteTypes=_data.GetSpaces(SpaceCategory.PrivateSuiteType);
            int compareHeight1 = 100;
            int compareHeight2 = 54;
            string seted = "0";//1表示设置不规范，0表示设置是规范
            // Base text built from the height via UnitUtils.ToMString; each branch extends it with
            // the storey name.
            string compoDes=UnitUtils.ToMString(height)+"的住宅建筑中的";

            Description controlType1 = new Description("建筑高度大于100m的住宅建筑，应设置火灾自动报警系统", false);

            Description controlType2 = new Description("建筑高度大于54m但不大于100m的住宅建筑，其公共部位应设置火灾自动报警系统", false);
            Description controlType3 = new Description("建筑高度大于54m但不大于100m的住宅建筑，套内宜设置火灾探测器", false);
            Description controlType4 = new Description("建筑高度不大于54m的高层住宅建筑，其公共部位宜设置火灾自动报警系统", false);
            Description controlType5 = new Description("建筑高度不大于54m的高层住宅建筑，当设置需联动控制的消防设施时，公共部位应设置火灾自动报警系统", false);
            Description controlType6 = new Description("高层住宅建筑的公共部位应设置具有语音功能的火灾声警报装置或应急广播", false);


            foreach (var storey in storeys)
            {
                // These per-storey lists are filtered once and reused by both the tier check and
                // the voice check at the end of the loop.
                var firealarms_order = fireAlarms.FindAll(a => a.IsOnStorey(storey));
                var firesensors_order = fireSensors.FindAll(a => a.IsOnStorey(storey));
                
                if (DoubleExtend.IsGreater(height,compareHeight1))
                {
                    var hasFirealarm = firealarms_order.Any();
                    var hasFiresensor = firesensors_order.Any();
                    Description compoDes1 = new Description(compoDes + storey.StoreyName, true);
                    // In this tier, being on the storey is enough; no public-area test is applied,
                    // and the case id is seted, still "0".
                    SetFireAlarmSystemIssueDic(hasFirealarm, hasFiresensor, storey, compoDes1, controlType1, seted, ref issue);
                }
                else if (DoubleExtend.IsGreater(height,compareHeight2))
                {
                    Description compoDes1 = new Description(compoDes + storey.StoreyName + "的公共部位内", true);
                    CheckFireAlarmSystemIsInPublicArea(firealarms_order, firesensors_order, storey, compoDes1, controlType2, seted, ref issue);

                    // Each private suite on the storey yields its own component, which passes only
                    // when a sensor on the storey lies in that suite; all of them share case id
                    // "1" and controlType3.
                    var rooms_order = suiteTypes.FindAll(a => a.IsOnStorey(storey));
                    foreach (var room in rooms_order)
                    {
                        Description compoDes3=new Description(compoDes+ storey.StoreyName + "的" + room.Name + "内",true);
                        var hasFiresensor = firesensors_order.Any(s => s.IsInSpace(room, true));
                        var hasFireSensor = hasFiresensor == true ? "有" : "未";
                        compoDes3.Append(hasFireSensor + "设置火灾探测器","");
                        var componentResult = hasFiresensor == true ? ComponentResult.Pass : ComponentResult.NotPass;
                        var suiteNegation=hasFiresensor==true?"":"不";
                        compoDes3.Append(suiteNegation+ "满足要求", Separator.AndWithCommaLogical);

                        var component = IssueModelUtils.GetComponent(componentResult, room, compoDes3);

                        issue.AddComponent(new IssueCaseInfo("1"
                                                   , controlType3 //条文整改项
                                           , LegendId.None, ViewType.ThreeView), component); //构件信息
                    }
                }
                else 
                {
                    string publicAreaDes = compoDes + storey.StoreyName + "的公共部位内";
                    Description controlType = controlType4;
                    // seted is reset on each pass through this branch: "1" with the advisory
                    // wording, or "0" with controlType5 when IsLinkageControlFireEquipments finds
                    // a sprinkler in a public area of the storey.
                    seted = "1";
                    if (IsLinkageControlFireEquipments(sprinklers, storey))
                    {
                        seted = "0";
                        controlType = controlType5;
                        publicAreaDes = "当设置需联动控制的消防设施时，" + publicAreaDes;
                    }
                    Description compoDes1 = new Description(publicAreaDes, true);
                    CheckFireAlarmSystemIsInPublicArea(firealarms_order, firesensors_order, storey, compoDes1, controlType, seted, ref issue);
                }
                // This voice check runs for every storey, whatever the height tier. It passes when
                // a voice-capable alarm or an emergency broadcast on the storey lies in a public
                // area, and its case id is always "0".
                var firealarms_voice = firealarms_order.FindAll(a => IsVoiceFunction(a));
                var broadcast_order = _data.Get<Broadcast>().FindAll(b => b.BroadcastType == BroadcastType.EmergencyBroadcast && b.IsOnStorey(storey));
                var hasFirealarmVoice = firealarms_voice.Any(f => SuiteTypeUtils.IsInPublicArea(f));
                var hasBroadcast = broadcast_order.Any(f => SuiteTypeUtils.IsInPublicArea(f));
                Description compoDes2 = new Description("高层住宅建筑" + storey.StoreyName + "的公共部位内应设置具有语音功能的火灾声警报装置或应急广播", true);
                var flag2 = hasFirealarmVoice || hasBroadcast;
                var componentResult4 = flag2 == true ? ComponentResult.Pass : ComponentResult.NotPass;
                var voiceNegation = flag2 == true ? "" : "不";
                compoDes2.Append(voiceNegation + "满足要求", Separator.AndWithCommaLogical);
                var component2 = IssueModelUtils.GetComponent(componentResult4, storey, compoDes2);
                issue.AddComponent(new IssueCaseInfo("0"
                                               , controlType6 //条文整改项
                                       , LegendId.None, ViewType.ThreeView), component2); //构件信息

            }
            return new IssueModel(issue);
        }

        private bool IsVoiceFunction(FireAlarm firealarm)
        {
            // An alarm counts as voice-capable only when both CanVoicePrompt and
            // HasVoiceSynchronizer are true.
            return firealarm.CanVoicePrompt&&firealarm.HasVoiceSynchronizer;
        }

        /// <summary>
        /// 判断同一楼层的灭火系统是否是联动控制灭火系统
        /// </summary>
        /// <param name="sprinklers"></param>
        /// <param name="storey"></param>
        /// <returns></returns>
        private bool IsLinkageControlFireEquipments(List<Sprinkler> sprinklers, Storey storey)
        {
            // Any sprinkler on the storey that lies in a public area is taken as
            // linkage-controlled equipment; sprinklers elsewhere on the storey are ignored.
            return sprinklers.Any(a => a.IsOnStorey(storey) && SuiteTypeUtils.IsInPublicArea(a));
        }

        /// <summary>
        /// 检查报警器和探测器是否不满足规范的要求
        /// </summary>
        /// <param name="fireAlarms"></param>
        /// <param name="fireSensors"></param>
        /// <param name="storey"></param>
        private void CheckFireAlarmSystemIsInPublicArea(List<FireAlarm> fireAlarms, List<FireSensor> fireSensors, Storey storey, Description compoDes2_1, Description issueDes2_1, string issueLevel, ref IssueDic issueDic)
        {
            // Only public-area devices count, so an alarm that is not in a public area leaves
            // hasFirealarm false.
            var hasFirealarm = fireAlarms.Any(a => SuiteTypeUtils.IsInPublicArea(a));
            var hasFiresensor = fireSensors.Any(a => SuiteTypeUtils.IsInPublicArea(a));

            // compoDes2_1 becomes the component text and issueDes2_1 the rectification item, and
            // issueLevel is passed through as the case id.
            SetFireAlarmSystemIssueDic(hasFirealarm, hasFiresensor, storey, compoDes2_1, issueDes2_1, issueLevel, ref issueDic);
        }

        /// <summary>
        /// 设置公共区域火灾报警系统检测
        /// </summary>
        /// <param name="hasFirealarm"></param>
        /// <param name="hasFiresensor"></param>
        /// <param name="obj"></param>
        /// <param name="compoDes"></param>
        /// <param name="issueDes"></param>
        /// <param name="issueLevel"></param>
        /// <param name="issueDic"></param>
        private void SetFireAlarmSystemIssueDic(bool hasFirealarm, bool hasFiresensor, IDBObject obj, Description compoDes, Description issueDes, string issueLevel, ref IssueDic issueDic)
        {
            var hasFireAlarm = hasFirealarm == true ? "有" : "未";
            // Separator.None is used while compoDes does not yet pass IsValid, and
            // AndWithCommaLogical once it does.
            compoDes.Append(hasFireAlarm + "设置火灾报警器", compoDes.IsValid() ? Separator.AndWithCommaLogical : Separator.None);
            var hasFireSensor = hasFiresensor == true ? "有" : "未";
            compoDes.Append(hasFireSensor + "设置火灾探测器", compoDes.IsValid() ? Separator.AndWithCommaLogical : Separator.None);
            // Both devices are required; for example, an alarm without a sensor gives "alarm set,
            // no sensor set, does not meet requirements" and NotPass.
            var flag = hasFirealarm == true && hasFiresensor == true;
            var componentResult = flag == true ? ComponentResult.Pass : ComponentResult.NotPass;
            var negation = flag == true ? "" : "不";
            compoDes.Append(negation + "满足要求", Separator.AndWithCommaLogical);
            var component = IssueModelUtils.GetComponent(componentResult, obj, compoDes);
            // Passing and failing components are both added, so the component result, not presence
            // in issueDic, tells them apart.
            issueDic.AddComponent(new IssueCaseInfo(issueLevel, issueDes, LegendId.None, ViewType.ThreeView), component);
        }
    }
}
