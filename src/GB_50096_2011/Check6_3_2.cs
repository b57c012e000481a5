/*
 * Registers clause 6.3.2 on top of CheckByRule and adds two railing tests. One test checks
 * handrail height and the other checks the gap between vertical bars. Each test clears its two out
 * strings, walks the railings in order, and returns true at the first failure. On failure it fills
 * in the issue text and a measured value in metres. It returns false when nothing fails or the
 * list is empty. Both tests compare in millimetres with a tolerance of 3.0.
 */
using System;
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-6.3.2")]
	public class Check6_3_2 : CheckByRule
	{
		private bool InvalidRailHeight(List<Railing> railings, out string issue, out string componentSeg)
		{
			issue = string.Empty;
			componentSeg = string.Empty;
			foreach (Railing railing in railings)
			{
				// Height is a property of the whole railing, but each segment of its path picks
				// the threshold to compare against. The first segment that fails ends the search.
				foreach (GeomAlgoWrapper.Segment3d segment3d in CurveUtils.GetSegment3d(railing.PathLoops))
				{
					// Horizontal segments (equal Z within 1E-06) get the length-based test, and
					// sloped stair segments need a 900 mm handrail.
					if (Math.Abs(segment3d.StartPoint.Z - segment3d.EndPoint.Z) <= 1E-06)
					{
						// A level segment of 800 mm needs 1050 mm, so a 1040 mm handrail is
						// flagged, since it is below 1047 even with the tolerance. A level segment
						// of 400 mm only needs 900 mm.
						if (segment3d.GetLength() <= 500.0)
						{
							if (CheckUtils.CheckDimension(railing.HandrailHeight, 900.0, RelationOption.LessThan, 3.0))
							{
								issue = "扶手高度小于0．90m";
								// The height is converted from millimetres to metres and rounded
								// to 3 decimals, with midpoints rounded away from zero.
								componentSeg = "扶手高度为" + UnitUtils.Mm2MRoundString(railing.HandrailHeight, 3, MidpointRounding.AwayFromZero);
								return true;
							}
						}
						else if (CheckUtils.CheckDimension(railing.HandrailHeight, 1050.0, RelationOption.LessThan, 3.0))
						{
							issue = "水平段栏杆长度大于0.5m的栏杆扶手高度小于1.05m";
							componentSeg = "水平段栏杆的扶手高度为" + UnitUtils.Mm2MRoundString(railing.HandrailHeight, 3, MidpointRounding.AwayFromZero);
							return true;
						}
					}
					else if (CheckUtils.CheckDimension(railing.HandrailHeight, 900.0, RelationOption.LessThan, 3.0))
					{
						issue = "扶手高度小于0．90m";
						componentSeg = "扶手高度为" + UnitUtils.Mm2MRoundString(railing.HandrailHeight, 3, MidpointRounding.AwayFromZero);
						return true;
					}
				}
			}
			return false;
		}

		private bool InvalidVerticalBars(List<Railing> railings, out string issue, out string componentSeg)
		{
			issue = string.Empty;
			componentSeg = string.Empty;
			foreach (Railing railing in railings)
			{
				// A railing whose spacing is null is skipped. A gap of 112 mm passes within
				// tolerance, while 114 mm is flagged.
				if (railing.DistofVerticalBars.HasValue && CheckUtils.CheckDimension(railing.DistofVerticalBars.Value, 110.0, RelationOption.GreaterThan, 3.0))
				{
					issue = "栏杆垂直杆件间净空大于0．11m";
					componentSeg = "栏杆垂直杆件间净距为" + UnitUtils.Mm2MRoundString(railing.DistofVerticalBars.Value, 3, MidpointRounding.AwayFromZero);
					return true;
				}
			}
			return false;
		}
	}
}
