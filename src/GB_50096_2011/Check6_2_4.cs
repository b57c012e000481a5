/*
 * For residential buildings, measures the shortest connecting path between every pair of safety
 * exits on each storey and grades it against a minimum spacing. Exits come from CheckUtils and are
 * split per storey, and each storey's graph is used to find paths. Each pair that has a path gets
 * one component: Pass when the distance reaches the minimum, Warning otherwise. All components go
 * under a single issue case, and non-residential buildings return null.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
	[ClauseIndex(Number = "GB 50096-2011-6.2.4")]
	public class Check6_2_4 : ClauseInspector
	{
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
			if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
			{
				return null;
			}
			IssueDic issueDic = new IssueDic();
			Description description = new Description("安全出口应分散布置，两个安全出口的距离不应小于5m", false);
			double minExitDistance = 5.0;
			List<Storey> storeys = _data.Get<Storey>();
			List<GraphicElement> safetyExitsForDistance = CheckUtils.GetSafetyExitsForDistance();
			foreach (Storey storey in storeys)
			{
				StoreyGraph storeyGraph = ModelGraph.GetStoreyGraph(storey);
				List<GraphicElement> storeyExits = safetyExitsForDistance.FindAll((GraphicElement x) => StoreyUtils.IsOnStorey(x, storey));
				// Each unordered pair is visited once, so a storey with 3 exits yields pairs
				// (0,1), (0,2), (1,2). A storey with 0 or 1 exit yields none.
				for (int i = 0; i < storeyExits.Count - 1; i++)
				{
					for (int j = i + 1; j < storeyExits.Count; j++)
					{
						EvacuationPath? evacuationPath = new CalculateMinDistance(storeyGraph, storeyExits[i], storeyExits[j], false).GetEvacuationPath(DoorLocation.VertexPoint);
						// A pair with no path between its exits gets no component, neither pass
						// nor warning.
						if (evacuationPath != null)
						{
							double distance = evacuationPath.Value.GetDistance(EvacuationPath.DistanceType.ConnectDoor);
							// The comparison uses a 1E-06 tolerance, so a distance equal to the
							// minimum passes.
							bool flag = distance.IsNotLess(minExitDistance, 1E-06);
							string value = flag ? "满足" : "不满足";
							ComponentResult result = flag ? ComponentResult.Pass : ComponentResult.Warning;
							Description description2 = new Description(string.Concat(new object[]
							{
								"位于",
								storey.StoreyName,
								"层相邻两个安全出口最近边缘之间的水平距离为",
								UnitUtils.ToMString(distance),
								"，不应小于",
								UnitUtils.ToMString(minExitDistance),
								"，",
								value,
								"要求"
							}), false);
							IssueAnnotation issueAnnotation = new IssueAnnotation();
							// The path is lifted to the storey's elevation and labelled with the
							// second exit's type name.
							issueAnnotation.AddIssuePolyline(IssueModelUtils.GetIssuePolyline(evacuationPath.Value.GetPath3d(storey.Elevation), "距离" + storeyExits[j].TypeName + "的距离 = " + UnitUtils.ToMString(distance), PolylineType.AmendPath, AnnotationColor.Blue, 5));
							List<IDBObject> relatedExits = new List<IDBObject>
							{
								storeyExits[j]
							};
							// The first exit of the pair owns the component, and the second is
							// attached as its related object.
							Component component = IssueModelUtils.GetComponent(result, storeyExits[i], description2, relatedExits, issueAnnotation);
							issueDic.AddComponent(new IssueCaseInfo("0", description, LegendId.ExitInterval, ViewType.Plane), component);
						}
					}
				}
			}
			return new IssueModel(issueDic, null);
		}
	}
}
