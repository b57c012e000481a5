/*
 * Reports each non-empty storey whose floor elevation is below the ground elevation when no drain
 * pump, or no collecting well, is found on or under it. Pumps come from PumpUtils rather than the
 * data filter, while wells come from the data. A missing pump and a missing well are reported as
 * separate cases, so one storey can yield both.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
	/// <summary>
	/// 建筑物室内地面低于室外地面时，应设污水集水池、污水泵或成品污水提升装置外，还应在室内的适当位置设水封装置
	/// </summary>
	[ClauseIndex(Number = "GB 50015-2019-4.8.1")]
	public class Check4_8_1 : ClauseInspector
    {
		#region 属性字段

		#endregion

		#region 构造函数

		#endregion


		#region 方法实现
		public override dynamic Inspect(IDataFilter _data, InspectRule _rule)
		{
			IssueDic issuedic = new IssueDic();
			var height = BuildingInfoUtils.GetDefaultBuildingInfo(_data).GroundElevation * 1000;
			var pumps = PumpUtils.GetDrainPump();
			var wells = _data.Get<CollectingWell>();
			var storeys = _data.Get<Storey>();
			Description b1 = new Description($"建筑物室内地面低于室外地面，未设置污水集水池、污水泵或成品污水提升装置");

			foreach (var storey in storeys)
			{
				if (StoreyUtils.IsEmpty(storey))
				{
					continue;
				}
				// Ground elevation is scaled by 1000 before the comparison, and a storey exactly
				// at ground level is skipped.
				if (storey.Elevation >= height)
				{
					continue;
				}
				var hasPump = pumps.Any(x => IsBelowOrOnStorey(x, storey));
				var hasWell = wells.Any(x => IsBelowOrOnStorey(x, storey));
				if (!hasPump)
				{
					Description b2 = new Description("建筑物" + storey.StoreyName + $"层室内地面低于室外地面，未设置水泵或成品污水提升装置");
					var ic = IssueModelUtils.GetComponent(storey, b2);
					var lid = LegendId.图例１;
					var c = ViewType.剖面图;
					var element = new IssueCaseInfo("0", b1, lid, c);

					issuedic.AddComponent(element, ic);
				}
				if (!hasWell)
				{
					Description b3 = new Description("建筑物" + storey.StoreyName + $"层室内地面低于室外地面，未设置污水集水池");
					var ic = IssueModelUtils.GetComponent(storey, b3);
					var lid = LegendId.图例１;
					var c = ViewType.剖面图;
					var element = new IssueCaseInfo("2", b1, lid, c);

					issuedic.AddComponent(element, ic);
				}
			}

			return new IssueModel(issuedic);
		}

		/// <summary>
		/// An element counts when StoreyUtils.IsBelowStorey holds for this storey and the element's
		/// own storey, or when the element lies on this storey.
		/// </summary>
		private bool IsBelowOrOnStorey<T>(T obj, Storey storey) where T : GraphicElement
		{
			var ownStorey = StoreyUtils.GetStorey(obj);
			return StoreyUtils.IsBelowStorey(storey, ownStorey) || StoreyUtils.IsOnStorey(obj, storey);
		}
		#endregion

		#region 内部接口
		#endregion
	}
}
