/*
 * Checks pump foundations inside pump rooms for clearance to the room's walls and to each other,
 * with limits chosen by pump power. Each foundation's power is the highest Power among pumps on
 * its storey whose location falls inside its oriented minimum bounding box. Foundations with no
 * such pump are never checked. For each pump room, Inspect takes the bottom-surface segments of
 * its walls and passes them to CheckWallSpacing, then checks the foundation against every other
 * foundation in the room with CheckFoundationSpacing. Distances are turned from millimetres into
 * metres rounded to two places before comparison, and each shortfall becomes a component annotated
 * with the offending segment at the storey elevation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    [ClauseIndex(Number = "GB 50015-2019-3.9.12")]
    public class Check3_9_12 : ClauseInspector
    {
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			var issueDic = new IssueDic();
			var pumpFoundations = _data.Get<PumpFoundation>();
			if (!pumpFoundations.Any())
			{
				return null;
			}
			var spaces = _data.GetSpaces(SpaceCategory.PUMP_ROOM);
			if (!spaces.Any())
			{
				return null;
			}
			var allPumps = _data.Get<Pump>();
			// One oriented box per foundation, reused for pump containment and for both spacing
			// checks.
			Dictionary<long, MinBoundingBox2d> foundationBoxDic = pumpFoundations.ToDictionary(x => x.Id, x => x.GetOMBB());
			// Foundations whose box holds no pump on the same storey are filtered out here and so
			// never get a power entry.
			Dictionary<long, double> foundationPowerDic = pumpFoundations.Select(x => new { x.Id,
				Pumps = allPumps.Where(p => {
					if (!x.IsSameStorey(p))
					{
						return false;
					}
					return foundationBoxDic[x.Id].IsPointInside(p.StrLocation.ToPoint2d().Value);
				}).ToList() })
				.Where(x => x.Pumps.Any())
				.ToDictionary(x => x.Id, x => x.Pumps.Max(p => p.Power));
			
			Dictionary<long, List<long>> spaceToWallDic = CheckUtils.GetSpaceToWallDic();
			Dictionary<long, Wall> wallDic = _data.Get<Wall>().ToDictionary(x => x.Id, x => x);
			var waterDesc1 = new Description("水泵机组与墙体的距离小于规范要求的最小距离");
			var waterDesc2 = new Description("水泵机组外轮廓之间的距离小于规范要求的最小距离");
			foreach (var item in spaces)
			{
				var tempPump = pumpFoundations.Where(x => x.IsInSpace(item, true));
				if (!tempPump.Any())
				{
					continue;
				}
				var storey = item.GetStorey();
				// Per wall bounding this room, its bottom surface as segments (tolerance 1e-06),
				// used as the wall outline in plan.
				Dictionary<long, List<Segment3d>> wallInfo = spaceToWallDic[item.Id].Select(x => wallDic[x]).ToList()
					.ToDictionary(x => x.Id, x => new IDBGeometry(x).GetBottomSurface(1e-06));
				foreach (var pump in tempPump)
				{
					// Without a power entry no limit can be chosen, so the foundation is skipped.
					if (!foundationPowerDic.ContainsKey(pump.Id))
					{
						continue;
					}
					double power = foundationPowerDic[pump.Id];
					// For 30 kW the wall limit is 1 m and the foundation limit 0.8 m.
					double wallLimit = this.WallDistanceLimit(power);
					double foundationLimit = this.FoundationDistanceLimit(power);
					MinBoundingBox2d currentBox = foundationBoxDic[pump.Id];
					// Storey elevation lifts the plan-level segments into 3D for the annotations.
					List<Segment3d> issueSeg = this.CheckWallSpacing(wallInfo, currentBox, storey.Elevation, wallLimit);
					if (issueSeg.Any())
					{
						IssueAnnotation annotaion = new IssueAnnotation();
						issueSeg.ForEach(x => {
							annotaion.AddIssueSegment(IssueModelUtils.GetIssueSegment(x, "水泵基础到墙边最小距离 = " + UnitUtils.Mm2MRoundString(x.GetLength(), 2, MidpointRounding.AwayFromZero)));
						});
						// The description reports the shortest of the offending wall distances.
						var desc = new Description($"水泵电动机额定功率为{power}kw，水泵机组外轮廓与墙面的距离为{UnitUtils.Mm2MRoundString(issueSeg.Min(x => x.GetLength()), 2, MidpointRounding.AwayFromZero)}，小于最小距离{wallLimit}m");
						Component component = IssueModelUtils.GetComponent(pump, desc, null, annotaion);
						issueDic.AddComponent(new IssueCaseInfo("2", waterDesc1, LegendId.DISTANCE), component);
					}
					// Every ordered pair in the room is tested, so a close pair is reported twice,
					// each time against its own pump's limit.
					foreach (var foundation in tempPump)
					{
						if (foundation.Id == pump.Id)
						{
							continue;
						}
						Segment3d issueSegment = this.CheckFoundationSpacing(currentBox, foundationBoxDic[foundation.Id], storey.Elevation, foundationLimit);
						if (issueSegment != null)
						{
							IssueAnnotation annotaion = new IssueAnnotation();
							annotaion.AddIssueSegment(IssueModelUtils.GetIssueSegment(issueSegment, "水泵机组外轮廓之间的距离 = " + UnitUtils.Mm2MRoundString(issueSegment.GetLength(), 2, MidpointRounding.AwayFromZero)));
							var desc = new Description($"水泵电动机额定功率为{power}kw，水泵机组外轮廓之间的距离为{UnitUtils.Mm2MRoundString(issueSegment.GetLength(), 2, MidpointRounding.AwayFromZero)}，小于最小距离{foundationLimit}m");
							Component component = IssueModelUtils.GetComponent(pump, desc, new List<FENBEVO.IDBModel.DataDefinition.GraphicElement> { foundation }, annotaion);
							issueDic.AddComponent(new IssueCaseInfo("2", waterDesc2, LegendId.DISTANCE), component);
						}
					}
				}
			}
			return new IssueModel(issueDic);
		}

		/// <summary>
		/// Shortest segment between the two boxes, lifted to z; 794 mm rounds to 0.79 and fails a
		/// 0.8 limit, while 800 mm gives 0.8 and passes because the comparison is strict.
		/// </summary>
		private Segment3d CheckFoundationSpacing(MinBoundingBox2d box1, MinBoundingBox2d box2, double z, double limit)
		{
			Segment3d minSeg = BoundingBox2dUtils.GetMinSeg(box1, box2).To3d(z);
			if (UnitUtils.Mm2MRound(minSeg.GetLength(), 2, MidpointRounding.AwayFromZero) < limit)
			{
				return minSeg;
			}
			return null;
		}

		private List<Segment3d> CheckWallSpacing(Dictionary<long, List<Segment3d>> wallInfo, MinBoundingBox2d box, double z, double limit)
		{
			List<Segment3d> result = new List<Segment3d>();
			// One result per wall: the closest box vertex to any of that wall's segments, kept
			// only if it is under the limit.
			foreach (var value in wallInfo.Values)
			{
				// Starting at MaxValue means a wall where no vertex has an extremum is never
				// reported.
				double currentMin = double.MaxValue;
				Segment3d issueSegment = null;
				foreach (var seg in value)
				{
					Extrema2dPoint2Curve extrema2dPoint2Curve = new Extrema2dPoint2Curve(seg.To2d());
					foreach (var vertix in box.GetVertices())
					{
						extrema2dPoint2Curve.Perform(vertix);
						// When no extremum is found for a vertex, that vertex is ignored;
						// otherwise only the first extremum's distance and foot point are used.
						if (extrema2dPoint2Curve.NbExt() != 0)
						{
							double currentDis = UnitUtils.Mm2MRound(extrema2dPoint2Curve.Distance(0), 2, MidpointRounding.AwayFromZero);
							if (currentDis < currentMin)
							{
								currentMin = currentDis;
								issueSegment = new Segment3d(vertix.To3d(z), extrema2dPoint2Curve.Point(0).To3d(z));
							}
						}
					}
				}
				if (currentMin < limit)
				{
					result.Add(issueSegment);
				}
			}
			return result;
		}

		/// <summary>
		/// Bands: up to 22 kW gives 0.8 m, above 22 and below 55 gives 1 m, 55 and above gives 1.2
		/// m.
		/// </summary>
		private double WallDistanceLimit(double power)
		{
			if (power <= 22)
			{
				return 0.8;
			}
			else if (power < 55)
			{
				return 1;
			}
			return 1.2;
		}

		/// <summary>
		/// Same power bands as the wall limit, giving 0.4 m, 0.8 m and 1.2 m between foundations.
		/// </summary>
		private double FoundationDistanceLimit(double power)
		{
			if (power <= 22)
			{
				return 0.4;
			}
			else if (power < 55)
			{
				return 0.8;
			}
			return 1.2;
		}
	}
}
