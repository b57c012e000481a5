/*
 * For residential buildings only, this finds underground doors whose fire-proof level is 无 or
 * ordered after 乙级. It flags each such door that connects to a basement commercial space, or to
 * both an elevator lobby and a basement. All findings are grouped under one case in the returned
 * IssueModel.
 */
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
            // A non-residential building returns null rather than an empty IssueModel, so the
            // clause produces no result at all.
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            Description description1 = new Description("直通住宅单元的地下楼、电梯间入口处未设置乙级防火门", false);
            IssueDic issues = new IssueDic();
            // Doors and rooms are both limited to underground storeys first, so only connections
            // there are examined.
            List<Door> undergroundDoors = _data.Get<Door>().FindAll(d => StoreyUtils.IsUndergroundStorey(d));
            List<Space> undergroundRooms = _data.GetRooms().FindAll(d => StoreyUtils.IsUndergroundStorey(d));
            List<Space> elevatorLobbies = undergroundRooms.FindAll(r => r.Is(SpaceCategory.电梯厅));
            List<Space> basementShops = undergroundRooms.FindAll(r => r.Is(SpaceCategory.地下室商业));
            List<Space> basements = undergroundRooms.FindAll(r => r.Is(SpaceCategory.地下室));
            // 设置的门不是甲级或乙级防火门
            foreach (Door door in undergroundDoors)
            {
                Description description2 = new Description("直通住宅单元的地下楼、电梯间入口处" + door.Name + "未设置乙级防火门", false);
                // This depends on the FireProofLevel enum order: 无 is excluded explicitly, and any
                // value ordered after 乙级 also fails, while 乙级 and values before it pass.
                if(door.FireProofLevel == FireProofLevel.无 || door.FireProofLevel > FireProofLevel.乙级)
                {
                    if (door.ConnectToSpaces(basementShops))
                    {
                        Component component = door.GetComponent(description2, null, null);
                        // Every finding shares case id "0" and the generic description1, while
                        // description2 carries the door's name on the component.
                        issues.AddComponent(new IssueCaseInfo("0", description1, 0, 0), component);
                    }
                    // Touching a lobby alone is not enough; the door must connect to both a lobby
                    // and a basement room.
                    if (door.ConnectToSpaces(elevatorLobbies) && door.ConnectToSpaces(basements))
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
