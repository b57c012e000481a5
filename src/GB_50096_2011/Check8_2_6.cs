/*
 * Checks drain and sewage pipes in residential buildings for two faults: a kitchen and a bathroom
 * on the same storey linked through the pipe network, and a pipe with exactly one end inside a
 * bedroom outline. Inspect first maps each kitchen and bathroom id to the target pipes inside it.
 * It then pairs every kitchen with every bathroom on the same storey and asks GetInvalidPipe,
 * which queries the shared WaterPipeMap instance, for an offending pipe. Bedrooms are checked
 * afterwards by testing each pipe's endpoints against the bedroom outline in plan.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-8.2.6")]
	public class Check8_2_6 : ClauseInspector
	{
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
			{
				return null;
			}
			IssueDic issueDic = new IssueDic();
			List<WaterPipe> targetPipeList = _data.Get<WaterPipe>().FindAll(delegate(WaterPipe x)
			{
				MEPSystemType mepSystemType = x.MepSystemType;
				return mepSystemType == MEPSystemType.PipeDrain || mepSystemType == MEPSystemType.Sewage;
			});
			// With no drain or sewage pipe there is nothing to check, and null is returned instead
			// of an empty IssueModel.
			if (!targetPipeList.Any<WaterPipe>())
			{
				return null;
			}
			List<Space> kitchens = _data.GetSpaces(SpaceCategory.Kitchen);
			List<Space> bathrooms = _data.GetSpaces(SpaceCategory.Bathroom);
			List<Space> bedrooms = _data.GetSpaces(SpaceCategory.Bedroom);
			WaterPipeMap instance = WaterPipeMap.GetInstance();
			Description subject = new Description("厨房和卫生间共用排水立管", false);
			// Each space's pipe list is built once here, so the kitchen-bathroom double loop
			// reuses it instead of repeating the IsInSpace tests.
			Dictionary<long, List<WaterPipe>> bathroomPipeDic = new Dictionary<long, List<WaterPipe>>();
			bathrooms.ForEach(delegate(Space x)
			{
				bathroomPipeDic.AddToDict(x.Id, targetPipeList.FindAll((WaterPipe p) => p.IsInSpace(x, true)));
			});
			Dictionary<long, List<WaterPipe>> kitchenPipeDic = new Dictionary<long, List<WaterPipe>>();
			kitchens.ForEach(delegate(Space x)
			{
				kitchenPipeDic.AddToDict(x.Id, targetPipeList.FindAll((WaterPipe p) => p.IsInSpace(x, true)));
			});
			foreach (Space kitchen in kitchens)
			{
				// A kitchen with no stored entry is skipped. A bathroom is skipped likewise when
				// it has no entry or lies on another storey.
				if (kitchenPipeDic.ContainsKey(kitchen.Id))
				{
					List<WaterPipe> kitchenPipes = kitchenPipeDic[kitchen.Id];
					Storey storey = StoreyUtils.GetStorey(kitchen);
					foreach (Space bathroom in bathrooms)
					{
						if (bathroomPipeDic.ContainsKey(bathroom.Id) && kitchen.IsSameStorey(bathroom))
						{
							List<WaterPipe> bathroomPipes = bathroomPipeDic[bathroom.Id];
							// The kitchen's storey id is passed along with both pipe lists, so
							// GetConnectedRange is asked about that storey.
							WaterPipe invalidPipe = GetInvalidPipe(instance, kitchenPipes, bathroomPipes, storey.Id, kitchen, bathroom);
							if (invalidPipe != null)
							{
								// All pipes of both rooms are attached as related elements, while
								// the returned pipe alone is the issue's main element.
								List<GraphicElement> relatedPipes = new List<GraphicElement>();
								relatedPipes.AddRange(kitchenPipes);
								relatedPipes.AddRange(bathroomPipes);
								Description subject2 = new Description(storey.StoreyName + "层厨房和卫生间共用排水立管", false);
								Component component = IssueModelUtils.GetComponent(invalidPipe, subject2, relatedPipes, null);
								issueDic.AddComponent(new IssueCaseInfo("0", subject, LegendId.LID_ERROR, ViewType.DEFAULT_VIEW), component);
							}
						}
					}
				}
			}
			Description subject3 = new Description("排水管道穿越卧室", false);
			foreach (Space bedroom in bedrooms)
			{
				Storey bedroomStorey = StoreyUtils.GetStorey(bedroom);
				BoundarySurface2d spaceBoundary = BoundarySurface2dUtils.GetSpaceBoundary(bedroom);
				foreach (WaterPipe waterPipe in targetPipeList)
				{
					// Only pipes on the bedroom's storey are compared against its outline.
					if (StoreyUtils.IsOnStorey(waterPipe, bedroomStorey))
					{
						Segment3d segment3d = JsonConverter.ToSegment3d(waterPipe.StrLocation);
						// Z is dropped and the two ends are compared in plan. The pipe is reported
						// when one end is inside and the other outside, for example a horizontal
						// run from a corridor into the bedroom.
						if (BoundarySurface2dUtils.IsPointInsideSurface(segment3d.StartPoint.To2d(), spaceBoundary) != BoundarySurface2dUtils.IsPointInsideSurface(segment3d.EndPoint.To2d(), spaceBoundary))
						{
							Description subject4 = new Description(bedroomStorey.StoreyName + "层排水管道穿越卧室", false);
							Component component2 = IssueModelUtils.GetComponent(waterPipe, subject4, new List<GraphicElement>
							{
								bedroom
							}, null);
							issueDic.AddComponent(new IssueCaseInfo("0", subject3, LegendId.LID_ERROR, ViewType.DEFAULT_VIEW), component2);
						}
					}
				}
			}
			return new IssueModel(issueDic, null);
		}

		/// <summary>
		/// Walks every pair of kitchen pipe and bathroom pipe, and returns at the first pair whose
		/// connected range holds a pipe known to map.PipeDic. Within that range it prefers a pipe
		/// running from one room's outline to the other's, in either direction. Failing that, it
		/// returns the first known pipe of the range. Null means no pair produced any known pipe.
		/// </summary>
		private WaterPipe GetInvalidPipe(WaterPipeMap map, List<WaterPipe> kitchenPipes, List<WaterPipe> bathroomPipes, long storeyId, Space kitchen, Space bathroom)
		{
			BoundarySurface2d spaceBoundary = BoundarySurface2dUtils.GetSpaceBoundary(kitchen);
			BoundarySurface2d spaceBoundary2 = BoundarySurface2dUtils.GetSpaceBoundary(bathroom);
			foreach (WaterPipe waterPipe in kitchenPipes)
			{
				foreach (WaterPipe waterPipe2 in bathroomPipes)
				{
					List<long> connectedRange = map.GetConnectedRange(waterPipe.Id, waterPipe2.Id, storeyId);
					foreach (long key in connectedRange)
					{
						if (map.PipeDic.ContainsKey(key))
						{
							WaterPipe waterPipe3 = map.PipeDic[key];
							Segment3d segment3d = JsonConverter.ToSegment3d(waterPipe3.StrLocation);
							if (BoundarySurface2dUtils.IsPointInsideSurface(segment3d.StartPoint.To2d(), spaceBoundary) && BoundarySurface2dUtils.IsPointInsideSurface(segment3d.EndPoint.To2d(), spaceBoundary2))
							{
								return waterPipe3;
							}
							if (BoundarySurface2dUtils.IsPointInsideSurface(segment3d.StartPoint.To2d(), spaceBoundary2) && BoundarySurface2dUtils.IsPointInsideSurface(segment3d.EndPoint.To2d(), spaceBoundary))
							{
								return waterPipe3;
							}
						}
					}
					// This point is reached only when no pipe in the range spans the two rooms.
					WaterPipe connectedPipe = (from x in connectedRange
					where map.PipeDic.ContainsKey(x)
					select map.PipeDic[x]).FirstOrDefault<WaterPipe>();
					if (connectedPipe != null)
					{
						return connectedPipe;
					}
				}
			}
			return null;
		}
	}
}
