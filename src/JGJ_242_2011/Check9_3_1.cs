/*
 * Produces informational entries and takes no measurements. Each lightning-type lighting placed in
 * a water tank space, and each storey that has a formwork outline, is attached to fixed
 * descriptions under two residence rule texts. Lightings are matched to water tanks by RoomId.
 * Formwork outlines are first collected per storey, so each storey is handled once. No
 * building-type test is made; the residence kind is only set on each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.JGJ_242_2011
{
    [ClauseIndex(Number = "JGJ 242-2011-9.3.1")]
    public class Check9_3_1 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic dic = new IssueDic();

            string qualityCondition1 = "13.0m以上建筑物高度符合《建筑设计防火规范》GB 50016-2014";
            Description qualilyQualification1 = new Description(qualityCondition1);

            string qualityCondition2 = "建筑防雷应设置保护接地与电气装置等电位联结";
            Description qualilyQualification2 = new Description(qualityCondition2);
            List<Lighting> lights = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.Thunder);
            // A single variable is reused for every component; each component takes the
            // description created just before it.
            Description description = null;
            foreach (Lighting l in lights)
            {
                // The water tank spaces are fetched again for every lighting; a lighting whose
                // RoomId is not a water tank's Id is skipped.
                Space targerRoom = _data.GetSpaces(SpaceCategory.WaterTank).FirstOrDefault(s => s.Id == l.RoomId);
                if (targerRoom == null)
                {
                    continue;
                }

                description = new Description("避雷带和屋顶防雷设施使用金属屋面板");
                Component equipment = IssueModelUtils.GetComponent(targerRoom, description);
                // Cases here are keyed by ApplicableKind.Residence rather than by a string id.
                dic.AddComponent(new IssueCaseInfo(ApplicableKind.Residence, qualilyQualification1,
                    LegendId.NA, ViewType.BIM), equipment);
            }

            // Holds at most one outline per storey id; storeys without an entry are skipped below.
            Dictionary<long, JArray> storeyId2FormworkConstruction = new Dictionary<long, JArray>();
            List<FormworkConstruction> formworkConstructions = _data.Get<FormworkConstruction>();
            foreach (FormworkConstruction formworkConstruction in formworkConstructions)
            {
                if (formworkConstruction.StoreyId.HasValue)
                {
                    // Several formwork constructions may share a storey; a non-null outline is kept
                    // for that storey.
                    storeyId2FormworkConstruction[formworkConstruction.StoreyId.Value] =
                        formworkConstruction.Outline ?? storeyId2FormworkConstruction.GetValue(formworkConstruction.StoreyId.Value, null);
                }
            }

            List<Storey> storeys = _data.Get<Storey>();
            foreach (Storey s in storeys)
            {
                JArray formworkConstruction = storeyId2FormworkConstruction.GetValue(s.Id, null);
                // Only the presence of an outline matters; its contents are not read.
                if (formworkConstruction != null)
                {
                    // The five components all refer to the storey itself and differ only in
                    // description and legend.
                    description = new Description("总等电位连接敷设在楼层板下部室内，位置图示如下：");
                    Component reinforcement = IssueModelUtils.GetComponent(s, description);
                    dic.AddComponent(new IssueCaseInfo(ApplicableKind.Residence, qualilyQualification2,
                        LegendId.NA, ViewType.BIM), reinforcement);

                    description = new Description("卫生间内等电位联结的连接线大样图如下：");
                    Component equipment = IssueModelUtils.GetComponent(s, description);
                    dic.AddComponent(new IssueCaseInfo(ApplicableKind.Residence, qualilyQualification2,
                        LegendId.DistributionBox, ViewType.BIM), equipment);

                    description = new Description("机房内等电位联结的连接线大样图如下：");
                    Component equipment2 = IssueModelUtils.GetComponent(s, description);
                    dic.AddComponent(new IssueCaseInfo(ApplicableKind.Residence, qualilyQualification2,
                        LegendId.DistributionBox, ViewType.BIM), equipment2);

                    description = new Description("本章中的小尺寸电源插座的接地线位置图示如下：");
                    Component socket = IssueModelUtils.GetComponent(s, description);
                    dic.AddComponent(new IssueCaseInfo(ApplicableKind.Residence, qualilyQualification2,
                        LegendId.sjj, ViewType.BIM), socket);

                    description = new Description("本章中的照明灯具安装位置图示如下：");
                    Component lighting = IssueModelUtils.GetComponent(s, description);
                    dic.AddComponent(new IssueCaseInfo(ApplicableKind.Residence, qualilyQualification2,
                        LegendId.InternalLight, ViewType.BIM), lighting);
                }
            }
            return new IssueModel(dic);
        }
    }
}
