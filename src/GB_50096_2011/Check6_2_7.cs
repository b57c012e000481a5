/*
 * For residential buildings with at least 10 overground storeys, runs up to four stair and roof
 * checks and collects them into one issue model. First, each staircase on the roof storey is
 * checked for doors that lead into other rooms. Second, each door to a space holding a flat roof
 * is checked for opening toward that space. The last two checks run only when no top-storey
 * balcony links two or more staircases. In that case each building unit with a roof is checked for
 * a staircase reaching it. The unit is then checked for stair connection on the roof.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-6.2.7")]
	public class Check6_2_7 : ClauseInspector
	{
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			IssueDic issueDic = new IssueDic();
			BuildingInformation defaultBuildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
			int overgroundStoreyCount = StoreyUtils.GetOvergroundStoreyCount();
			// With 9 overground storeys the method returns null, and with 10 it runs the checks.
			if (!BuildingInfoUtils.IsResidence(defaultBuildingInfo) || overgroundStoreyCount < 10)
			{
				return null;
			}
			List<Door> doors = _data.Get<Door>();
			Storey roofStorey = StoreyUtils.GetRoofStorey();
			// These roof spaces serve two purposes: doors into them are exempt from the crossing
			// test, and they are searched for each unit's roof.
			List<Space> roomsForDefaultCategories = _data.GetSpaces(SpaceCategory.Roof);
			List<Space> rooms = _data.GetRooms();
			List<Door> outsideDoor = CheckUtils.GetOutsideDoor();
			List<Space> roofStaircases = (from o in _data.GetSpaces(SpaceCategory.StairCase)
			where o.IsOnStorey(roofStorey)
			select o).ToList<Space>();
			Description crossingCaseDesc = new Description("十层及十层以上的住宅建筑，每个住宅单元的楼梯不应穿越其他房间", false);
		    List<Space> staircases;
			List<Space> topStoreyStaircases;
			
            foreach (Space roofStCase in roofStaircases)
			{
				List<Door> staircaseDoors = doors.FindAll((Door d) => d.ConnectToSpace(roofStCase));
				List<IDBObject> crossedDoorsAndRooms = new List<IDBObject>();
				foreach (Door tempDoor in staircaseDoors)
				{
					// A staircase door counts as crossing into another room unless it is an
					// outside door or leads to a roof space. The first other room it connects to
					// is listed alongside it.
					if (!outsideDoor.Contains(tempDoor) && !roomsForDefaultCategories.Any((Space sp) => tempDoor.ConnectToSpace(sp)))
					{
						Space space = (from o in rooms
						where tempDoor.ConnectToSpace(o) && o != roofStCase
						select o).FirstOrDefault<Space>();
						crossedDoorsAndRooms.Add(tempDoor);
						crossedDoorsAndRooms.Add(space);
					}
				}
				// A roof staircase passes only when no door qualified, so a staircase with no
				// doors at all passes.
				bool crossesNoRoom = !crossedDoorsAndRooms.Any<IDBObject>();
				string crossingVerdict = crossesNoRoom ? "满足" : "不满足";
				ComponentResult crossingResult = crossesNoRoom ? ComponentResult.Pass : ComponentResult.Warning;
				Description crossingDesc = new Description("十层及十层以上的住宅建筑，每个住宅单元的楼梯不应穿越其他房间，" + crossingVerdict + "要求", false);
				Component crossingComponent = IssueModelUtils.GetComponent(crossingResult, roofStCase, crossingDesc, crossedDoorsAndRooms, null);
				issueDic.AddComponent(new IssueCaseInfo("0", crossingCaseDesc, LegendId.MeasureIndoorPoint, ViewType.Plane), crossingComponent);
			}

            List<string> flatRoofNames = new List<string>
			{
				"平屋顶",
				"平屋面"
			};

            // A roof counts as flat when its Name contains either label in the list.
            List<Roof> flatroofs = _data.Get<Roof>()
				.FindAll(o => flatRoofNames.Any(x=>o.Name.Contains(x)));

            List<Space> flatRoofSpaces  = _data.Get<Space>()
				.FindAll(o => flatroofs.Any(x=>x.IsInSpace<Space>(o, true)));

            List<Door> doorByToFlatRoofsSpaces = doors
				.FindAll(o => flatRoofSpaces.Any(p=> o.ConnectToSpace(p)));

            Description doorOpeningCaseDesc = new Description("十层及十层以上的住宅建筑，通向平屋面的门应向屋面方向开启", false);

            foreach (Door door in doorByToFlatRoofsSpaces)
			{
				bool opensOntoRoof = true;
				// The door passes if it opens into at least one flat-roof space, and fails only
				// when it opens into none of them.
				if (flatRoofSpaces.All(o => !door.IsToSpace(o)))
				{
					opensOntoRoof = false;
				}
				string doorOpeningVerdict = opensOntoRoof ? "满足" : "不满足";
				ComponentResult doorOpeningResult = opensOntoRoof ? ComponentResult.Pass : ComponentResult.Warning;
				Description doorOpeningDesc = new Description( "十层及十层以上的住宅建筑，通向平屋面的" + door.UserLabel + doorOpeningVerdict + "应向屋面方向开启的要求", false);
				Component doorOpeningComponent = IssueModelUtils.GetComponent(doorOpeningResult, door, doorOpeningDesc, null, null);
				issueDic.AddComponent(new IssueCaseInfo("0", doorOpeningCaseDesc, LegendId.MeasureIndoorPoint, ViewType.Plane), doorOpeningComponent);
			}
			// The top storey is the one directly below the roof storey.
			Storey topStorey = StoreyUtils.GetBelowStorey(roofStorey);
			List<Space> topStoreyBalconies = (from o in _data.GetSpaces(SpaceCategory.Balcony)
			where o.IsOnStorey(topStorey)
			select o).ToList<Space>();
			staircases = StaircaseUtils.GetStaircase();
			topStoreyStaircases = staircases.FindAll((Space o) => o.IsOnStorey(topStorey));
			List<Door> doorsTopSty = doors.FindAll((Door o) => o.IsOnStorey(topStorey));
			bool staircasesLinked = false;
			// As soon as one top-storey balcony is joined through top-storey doors to two or more
			// staircases, the search stops. The roof-reach and roof-connection checks are then
			// skipped entirely.
			foreach (Space balcony in topStoreyBalconies)
			{
				List<Space> linkedStaircases = topStoreyStaircases.FindAll((Space o) => balcony.IsConnectSpace(o, doorsTopSty, 1E-06));
				if (linkedStaircases.Count > 1)
				{
					staircasesLinked = true;
					break;
				}
			}
			if (!staircasesLinked)
			{
				List<Space> buildingUnits = BuildingUnitUtils.GetBuildingUnits();
				Dictionary<long, Space> unitRoofs = new Dictionary<long, Space>();
				Dictionary<long, List<long>> unitIdsByRoofId = new Dictionary<long, List<long>>();
				List<long> candidateUnitIds = new List<long>();
				Description reachRoofCaseDesc = new Description("十层及十层以上的住宅建筑，每个住宅单元的楼梯均应通至屋顶", false);
				foreach (Space buildingUnit in buildingUnits)
				{
					// A unit without a roof space is skipped here, so it gets no reach component
					// and no entry in unitRoofs.
					Space unitRoof = BuildingUnitUtils.GetUnitRoof(buildingUnit, roomsForDefaultCategories);
					if (!(unitRoof == null))
					{
						List<Space> unitRoofStaircases = BuildingUnitUtils.GetUnitRoofStaircases(buildingUnit, unitRoof, staircases, doors);
						bool reachesRoof = unitRoofStaircases.Any<Space>();
						string reachRoofVerdict = reachesRoof ? "满足" : "不满足";
						ComponentResult reachRoofResult = reachesRoof ? ComponentResult.Pass : ComponentResult.Warning;
						Description reachRoofDesc = new Description("十层及十层以上的住宅建筑，" + buildingUnit.Name + "的楼梯" + reachRoofVerdict + "通至屋顶的要求", false);
						Component reachRoofComponent = IssueModelUtils.GetComponent(reachRoofResult, buildingUnit, reachRoofDesc, null, null);
						issueDic.AddComponent(new IssueCaseInfo("0", reachRoofCaseDesc, LegendId.MeasureIndoorPoint, ViewType.Plane), reachRoofComponent);
						long unitId = buildingUnit.Id;
						// Unit Ids must be distinct, because Dictionary.Add throws on a repeated
						// key.
						unitRoofs.Add(unitId, unitRoof);
						// Only units with zero or one staircase reaching the roof become
						// candidates. Units with exactly one are also grouped by their roof's Id.
						// A unit with two or more never becomes a candidate and passes the
						// connection check below.
						if (unitRoofStaircases.Count<Space>() <= 1)
						{
							if (unitRoofStaircases.Any<Space>())
							{
								if (!unitIdsByRoofId.ContainsKey(unitRoof.Id))
								{
									unitIdsByRoofId.Add(unitRoof.Id, new List<long>
									{
										unitId
									});
								}
								else
								{
									unitIdsByRoofId[unitRoof.Id].Add(unitId);
								}
							}
							candidateUnitIds.Add(unitId);
						}
					}
				}
				// FilterUnitsNotToRoof takes the candidates and the per-roof grouping and returns
				// the units treated as not connected on the roof.
				List<long> unitIdsNotToRoof = BuildingUnitUtils.FilterUnitsNotToRoof(candidateUnitIds, unitIdsByRoofId);
				List<GraphicElement> safetyExits = CheckUtils.GetSafetyExits(true);
				Description roofConnectionCaseDesc = new Description("十层及十层以上的住宅建筑，各住宅单元的楼梯间宜在屋顶相连通", false);
				foreach (Space buildingUnit in buildingUnits)
				{
					long unitId = buildingUnit.Id;
					// Units without a roof get no connection component.
					if (!unitRoofs.ContainsKey(unitId))
					{
						continue;
					}
					bool connectedOnRoof = false;
					List<Storey> failingStoreys = new List<Storey>();
					if (!unitIdsNotToRoof.Contains(unitId))
					{
						connectedOnRoof = true;
					}
					else
					{
						// A unit that was never given a roof above is not reported here, since it
						// has no entry in unitRoofs.
						if (!unitRoofs.ContainsKey(unitId))
						{
							continue;
						}
						Space unitBottomRoof = unitRoofs[unitId];
						// For a flagged unit, the storeys returned by CheckUnitSafetyDoors are the
						// failures. The unit passes only if the list is empty, and those storeys
						// become its related objects.
						failingStoreys = BuildingUnitUtils.CheckUnitSafetyDoors(buildingUnit, unitBottomRoof, safetyExits);
                        connectedOnRoof = !failingStoreys.Any<Storey>();
                    }
					string roofConnectionVerdict = connectedOnRoof ? "满足" : "不满足";
					ComponentResult roofConnectionResult = connectedOnRoof ? ComponentResult.Pass : ComponentResult.Warning;
					Description roofConnectionDesc = new Description("十层及十层以上的住宅建筑，" + buildingUnit.Name + "的楼梯间" + roofConnectionVerdict + "在屋顶相连通的要求", false);
					Component roofConnectionComponent = IssueModelUtils.GetComponent(roofConnectionResult, buildingUnit, roofConnectionDesc, failingStoreys, null);
					issueDic.AddComponent(new IssueCaseInfo("0", roofConnectionCaseDesc, LegendId.MeasureIndoorPoint, ViewType.Plane), roofConnectionComponent);
				}
			}
			return new IssueModel(issueDic, null);
		}
	}
}
