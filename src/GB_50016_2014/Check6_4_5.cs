/*
 * Checks clause 6.4.5 for outdoor stairs, taken to be shell stairs not inside any stair-hall
 * space; with none, it returns null. Each such stair at least 1000 tall is tested for railings
 * under 1100, net width under 900 and steps steeper than 45 degrees. The steps and platforms
 * hosted by these stairs are tested for fire resistance. Every door that FindNearbyStair places
 * next to one of them is tested for fire-proof level B and outward opening. Only results whose
 * description reports IsValid() become components in the returned IssueDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
	/// <summary>
	/// 《建筑设计防火规范》（GB 50016-2014）6.4.5（条文强制）室外疏散楼梯的净宽度不应小于0.90m，倾斜角度不应大于45°
	/// 疏散楼梯和疏散梯段的耐火极限不应低于0.25h，疏散楼梯的栏杆扶手的高度不应小于1.10m，楼梯应从首层到顶层直通室外，并宜在首层设置直接对外的出口
	/// 通向室外楼梯的门应采用乙级防火门，并应向外开启
	/// </summary>
	[ClauseIndex(Number = "GB 50016-2014-6.4.5")]
	public class Check6_4_5 : ClauseInspector
	{
		/// <summary>
		/// 查噶
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_rule"></param>
		/// <returns></returns>
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			var issueDic = new IssueDic();

			// 交通核集
			var scList = _data.GetSpaces(SpaceCategory.StairHall);

			// 初始化 楼梯集：非交通核里的楼梯
			var stairList = _data.Get<Stair>().Where(s => s.IsShell && !scList.Any(x => s.IsInSpace(x, true))).ToList();

			// 初始化 判定
			if (!stairList.Any())
			{
				// No outdoor stairs yields null rather than an empty IssueModel.
				return null;
			}

			// 初始化 栏杆扶手集
			var railings = _data.Get<Railing>();
			// 初始化 楼梯梯段集
			var steps = _data.Get<Step>();
			// 初始化 平台集
			var platforms = _data.Get<Platform>();
			// 初始化 栏杆扶手字典
			var railingDic = CheckUtils.GetObjectHostIdDictionary(railings);
			// 初始化 楼梯梯段字典
			var stepDic = CheckUtils.GetObjectHostIdDictionary(steps);

			// 检查楼梯本身
			foreach (var stair in stairList)
			{
				// 楼梯id
				long id = stair.Id;
				// 楼梯包围盒
				var bbox = IDBGeometryUtils.GetBoundingBox(stair);
				if (bbox == null)
				{
					// A stair with no bounding box skips its own checks but stays in stairIdDic
					// below, so its steps and platforms are still checked.
					continue;
				}
				// 楼梯底部
				double bottomZ = bbox.Min.Z;
				// 楼梯顶部
				double topZ = bbox.Max.Z;
				// 楼梯高度
				double stairHeight = topZ - bottomZ;
				// 楼梯高度大于等于一米才检查
				if (stairHeight >= 1000)
				{
					// ld collects the rules broken and becomes the case key; rd collects the
					// measured values and describes the component.
					var ld = new Description("室外疏散楼梯", true);
					var rd = new Description("室外疏散楼梯", true);
					var relatedObjects = new List<GraphicElement>();

					if (railingDic.ContainsKey(id))
					{
						var foundRailings = new List<Railing>();
						// Starts at MaxValue and falls to the lowest failing railing: railings of
						// 1050 and 980 are both attached, and 980 is the height reported. A
						// railing of exactly 1100 passes.
						var handrailHeight = double.MaxValue;
						foreach (var railing in railingDic[id])
						{
							if (railing.HandrailHeight < 1100)
							{
								foundRailings.Add(railing);
								handrailHeight = Math.Min(handrailHeight, railing.HandrailHeight);
							}
						}

						if (foundRailings.Any())
						{
							ld.Append($"栏杆扶手的高度小于1．10m", Separator.Br);
							rd.Append($"栏杆扶手的高度为" + UnitUtils.Mm2MRoundString(handrailHeight, 2), Separator.Br);
							relatedObjects.AddRange(foundRailings);
						}
					}

					double netWidth = StairUtils.GetTrdClearance(stair.Id);
					if (netWidth < 900)
					{
						ld.Append($"楼梯的净宽度小于0．90m", Separator.Br);
						rd.Append($"楼梯的净宽度为" + UnitUtils.Mm2MRoundString(netWidth, 2), Separator.Br);
					}

					if (stepDic.ContainsKey(id))
					{
						bool shouldFailed = false;
						double invalidAngle = double.MinValue;
						foreach (var step in stepDic[id])
						{
							var vertices = step.GetVertices();
							if (vertices.Any())
							{
								var rect = IDBGeometryUtils.GetInclinedRectangle3d(vertices);
								var v = new Vector3d(rect.Left.StartPoint, rect.Left.EndPoint);
								var z = v.Z;
								var xyMod = Math.Sqrt(v.X * v.X + v.Y * v.Y);
								// Angle of the step rectangle's left edge above the horizontal: a
								// rise of 300 over a run of 250 gives atan(1.2), about 50.2
								// degrees, which fails. An edge pointing downward gives a negative
								// angle and never fails.
								var angle = Math.Atan(z / xyMod) / Math.PI * 180;
								if (angle > 45)
								{
									shouldFailed = true;
									invalidAngle = Math.Max(invalidAngle, angle);
								}
							}
						}

						if (shouldFailed)
						{
							ld.Append($"倾斜角度大于45°", Separator.Br);
							rd.Append($"倾斜角度为{UnitUtils.RoundAwayFromZero(invalidAngle, 2)}°", Separator.Br);
						}
					}

					// The same rd.IsValid() test gates the step, platform and door components
					// below; nothing is recorded for a stair where it does not hold.
					if (rd.IsValid())
					{
						var component = IssueModelUtils.GetComponent(stair, rd, relatedObjects);
						issueDic.AddComponent(new IssueCaseInfo(ld), component);
					}
				}
			}

			// 检查梯段和平台
			var stairIdDic = stairList.ToDictionary(x => x.Id);
			// 检查梯段
			foreach (var step in steps)
			{
				// 梯段关联楼塔
				if (step.HostId.HasValue)
				{
					// 该梯段关联的楼塔属于本函数处理的室外梯段
					if (stairIdDic.ContainsKey(step.HostId.Value))
					{
						// 初始化描述
						var ld = new Description("室外疏散楼梯的梯段", true);
						// Steps need a fire resistance of 0.25 and combustion class A; steps with
						// no host, or hosted by a stair outside stairList, are skipped.
						var rd = new Description("室外疏散楼梯的梯段", true);

						// 检查耐火等级
						FireProtectionUtils.CheckFireResistanceInfo(step, 0.25, CombustionPerformance.A, ref ld, ref rd);

						// 合格判定
						if (rd.IsValid())
						{
							var component = IssueModelUtils.GetComponent(step, rd);
							issueDic.AddComponent(new IssueCaseInfo(ld), component);
						}
					}
				}
			}

			// 检查平台
			foreach (var platform in platforms)
			{
				// 平台关联楼塔
				if (platform.HostId.HasValue)
				{
					// 该平台关联的楼塔属于本函数处理的室外梯段
					if (stairIdDic.ContainsKey(platform.HostId.Value))
					{
						// 初始化描述
						var ld = new Description("室外疏散楼梯的平台", true);
						// Platforms are held to a resistance of 1 rather than the 0.25 used for
						// steps.
						var rd = new Description("室外疏散楼梯的平台", true);

						// 检查耐火等级
						FireProtectionUtils.CheckFireResistanceInfo(platform, 1, CombustionPerformance.A, ref ld, ref rd);

						// 合格判定
						if (rd.IsValid())
						{
							var component = IssueModelUtils.GetComponent(platform, rd);
							issueDic.AddComponent(new IssueCaseInfo(ld), component);
						}
					}
				}
			}

			// 检查通向室外楼梯的门
			// 门距离楼梯的临近距离的设置值，单位是毫米
			double tolerance = 200;
			// 初始化 门集
			var doors = _data.Get<Door>();
			// 初始化 房间集
			var rooms = _data.GetSpaces(SpaceCategory.Room);
			// Every door in the model is tested, not only doors on a given storey or in a
			// particular space.
			foreach (var door in doors)
			{
				// 用门的z坐标，x，y坐标和楼梯的OMBB2d做比较
				// 找到对应的楼梯
				var stair = FindNearbyStair(door, stairList, tolerance);
				if (stair != null)
				{
					var ld = new Description("通向室外楼梯的门", true);
					var rd = new Description("通向室外楼梯的门", true);
					// 防火设计是否合格
					if (!FireProtectionUtils.CheckFireProofLevel(door, FireProofLevel.B))
					{
						ld.Append($"未采用乙级防火门", Separator.Br);
						rd.Append($"未采用乙级防火门", Separator.Br);
					}

					// 门向外开启检验
					// 门的朝向
					if (door.ToRoomId.HasValue)
					{
						// 门的目标空间不是房间时判定未向外开启
						if (!rooms.Any(x => door.IsToSpace(x)))
						{
							// This fails only when the door has a ToRoomId whose target is not one
							// of the Room spaces; a door with no ToRoomId skips the test and
							// cannot fail it.
							ld.Append($"未向外开启", Separator.Br);
							rd.Append($"未向外开启", Separator.Br);
						}
					}

					if (rd.IsValid())
					{
						var component = IssueModelUtils.GetComponent(door, rd, new List<GraphicElement> { stair });
						issueDic.AddComponent(new IssueCaseInfo(ld), component);
					}
				}
			}
			return new IssueModel(issueDic, null);
		}

		// 门是否临近楼梯
		private Stair FindNearbyStair(Door door, List<Stair> stairList, double tolerance)
		{
			// A door whose location string does not parse to a point is never near any stair.
			var doorPoint3D = JsonConverter.ToPoint3d(door.StrLocation);
			if (!doorPoint3D.HasValue)
			{
				return null;
			}

			var doorPoint2d = doorPoint3D.Value.To2d();

			foreach (var stair in stairList)
			{
				var stairBox = IDBGeometryUtils.GetBoundingBox(stair);
				if (stairBox == null)
				{
					continue;
				}

				// 先确保门的z坐标在楼梯范围之内
				if (doorPoint3D.Value.Z < stairBox.Min.Z || doorPoint3D.Value.Z > stairBox.Max.Z + tolerance)
				{
					// The door must lie between the stair's bottom and its top plus tolerance. For
					// a stair spanning 0 to 3000 with tolerance 200, a door at 3150 is kept and
					// one at 3250 is skipped.
					continue;
				}

				// 这里的OMBB2d表示由min.z和max.z形成的长方体水平投影的2d最小包围盒
				var ombb2d = IDBGeometryUtils.GetOMBB(stair);
				if (ombb2d == null)
				{
					continue;
				}

				var v = new Vector2d(ombb2d.Center, doorPoint2d);
				var vu = Math.Abs(v.Dot(ombb2d.UAxis));
				// These are absolute projections of the centre-to-door vector onto the box's two
				// axes, so which side of the centre the door lies on does not matter.
				var vv = Math.Abs(v.Dot(ombb2d.VAxis));

				// 门的中心点在ombb2d两个轴向上超出的距离都小于tolerance，就认为这个门是临近楼梯的
				if (vu - ombb2d.ULength < tolerance && vv - ombb2d.VLength < tolerance)
				{
					// With ULength 1500, a projection of 1650 exceeds it by 150, under the
					// tolerance of 200, so the door counts as near along that axis. The first
					// stair in stairList order that matches is returned.
					return stair;
				}
			}

			return null;
		}
	}
}
