/*
 * Checks whether fire-protection elevators are present, either for a whole building or as a count
 * within an equipment zone. Match accepts a building or a FireprotectionElevatorEquipment space
 * when the sub-entity is "消防电梯". Check then takes the branch for the element kind. It fills
 * Description, Result and, for zones, RelatedObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public class FireElevatorChecker : EOSOpAVChecker
    {
        public override EOSRelation EntityRelation => null;

        protected override bool Match(object element, EOS eos, AttributeValue av)
        {
            // Exact type comparison: a subclass of BuildingInformation does not pass this test,
            // although the is-test in Check would accept it.
            bool typeNode = element.GetType() == typeof(BuildingInformation);
            bool spaceNode = SpaceUtils.IsGivenSpace(element, SpaceCategory.FireprotectionElevatorEquipment);
            return (typeNode || spaceNode) && eos.SubEntity.GetMainEntity() == "消防电梯";
        }

        protected override CheckResult Check(object element, EOS eos, AttributeValue av, Op op, CheckOptions options)
        {
            CheckResult result = new CheckResult();
            bool attrValue = av.Type == "bool";
            string lorOp = eos.Op.Name; //设置 含有
            string mainEntity = eos.Entity.GetMainEntity(); //建筑
            string subEntity = eos.SubEntity.GetMainEntity();  //消防电梯
            // True when IsEqualString's answer for the operator agrees with the value text being
            // "true". For example, a false answer with av.Name "false" gives true.
            bool designResult = RuleUtils.IsEqualString(op.Name) == (av.Name == "true");

            if (element is BuildingInformation)
            {
                // Other operator or value-type combinations fall through, leaving Result false and
                // Description empty.
                if (lorOp == "设置" && attrValue)
                {
                    var virtualElevators = VirutalElevatorUtils.GetVirtualElevator();
                    // Counts as present when any virtual elevator has a room that is a
                    // FireprotectionElevator space.
                    bool hasFireElevatorRoom = virtualElevators.FindAll(x => x.ElevatorRooms.Any(y => y.Is(SpaceCategory.FireprotectionElevator))).Any();
                    string an = hasFireElevatorRoom ? "有" : "未";
                    result.Description = $"{mainEntity}{an}{lorOp}{subEntity}";
                    result.Result = hasFireElevatorRoom == designResult;
                }
            }
            else
            {
                Space fireZone = null;
                if (SpaceUtils.IsGivenSpace(element, SpaceCategory.FireprotectionElevatorEquipment, out fireZone)
                    && lorOp == "设置" && av.Type == "number")
                {
                    var eqPums = GlobalDataFilter._data.GetSpaces(SpaceCategory.FireprotectionElevator)
            .FindAll(x => SpaceUtils.IsInSpace(x, fireZone));
                    double itemCount = eqPums.Count;
                    double optionCount;
                    bool judge = double.TryParse(av.Name, out optionCount);
                    // A non-numeric value text returns the empty result, with Result false.
                    if (!judge)
                        return result;
                    result.Description = $"{mainEntity}{eos.Op.Name}{itemCount}{av.Unit}{subEntity}";
                    result.RelatedObjects.AddRange(eqPums);
                    // For example, two spaces in the zone against av.Name "1" compares 2 with 1
                    // using the operator name.
                    result.Result = itemCount.Compare(optionCount, op.Name);
                }
            }
            return result;
        }
    }
}
