/*
 * Reports a missing accessible elevator: if the model has elevator spaces but none has a name
 * containing the accessible marker text, one issue is raised on the building information record.
 * All elevator spaces are attached to that issue.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50763_2012
{
    [ClauseIndex(Number = "GB 50763-2012-8.1.4")]
    public class Check8_1_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();

            var elvatorRooms = _data.GetSpaces(SpaceCategory.Elevator);
            // A model without elevators does not fall under the clause, so null is returned.
            if (!elvatorRooms.Any())
                return null;
            if (!elvatorRooms.Where(x => x.Name.Contains("无障碍")).Any())
            {
                // The first BuildingInformation record owns the component, since the finding
                // concerns the whole building.
                var building = _data.Get<BuildingInformation>().First();
                var ruleCodeDescription = new Description("建筑内设有电梯时，未设置无障碍电梯");
                var description = new Description("建筑内设有电梯时，未设置无障碍电梯");
                var component = IssueModelUtils.GetComponent(building, description, elvatorRooms);
                issue.AddComponent(new IssueCaseInfo("0", ruleCodeDescription, LegendId.ShowLine, ViewType.RoomView), component);
            }
            return new IssueModel(issue);
        }
    }
}
