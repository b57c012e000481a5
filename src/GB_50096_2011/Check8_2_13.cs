/*
 * Checks vent pipe tops in residential buildings against two height rules and records each failure
 * as an issue. Inspect first stores the upward-facing triangles of every slab and roof in one
 * id-keyed dictionary, and the vertices of every door and window. It then walks the end vent pipes
 * returned by WaterPipeMap. Each pipe top is measured once against the nearest surface below it
 * and once against each opening within 4000 of it. Every helper takes the top point from the
 * pipe's StrLocation segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	/// <summary>
	/// Returns null for non-residential buildings; otherwise it returns an IssueModel, which may
	/// hold no issues.
	/// </summary>
	[ClauseIndex(Number = "GB 50096-2011-8.2.13")]
	public class Check8_2_13 : ClauseInspector
	{
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
			{
				return null;
			}
			IssueDic issueDic = new IssueDic();
			// Only pipes of system type PipeVent2 are candidates, and GetEndVentiPipes narrows
			// them further when the loop starts.
			List<WaterPipe> ventPipes = _data.Get<WaterPipe>().FindAll((WaterPipe x) => x.MepSystemType == MEPSystemType.PipeVent2);
			BuildingInformation defaultBuildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
			List<Slab> slabs = _data.Get<Slab>();
			List<Roof> roofs = _data.Get<Roof>();
			// Slab and roof triangles share this dictionary so GetAboveRoofSegment can search both
			// kinds in one pass.
			Dictionary<long, List<Triangle>> triangles = new Dictionary<long, List<Triangle>>();
			slabs.ForEach(delegate(Slab x)
			{
				triangles[x.Id] = new IDBGeometry(x).GetUpwardTriangles();
			});
			roofs.ForEach(delegate(Roof x)
			{
				triangles[x.Id] = new IDBGeometry(x).GetUpwardTriangles();
			});
			List<Window> windows = _data.Get<Window>();
			List<Door> doors = _data.Get<Door>();
			List<GraphicElement> doorsAndWindows = new List<GraphicElement>();
			doorsAndWindows.AddRange(windows);
			doorsAndWindows.AddRange(doors);
			// Vertices are computed once per opening here, not once per pipe, because the inner
			// loop visits every opening for every pipe.
			Dictionary<long, List<Point3d>> verticesDic = doorsAndWindows.ToDictionary((GraphicElement x) => x.Id, (GraphicElement x) => IDBGeometryUtils.GetVertices(x));
			foreach (WaterPipe waterPipe in WaterPipeMap.GetInstance().GetEndVentiPipes(ventPipes))
			{
				Storey storey = StoreyUtils.GetStorey(waterPipe);
				// RoofHeight is multiplied by 1000 to match the scale of the model Z coordinates,
				// the same scale as the 4000 radius below. The pipe qualifies when either endpoint
				// is above that level.
				if (IsAboveRoof(waterPipe, defaultBuildingInfo.RoofHeight * 1000.0))
				{
					long surfaceId;
					Segment3d aboveRoofSegment = GetAboveRoofSegment(waterPipe, triangles, out surfaceId);
					// Null means no slab or roof triangle lies directly below the top point, so
					// there is no height to measure and nothing is reported.
					if (aboveRoofSegment != null)
					{
						// The height is rounded to two decimals before the comparison, so the 2.0
						// limit applies to the value shown in the issue text.
						double heightAboveRoof = UnitUtils.Mm2MRound(aboveRoofSegment.GetLength(), 2, MidpointRounding.AwayFromZero);
						if (heightAboveRoof < 2.0)
						{
							// surfaceId is the id of the nearest surface below the pipe top. It may be a
							// slab or a roof, so slabs are searched first and roofs second.
							GraphicElement graphicElement = slabs.Find((Slab x) => x.Id == surfaceId);
							if (graphicElement == null)
							{
								graphicElement = roofs.Find((Roof x) => x.Id == surfaceId);
							}
							IssueAnnotation roofAnnotation = new IssueAnnotation();
							roofAnnotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(aboveRoofSegment, string.Format("排水通气管高出屋面的高度 = {0}m", heightAboveRoof)));
							Description subject = new Description("设置在上人屋面的排水通气管，高出屋面的高度小于2．00m", false);
							Description subject2 = new Description(string.Format("设置在上人屋面的排水通气管，高出屋面的高度为{0}m，小于2．00m", heightAboveRoof), false);
							Component component = IssueModelUtils.GetComponent(waterPipe, subject2, new List<GraphicElement>
							{
								graphicElement
							}, roofAnnotation);
							issueDic.AddComponent(new IssueCaseInfo("2", subject, LegendId.LID_RULE, ViewType.DEFAULT_VIEW), component);
						}
					}
				}
				// This check runs for every end vent pipe, whether or not it passed the roof test,
				// and can report one issue for each nearby opening.
				foreach (GraphicElement graphicElement2 in doorsAndWindows)
				{
					List<Point3d> openingVertices = verticesDic[graphicElement2.Id];
					double? aboveDoorWindowHeight = GetAboveDoorWindowHeight(waterPipe, openingVertices);
					if (aboveDoorWindowHeight != null)
					{
						double heightAboveOpening = UnitUtils.Mm2MRound(aboveDoorWindowHeight.Value, 3, MidpointRounding.AwayFromZero);
						if (heightAboveOpening < 0.6)
						{
							Point3d topPoint = GetTopPoint(waterPipe);
							// The marker runs straight down from the pipe top by the unrounded
							// height. When that height is negative, the segment points upward
							// instead.
							Segment3d heightSegment = new Segment3d(topPoint, topPoint.Translated(Vector3d.BasisZ * -aboveDoorWindowHeight.Value));
							IssueAnnotation openingAnnotation = new IssueAnnotation();
							openingAnnotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(heightSegment, string.Format("排水通气管高出门窗上口高度 = {0}m", heightAboveOpening)));
							Description subject3 = new Description("周围4．00m之内有门窗，排水通气管高出门窗上口高度小于0．60m", false);
							Description subject4 = new Description(string.Format("周围4．00m之内有门窗，{0}层排水通气管高出门窗上口高度为{1}m，小于0.60m", storey.StoreyName, heightAboveOpening), false);
							Component component2 = IssueModelUtils.GetComponent(waterPipe, subject4, new List<GraphicElement>
							{
								graphicElement2
							}, openingAnnotation);
							issueDic.AddComponent(new IssueCaseInfo("2", subject3, LegendId.LID_RULE, ViewType.DEFAULT_VIEW), component2);
						}
					}
				}
			}
			return new IssueModel(issueDic, null);
		}

		/// <summary>
		/// True when either endpoint's Z is strictly greater than elevation, so a pipe ending
		/// exactly at that level does not count.
		/// </summary>
		private bool IsAboveRoof(WaterPipe pipe, double elevation)
		{
			Segment3d segment3d = JsonConverter.ToSegment3d(pipe.StrLocation);
			return segment3d.StartPoint.Z > elevation || segment3d.EndPoint.Z > elevation;
		}

		/// <summary>
		/// Returns the endpoint with the larger Z. When both Z values are equal, it returns the end
		/// point.
		/// </summary>
		private Point3d GetTopPoint(WaterPipe pipe)
		{
			Segment3d segment3d = JsonConverter.ToSegment3d(pipe.StrLocation);
			if (segment3d.StartPoint.Z > segment3d.EndPoint.Z)
			{
				return segment3d.StartPoint;
			}
			return segment3d.EndPoint;
		}

		/// <summary>
		/// Projects the pipe top vertically onto every stored triangle and keeps the hit with the
		/// smallest gap below the top. For example, hits 300 and 1200 below the top give the 300
		/// one. Hits at or above the top are ignored, and on a tie the first hit found is kept.
		/// With no hit, the result is null and id stays -1.
		/// </summary>
		private Segment3d GetAboveRoofSegment(WaterPipe pipe, Dictionary<long, List<Triangle>> triangles, out long id)
		{
			Point3d topPoint = GetTopPoint(pipe);
			double minHeight = double.MaxValue;
			Segment3d result = null;
			id = -1L;
			foreach (long surfaceId in triangles.Keys)
			{
				foreach (Triangle triangle in triangles[surfaceId])
				{
					Point3d? point3d = triangle.VerticalProjection(topPoint.To2d());
					if (point3d != null && point3d.Value.Z < topPoint.Z)
					{
						double height = topPoint.Z - point3d.Value.Z;
						if (height < minHeight)
						{
							minHeight = height;
							result = new Segment3d(point3d.Value, topPoint);
							id = surfaceId;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null when every vertex is at least 4000 from the pipe top in 3D. Otherwise the
		/// height is measured to the highest vertex: a top at Z 12000 and vertices from 10000 to
		/// 11600 give 400, which rounds to 0.4 and fails the 0.6 limit.
		/// </summary>
		private double? GetAboveDoorWindowHeight(WaterPipe pipe, List<Point3d> vertices)
		{
			Point3d topPoint = GetTopPoint(pipe);
			if (vertices.Min((Point3d x) => x.Distance(topPoint)) >= 4000.0)
			{
				return null;
			}
			return new double?(vertices.Min((Point3d x) => topPoint.Z - x.Z));
		}
	}
}
