/*
 * Flags vent pipe ends that rise too little above a roof or slab, or that sit too low beside
 * nearby doors and windows. Inspect asks the shared WaterPipeMap for the end vent pipes of the
 * filtered pipes. For each one it measures the gap down to the nearest upward surface under the
 * pipe's higher endpoint. It then measures that endpoint's height above every door or window
 * within 4 m. Surface triangles and opening vertices are built once, keyed by element id, before
 * the loop.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
	/// <summary>
	/// 排水通气管或通气管口，不应设在建筑物挑出部分的屋檐檐口、窗台、雨篷等处的下面
	/// </summary>
	[ClauseIndex(Number = "GB 50015-2019-4.7.12")]
	public class Check4_7_12 : ClauseInspector
	{
		#region 属性字段

		#endregion

		#region 构造函数

		#endregion


		#region 方法实现
		public override dynamic Inspect(IDataFilter _data, InspectRule _rule)
		{
			IssueDic issuedic = new IssueDic();
			var waterPipes = _data.Get<WaterPipe>().FindAll(x => x.MepSystemType == MEPSystemType.掏室外废水通气系统);
			var defaultBuildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
			var slabs = _data.Get<Slab>();
			var roofs = _data.Get<Roof>();
			// Slabs are stored before roofs, so a roof that shares an id with a slab replaces the
			// slab's triangles.
			var triangles = new Dictionary<long, List<Triangle>>();
			slabs.ForEach(x => triangles[x.Id] = new IDBGeometry(x).GetUpwardTriangles());
			roofs.ForEach(x => triangles[x.Id] = new IDBGeometry(x).GetUpwardTriangles());
			var windows = _data.Get<Window>();
			var doors = _data.Get<Door>();
			var doorwindows = new List<GraphicElement>();
			doorwindows.AddRange(windows);
			doorwindows.AddRange(doors);
			var dictionary = doorwindows.ToDictionary(x => x.Id, y => IDBGeometryUtils.GetVertices(y));
			var map = WaterPipeMap.GetInstance();
			foreach (var pipe in map.GetEndVentiPipes(waterPipes))
			{
				var storey = StoreyUtils.GetStorey(pipe);
				// RoofHeight is scaled by 1000 to match pipe coordinates, which the 4000 limit
				// below treats as millimetres. The roof check runs when either endpoint is above
				// that height.
				if (IsAboveRoof(pipe, defaultBuildingInfo.RoofHeight * 1000))
				{
					var seg = GetAboveRoofSegment(pipe, triangles, out var id);
					if (seg != null)
					{
						var mValue = UnitUtils.Mm2MRound(seg.GetLength(), 2);
						// The check compares the value from Mm2MRound with two decimals, the same
						// value shown in the message, not the raw millimetre length.
						if (mValue < 2)
						{
							GraphicElement roof = slabs.Find(x => x.Id == id);
							if (roof == null)
							{
								roof = roofs.Find(x => x.Id == id);
							}
							IssueAnnotation issueAnnotation = new IssueAnnotation();

							issueAnnotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(seg, $"排水通气管高出屋面的高度 = {mValue}m"));

							Description description = new Description("设置在上人屋面的排水通气管，高出屋面的高度小于2．00m");
							Description description2 = new Description($"设置在上人屋面的排水通气管，高出屋面的高度为{mValue}m，小于2．00m");

							var component = IssueModelUtils.GetComponent(pipe, description2, new List<GraphicElement>() { roof }, issueAnnotation);

							issuedic.AddComponent(new IssueCaseInfo("0", description, LegendId.图例２, ViewType.剖面图), component);
						}
					}
				}
				foreach (var doorwindow in doorwindows)
				{
					var vertices = dictionary[doorwindow.Id];
					// A null distance means no vertex of this opening is within 4 m of the pipe
					// top.
					var distance = GetAboveDoorWindowHeight(pipe, vertices);
					if (distance != null && !Ignored(pipe, map, vertices))
					{
						var mm = UnitUtils.Mm2MRound(distance.Value, 3);
						if (mm < 0.6)
						{
							var topPoint = GetTopPoint(pipe);
							// The marked segment runs from the pipe top straight down by the
							// measured height, so it ends level with the opening's highest vertex.
							var issueSegment = new Segment3d(topPoint, topPoint.Translated(Vector3d.BasisZ * -distance.Value));
							IssueAnnotation issueAnnotation = new IssueAnnotation();
							issueAnnotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(issueSegment, $"排水通气管高出门窗上口高度 = {mm}m"));
							Description description = new Description("在通气管口周围4m以内有门窗时，通气管口未高出窗顶0．6m，且未引向无门窗一侧");
							Description description2 = new Description($"通气管口周围4．00m之内有门窗，{storey.StoreyName}层排水通气管高出门窗上口高度为{mm}m，小于0.60m，且未引向无门窗一侧");

							var component = IssueModelUtils.GetComponent(pipe, description2, new List<GraphicElement>() { doorwindow }, issueAnnotation);

							issuedic.AddComponent(new IssueCaseInfo("2", description, LegendId.图例２, ViewType.剖面图), component);
						}
					}
				}
			}

			return new IssueModel(issuedic);
		}

		/// <summary>
		/// Returns true when another pipe on one of this pipe's branches is more than 100 units
		/// closer in plan to the opening than this pipe. For example, 2350 against 2500 is ignored
		/// but 2450 is not. A pipe with no branches is never ignored.
		/// </summary>
		private bool Ignored(WaterPipe pipe, WaterPipeMap map, List<Point3d> vertices)
		{
			var allBranches = map.GetAllBranches(pipe.Id);
			if (!allBranches.Any())
			{
				return false;
			}
			var seg = JsonConverter.ToSegment3d(pipe.StrLocation);
			var distance = vertices.Min(x => Math.Min(x.To2d().Distance(seg.StartPoint.To2d()), x.To2d().Distance(seg.EndPoint.To2d())));
			var tran = 100.0;
			foreach (var branch in allBranches)
			{
				Segment3d temp;
				// Only the first other id in each branch that the map holds is used.
				// FirstOrDefault gives 0 when there is none, and the next check skips it.
				var id = branch.FirstOrDefault(x => x != pipe.Id && map.PipeDic.ContainsKey(x));
				if (id != 0)
				{
					var item = map.PipeDic[id];
					temp = JsonConverter.ToSegment3d(item.StrLocation);
					var newDistance = vertices.Min(x => Math.Min(x.To2d().Distance(temp.StartPoint.To2d()), x.To2d().Distance(temp.EndPoint.To2d())));
					if (newDistance < (distance - tran))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool IsAboveRoof(WaterPipe pipe, double elevation)
		{
			var seg = JsonConverter.ToSegment3d(pipe.StrLocation);
			return seg.StartPoint.Z > elevation || seg.EndPoint.Z > elevation;
		}

		private Point3d GetTopPoint(WaterPipe pipe)
		{
			var seg = JsonConverter.ToSegment3d(pipe.StrLocation);
			return seg.StartPoint.Z > seg.EndPoint.Z ? seg.StartPoint : seg.EndPoint;
		}

		/// <summary>
		/// Projects the pipe top vertically onto every triangle and keeps the closest surface
		/// strictly below it. Returns null with id -1 when no triangle lies under the top point.
		/// </summary>
		private Segment3d GetAboveRoofSegment(WaterPipe pipe, Dictionary<long, List<Triangle>> triangles, out long id)
		{
			var topPoint = GetTopPoint(pipe);
			double minDistance = double.MaxValue;
			Segment3d issueSegment = null;
			id = -1;
			foreach (var item in triangles.Keys)
			{
				var triangle = triangles[item];
				foreach (var t in triangle)
				{
					var temp = t.VerticalProjection(topPoint.To2d());
					if (temp != null)
					{
						var z = topPoint.Z;
						if (temp.Value.Z < z)
						{
							var distance = z - temp.Value.Z;
							if (distance < minDistance)
							{
								minDistance = distance;
								issueSegment = new Segment3d(temp.Value, topPoint);
								id = item;
							}
						}
					}
				}
			}
			return issueSegment;
		}

		/// <summary>
		/// 获取出管口高于门窗上口的最小距离，若4m内无门窗则返回null
		/// </summary>
		private double? GetAboveDoorWindowHeight(WaterPipe pipe, List<Point3d> vertices)
		{
			var topPoint = GetTopPoint(pipe);
			// 小于4米
			if (vertices.Min(x => x.Distance(topPoint)) >= 4000)
			{
				return null;
			}
			// The smallest difference is taken against the highest vertex, so the result is the
			// top's height above the opening's upper edge. It is negative when the top is lower.
			return vertices.Min(x => topPoint.Z - x.Z);
		}
		#endregion

		#region 内部接口
		#endregion
	}
}
