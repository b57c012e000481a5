using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 地下楼、电梯间入口处是否设置乙级防火门检查
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.9.6")]
    public class Check6_9_6 : ClauseInspector
    {
        private const float doorHeightThreshold = 300f; //(门高)阈值
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            Description description1 = new Description("直通住宅单元的地下楼、电梯间入口处未设置乙级防火门", false);
            IssueDic issues = new IssueDic();
            List<Door> list1 = _data.Get<Door>().FindAll(d => StoreyUtils.IsUndergroundStorey(d));
            List<Space> list2 = _data.GetRooms().FindAll(d => StoreyUtils.IsUndergroundStorey(d));
            List<Space> source1 = list2.FindAll(r => r.Is(SpaceCategory.电梯厅));
            List<Space> source2 = list2.FindAll(r => r.Is(SpaceCategory.地下室商业));
            List<Space> list3 = list2.FindAll(r => r.Is(SpaceCategory.地下室));
            // 设置的门不是甲级或乙级防火门
            foreach (Door door in list1)
            {
                Description description2 = new Description("直通住宅单元的地下楼、电梯间入口处" + door.Name + "未设置乙级防火门", false);
                if(door.FireProofLevel == FireProofLevel.无 || door.FireProofLevel > FireProofLevel.乙级)
                {
                    if (door.ConnectToSpaces(source2))
                    {
                        Component component = door.GetComponent(description2, null, null);
                        issues.AddComponent(new IssueCaseInfo("0", description1, 0, 0), component);
                    }
                    if (door.ConnectToSpaces(source1) && door.ConnectToSpaces(list3))
                    {
                        Component component = door.GetComponent(description2, null, null);
                        issues.AddComponent(new IssueCaseInfo("0", description1, 0, 0), component);
                    }
                }
            }
            return new IssueModel(issues, null);
        }
    }
}
