/*
 * For residential buildings, checks the opening direction of doors that lead into staircases or
 * front rooms. Doors that also touch a no-evacuation room are left out.
 * DoorUtils.IsOpeningToEvacuation decides, with all doors and rooms as context, whether each
 * remaining door gets Pass or Warning. Null is returned for non-residences or when no door
 * qualifies.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-6.2.5")]
	public class Check6_2_5 : ClauseInspector
	{
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
			{
				return null;
			}
			List<Space> stairsAndFrontRooms = new List<Space>();
			stairsAndFrontRooms.AddRange(StaircaseUtils.GetStaircase());
			stairsAndFrontRooms.AddRange(FrontRoomUtils.GetFrontRoom());
			List<Space> noEvacuationRooms = RoomUtils.GetNoEvacuationRooms();
			// A door is kept only if it touches at least one staircase or front room and none of
			// the no-evacuation rooms.
			List<Door> doorsToCheck = _data.Get<Door>().FindAll((Door d) => d.ConnectToSpaces(stairsAndFrontRooms) && !d.ConnectToSpaces(noEvacuationRooms));
			if (!doorsToCheck.Any<Door>())
			{
				return null;
			}
			List<Space> rooms = _data.GetRooms();
			List<Door> allDoors = _data.Get<Door>();
			IssueDic issueDic = new IssueDic();
			Description description = new Description("门未朝疏散方向开启", false);
			foreach (Door door in doorsToCheck)
			{
				bool flag = DoorUtils.IsOpeningToEvacuation(door, allDoors, rooms);
				ComponentResult result = flag ? ComponentResult.Pass : ComponentResult.Warning;
				string str = flag ? "正确" : "未";
				Storey storey = door.GetStorey();
				Description description2 = new Description("位于" + storey.StoreyName + "的门" + str + "开向疏散方向", false);
				// The rooms on either side of the door are attached as related objects.
				List<Space> spaces = rooms.FindAll((Space o) => door.ConnectToSpace(o));
				Component component = IssueModelUtils.GetComponent(result, door, description2, spaces, null);
				issueDic.AddComponent(new IssueCaseInfo("0", description, LegendId.MeasureIndoorPoint, ViewType.Plane), component);
			}
			return new IssueModel(issueDic, null);
		}
	}
}
