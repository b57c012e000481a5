/*
 * Flags, in residential buildings, each bathtub space with no floor drain inside it and each room
 * that holds a washing machine but no floor drain. Both checks rely on IsInSpace containment
 * tests, and each failure becomes a component on the space concerned.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-8.2.9")]
	public class Check8_2_9 : ClauseInspector
	{
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
			{
				return null;
			}
			IssueDic issueDic = new IssueDic();
			Description subject = new Description("设置淋浴器的部位未设置地漏", false);
			Description subject2 = new Description("设置洗衣机的部位未设置地漏", false);
			List<FloorDrain> floorDrains = _data.Get<FloorDrain>();
			List<WashingMachine> washingMachines = _data.Get<WashingMachine>();
			List<Space> rooms = _data.GetRooms();
			foreach (Space space in _data.GetSpaces(SpaceCategory.Bathtub))
			{
				Storey storey = StoreyUtils.GetStorey(space);
				if (!floorDrains.Any((FloorDrain x) => x.IsInSpace(space, true)))
				{
					// A missing storey gives an empty name prefix instead of an exception.
					Description subject3 = new Description((storey != null ? storey.StoreyName : string.Empty) + "层设置淋浴器的部位未设置地漏", false);
					Component component = IssueModelUtils.GetComponent(space, subject3, null, null);
					issueDic.AddComponent(new IssueCaseInfo("2", subject, LegendId.LID_ERROR, ViewType.DEFAULT_VIEW), component);
				}
			}
			foreach (WashingMachine washingMachine in washingMachines)
			{
				Storey machineStorey = StoreyUtils.GetStorey(washingMachine);
				// The first room containing the machine is used. A machine outside every room is
				// skipped, and two machines in one room without a drain produce two issues.
				Space machineRoom = rooms.FirstOrDefault((Space x) => washingMachine.IsInSpace(x, true));
				if (machineRoom != null && !floorDrains.Any((FloorDrain x) => x.IsInSpace(machineRoom, true)))
				{
					Description subject4 = new Description((machineStorey != null ? machineStorey.StoreyName : string.Empty) + "层设置洗衣机的部位未设置地漏", false);
					Component component2 = IssueModelUtils.GetComponent(machineRoom, subject4, new List<GraphicElement>
					{
						washingMachine
					}, null);
					issueDic.AddComponent(new IssueCaseInfo("2", subject2, LegendId.LID_ERROR, ViewType.DEFAULT_VIEW), component2);
				}
			}
			return new IssueModel(issueDic, null);
		}
	}
}
