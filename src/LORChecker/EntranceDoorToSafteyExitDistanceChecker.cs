/*
 * Checks the distance from an entrance door (户门) to the nearest safety exit (安全出口) on the same
 * storey. Check parses the required length and builds the door storey's graph. It then asks
 * FindClosestSafetyExit for an evacuation path that starts at the door's vertex point and ends at
 * one of that storey's exits. The path distance is compared with the requirement using the rule
 * operator and reported with the start and end component ids.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.MeasureUnits;

using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm.LORChecker
{
    public class EntranceDoorToSafteyExitDistanceChecker : EOSOpAVChecker
    {
        /// <summary>
        /// The relation declares the "至..的距离" operator with 户门 as entity and 安全出口 as sub-entity;
        /// Match tests the same operator and sub-entity on the EOS it receives.
        /// </summary>
        public override EOSRelation EntityRelation => new EOSRelation("至..的距离")
        {
            Entities = new List<string>
            {
                 "户门"
            },
            SubEntities = new List<string>
            {
                 "安全出口"
            }
        };
        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            return element is FENBEVO.IDBModel.DataDefinition.Door && eos.SubEntity.GetMainEntity() == "安全出口" && eos.Op.Name == "至..的距离";
        }
        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult checkResult = new CheckResult();
            var sMeasureValue = av.Name + av.Unit;
            // On parse failure the freshly built result is returned without Result or Description
            // being set.
            if (!TextValueParser.Instance.TryParse(sMeasureValue, MeasureType.Length, 1, out double idbMeasureValue))
            {
                return checkResult;
            }
            var mainEntity = eos.Entity.GetMainEntity();
            if (element is FENBEVO.IDBModel.DataDefinition.Door door)                //户门
            {
                var doorStorey = door.GetStorey();
                var doorGraph = ModelGraph.GetStoreyGraph(doorStorey);
                // Exits are filtered to the door's storey, so exits on other storeys are never
                // candidates for the path search.
                var exits = CheckUtils.GetSafetyExits(false).FindAll(o => o.IsOnStorey(doorStorey));
                var findShortestEvacuationPath = new FindClosestSafetyExit(doorGraph, door, exits);
                var evacuationPath = findShortestEvacuationPath.GetEvacuationPath(DoorLocation.VertexPoint);
                if (evacuationPath.HasValue)
                {
                    var dis = evacuationPath.Value.GetDistance(EvacuationPath.DistanceType.Tap);     //除去梯段的宽度
                    checkResult.Result = DoubleExtend.Compare(dis, idbMeasureValue, op.Name, 1e-6);
                    checkResult.Description = mainEntity + evacuationPath.Value.StartGraphicElement.GetComponentId()  + "到安全出口" + evacuationPath.Value.EndGraphicElement.GetComponentId()+ "的距离为" + dis.ToMString() + "，" + (checkResult.Result ? "满足" : "不满足") + op.Name + sMeasureValue + "的要求";
                }
                else
                {
                    // When no evacuation path is found, the door is reported as passing with no
                    // description.
                    checkResult.Result = true;
                }
            }

            return checkResult;
        }

       

    }
}
