/*
 * Checks clause 6.4.3 storey by storey. For each smoke-proof staircase on a storey, it looks for
 * any air terminal inside the staircase and inside each of its front rooms, and records a pass or
 * fail component. It then hands the staircase, and for non-residential buildings each of its front
 * rooms, to CheckUtils.CheckRoomNoInvalidOpenings. Next it gathers that storey's doors joining a
 * front room to a staircase or HVAC space and checks their fire-proof level. After all storeys,
 * every front room's area is checked, and all results go into one IssueDic that is returned inside
 * an IssueModel.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
	/// <summary>
	/// 《建筑设计防火规范》（GB 50016-2014） 6.4.3（强制）
	/// 7层及7层以上或室内地面与室外出入口地坪高差大于10m或3层及3层以上的室内地面与室外出入口地坪高差大于32m的平面布置中，防烟楼梯间应设置防烟设施，除住宅建筑的楼梯间前室外，防烟楼梯间和前室内的墙上不应开设除疏散门和送风口外的其他门、窗、洞口
	/// </summary>
	[ClauseIndex(Number = "GB 50016-2014-6.4.3")]
	public class Check6_4_3 : ClauseInspector
	{
		/// <summary>
		/// 查噶
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_rule"></param>
		/// <returns></returns>
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			// Shared result store; the helpers below receive it by ref and add to it, so every
			// storey's results end up in the one returned model.
			IssueDic issueDic = new IssueDic();
			BuildingInformation bInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);

			// 数据准备
			// 通风口集
			List<AirTerminal> airTerminals = _data.Get<AirTerminal>();
			// 门集
			List<Door> doors = _data.Get<Door>();
			// 墙集
			List<Wall> walls = _data.Get<Wall>();
			// 窗集
			List<Window> windows = _data.Get<Window>();
			// 暖通类房间集
			List<Space> hvacSpaces = _data.GetSpaces(SpaceCategory.HVAC);
			// 开口集
			List<Opening> openings = _data.Get<Opening>();
			// 房间墙 字典
			Dictionary<long, List<long>> dictionary4WallId = CheckUtils.GetSpaceToWallDic();
			// 室外窗集
			List<Window> outsideWindows = CheckUtils.GetOutsideWindow();
			// 室外门集
			List<Door> outsideDoors = CheckUtils.GetOutsideDoor();
			// 防烟楼梯间集
			List<Space> smokeProofStaircases = StaircaseUtils.GetSmokeProofStaircase();
			// 前室集
			List<Space> frontRooms = FrontRoomUtils.GetFrontRoom();
			// 门可通向的房间集
			List<Space> rooms4Staircase = RoomUtils.GetStaircaseDoorToRooms();
			// 楼层集
			List<Storey> buildingStoreys = StoreyUtils.GetBuildingStoreys();

			// d heads the smoke-control results, and d1 is passed into every openings check, for
			// staircases and front rooms alike.
			Description d = new Description("防烟楼梯间应设置防烟设施", false);
			Description d1 = new Description("除住宅建筑的楼梯间前室外，防烟楼梯间和前室内的墙上不应开设除疏散门和送风口外的其他门、窗、洞口", false);
			foreach (Storey storey in buildingStoreys)
			{
				// 过滤当前楼层
				List<Space> smokeProofStaircasesInStorey = smokeProofStaircases
					.FindAll(o => o.IsOnStorey(storey));
				// Only these per-storey lists are narrowed; walls, openings, the outside doors and
				// windows and the staircase-door rooms go to the openings check unfiltered.
				List<AirTerminal> airTerminalInStorey = airTerminals.FindAll(o => o.IsOnStorey(storey));
				List<Door> doorsInStorey = doors.FindAll(o => o.IsOnStorey(storey));
				List<Window> windowsInStorey = windows.FindAll(o => o.IsOnStorey(storey));
				List<Space> hvacSpacesInStorey = hvacSpaces.FindAll(o => o.IsOnStorey(storey));
				List<Space> frontRoomsInStorey = frontRooms.FindAll(o => o.IsOnStorey(storey));

				// 遍历当前楼层的防烟楼梯间
				foreach (Space roomA in smokeProofStaircasesInStorey)
				{
					// 前室集
					List<Space> frontRooms4RoomA = FrontRoomUtils.GetFrontRooms(roomA);

					Description spaceDescirption = new Description(roomA.Name + "应设置防烟设施", true);
					// 防烟楼梯间检查设备
					if (!RoomUtils.GetGraphicComponentsInRoom(roomA, airTerminalInStorey).Any())
					{
						// Any air terminal found inside the staircase counts as a smoke-control
						// facility; the kind of terminal is not examined.
						spaceDescirption.Append(roomA.Name + "未设置防烟设施", Separator.Br);
					}
					// 前室检查设备
					if (!frontRooms4RoomA.All(o => RoomUtils.GetGraphicComponentsInRoom(o, airTerminalInStorey).Any()))
					{
						// Since All over an empty list is true, a staircase without front rooms
						// never gets this message.
						spaceDescirption.Append(roomA.Name + "的前室未设置防烟设施", Separator.Br);
					}
					// 设计描述
					bool isValid = !spaceDescirption.IsValid();
					// The staircase passes exactly when spaceDescirption.IsValid() returns false
					// after the two possible failure appends, and a component is added either way.
					string valid = isValid ? "满足" : "不满足";
					ComponentResult r = isValid ? ComponentResult.Pass : ComponentResult.Fail;
					spaceDescirption.Append(valid + "要求", Separator.Br);
					var spaceComponent = IssueModelUtils.GetComponent(r, roomA, spaceDescirption);
					issueDic.AddComponent(new IssueCaseInfo(d), spaceComponent);

					// The staircase's own walls are checked whatever the building type; only the
					// front-room loop below depends on IsResidence.
					CheckUtils.CheckRoomNoInvalidOpenings(roomA,
					 walls, dictionary4WallId, doorsInStorey, airTerminalInStorey,
					 windowsInStorey, openings, outsideDoors, outsideWindows,
					 rooms4Staircase, d1, ref issueDic);

					// 住宅建筑无需检测前室
					if (!BuildingInfoUtils.IsResidence(bInfo))
					{
						// 遍历前室
						foreach (Space roomB in frontRooms4RoomA)
						{
							// 单个楼梯间及前室的检查
							CheckUtils.CheckRoomNoInvalidOpenings(roomB,
								walls, dictionary4WallId, doorsInStorey, airTerminalInStorey,
								windowsInStorey, openings, outsideDoors, outsideWindows,
								rooms4Staircase, d1, ref issueDic);
						}
					}
				}

				// 检查当前楼层的所有前室门规范要求
				List<Door> frontRoomDoors = new List<Door>();
				foreach (var door in doorsInStorey)
				{
					// && binds tighter than ||, so a door qualifies when it leads from a front
					// room into a staircase or HVAC space, or the other way round.
					if (frontRoomsInStorey.Any(f => door.IsFromSpace(f)) &&
						(smokeProofStaircasesInStorey.Any(f => door.IsToSpace(f)) ||
						hvacSpacesInStorey.Any(f => door.IsToSpace(f))) ||
						frontRoomsInStorey.Any(f => door.IsToSpace(f)) &&
						(smokeProofStaircasesInStorey.Any(f => door.IsFromSpace(f)) ||
						hvacSpacesInStorey.Any(f => door.IsFromSpace(f))))
					{
						frontRoomDoors.Add(door);
					}
				}
				// Runs once per storey; a door that IsOnStorey matches on more than one storey is
				// checked, and reported, once for each.
				CheckFireDoors(frontRoomDoors, ref issueDic);
			}

			// 检查所有前室
			CheckFrontRoomArea(frontRooms, bInfo, ref issueDic);

			return new IssueModel(issueDic, null);
		}

		/// <summary>
		/// 检查前室面积
		/// </summary>
		/// <param name="frontRooms"></param>
		/// <param name="bInfo"></param>
		/// <param name="issueDic"></param>
		private void CheckFrontRoomArea(List<Space> frontRooms, BuildingInformation bInfo, ref IssueDic issueDic)
		{
			// isResidence is true when the building is not a residence, and it selects the larger
			// thresholds below.
			bool isResidence = !BuildingInfoUtils.IsResidence(bInfo);
			string buildingType = "住宅建筑";
			if (BuildingInfoUtils.IsPublic(bInfo))
			{
				buildingType = "公共建筑";
			}

			Description d = new Description("防烟楼梯间的前室的使用面积及与消防电梯间的合用前室的使用面积应符合规范要求", false);

			// Runs over the building-wide front room list, not per storey, and adds a pass or fail
			// component for each room.
			foreach (var frontRoom in frontRooms)
			{
				// Required area: an ordinary front room needs 4.5 in a residence and 6 otherwise;
				// a shared front room needs 6 in a residence and 10 otherwise.
				double actualArea = 4.5;
				if (isResidence)
				{
					actualArea = 6;
				}

				if (FrontRoomUtils.IsShareFrontRoom(frontRoom))
				{
					actualArea = 6;
					if (isResidence)
					{
						actualArea = 10;
					}
				}

				// The area is rounded to one decimal before comparing, so a room of 5.96 becomes
				// 6.0 and meets a threshold of 6 within the 1e-6 tolerance.
				double area2 = UnitUtils.RoundAwayFromZero(frontRoom.Area, 1);
				bool result = area2.IsNotLess(actualArea, 1e-6);
				string valid = result ? "满足" : "不满足";
				ComponentResult r = result ? ComponentResult.Pass : ComponentResult.Fail;
				var areaCheckDescription = new Description($"{buildingType}内的{frontRoom.Name}的使用面积为" + UnitUtils.ToM2String(area2) + "，不应小于" + UnitUtils.ToM2String(actualArea) + "，" + valid + "要求", false);
				var spaceComponent = IssueModelUtils.GetComponent(r, frontRoom, areaCheckDescription);
				issueDic.AddComponent(new IssueCaseInfo(d), spaceComponent);
			}
		}

		/// <summary>
		/// 检查规范要求的前室门
		/// </summary>
		/// <param name="doors"></param>
		/// <param name="issueDic"></param>
		private void CheckFireDoors(List<Door> doors, ref IssueDic issueDic)
		{
			Description d = new Description("疏散走道通向前室以及前室通向楼梯间的门应采用乙级防火门", false);
			foreach (Door door in doors)
			{
				// Each collected door gets a component, pass or fail, under the same heading d.
				var result = FireProtectionUtils.CheckFireProofLevel(door, FireProofLevel.B);
				string valid = result ? "满足" : "不满足";
				ComponentResult r = result ? ComponentResult.Pass : ComponentResult.Fail;
				var fDescription = new Description("疏散走道通向前室以及前室通向楼梯间的门应采用乙级防火门，" + valid + "要求", false);
				var fComponent = IssueModelUtils.GetComponent(r, door, fDescription);
				issueDic.AddComponent(new IssueCaseInfo(d), fComponent);
			}

		}
	}
}
