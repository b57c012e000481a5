/*
 * Reports roof drains and rain pipes whose rainfall duration divided by 60 is not 5, listing the
 * elements reached through their branches in the shared WaterPipeMap. Roots and branch members are
 * taken out of a pool of rain pipes, roof drains, fittings and valves, so each element is reported
 * under at most one root.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
	/// <summary>
	/// 雨水用管道应采用耐腐蚀和安装密封性能好的管材、管件。公共建筑的雨水悬吊管吸气式破虹管系统，建筑屋面的雨水排水设计降雨历时应按５min计算
	/// </summary>
	[ClauseIndex(Number = "GB 50015-2019-5.2.3")]
    public class Check5_2_3 : ClauseInspector
    {
		#region 属性字段
		private const double RainDuration = 5;
		#endregion

		#region 构造函数

		#endregion


		#region 方法实现
		public override dynamic Inspect(IDataFilter _data, InspectRule _rule)
		{
			IssueDic issuedic = new IssueDic();
			var pipes = _data.Get<WaterPipe>().FindAll(t => t.MepSystemType == MEPSystemType.雨水系统);
			// With no rain pipes, null is returned rather than an empty IssueModel.
			if (!pipes.Any())
			{
				return null;
			}
			var roofDrains = _data.Get<RoofDrain>();
			var copys = new List<GraphicElement>(pipes);
			copys.AddRange(roofDrains);
			copys.AddRange(_data.Get<PipeFitting>());
			copys.AddRange(_data.Get<Valve>());
			var map = WaterPipeMap.GetInstance();
			Description description = new Description("屋面雨水排水设计降雨历时未按5min计算");
			//起始管道测试
			var roots = new List<GraphicElement>(roofDrains);
			roots.AddRange(pipes);
			foreach (var root in roots)
			{
				// A root already claimed by an earlier root's branches is skipped. The root is
				// removed from the pool even when its duration is correct.
				if (!copys.Contains(root))
				{
					continue;
				}
				copys.Remove(root);
				double duration = 0;
				if(root is RoofDrain roofDrain)
				{
					// For example, 300 divided by 60 gives 5 and passes, while 600 gives 10 and is
					// reported.
					duration  = roofDrain.RainfallDuration / 60.0;
				}else if(root is WaterPipe pipe)
				{
					duration = pipe.RainfallDuration / 60.0;
				}
				if (duration.IsEqual(RainDuration))
				{
					continue;
				}
				var branches = map.GetAllBranches(root.Id);
				// A root with no branches is not reported, whatever its duration.
				if (!branches.Any())
				{
					continue;
				}
				var eles = new List<GraphicElement>();
				foreach (var branch in branches)
				{
					foreach (var item in branch)
					{
						var ge = FindGraphicElement(copys, item);
						if (ge == null)
						{
							continue;
						}
						eles.Add(ge);
					}
				}

				Description description2 = new Description($"屋面雨水排水设计降雨历时为{duration}min，未按5min计算");
				var ic = IssueModelUtils.GetComponent(root, description2, eles);
				var lid = LegendId.图例１;
				var c = ViewType.剖面图;
				var element = new IssueCaseInfo("2", description, lid, c);
				issuedic.AddComponent(element, ic);
			}
			return new IssueModel(issuedic);
		}

		/// <summary>
		/// Removing the match from the pool is what keeps later roots from claiming it again.
		/// </summary>
		private GraphicElement FindGraphicElement(List<GraphicElement> graphicElements, long id)
		{
			var ge = graphicElements.FirstOrDefault(x => x.Id == id);
			if (ge != null)
			{
				graphicElements.Remove(ge);
			}
			return ge;
		}
		#endregion

		#region 内部接口
		#endregion
	}
}
