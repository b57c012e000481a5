/*
 * Flags building storeys that have no sprinkler when the building is a first- or second-class
 * high-rise civil building or a residence taller than 100. The category labels gathered in
 * buildType feed both the rectification text and each storey's description. If no label applies,
 * the check returns null instead of an IssueModel.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;


namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.3.3")]
    public class Check8_3_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();
            var buildingInfo = _data.GetDefaultBuildingInfo();
            //建筑分类
            Description buildType = new Description();
            if (buildingInfo.CivilRating == CivilBuildingCategory.HighCivilBuilding1)
                buildType.Append("一类高层公共建筑及其地下、半地下室", "");
            else if (buildingInfo.CivilRating == CivilBuildingCategory.HighCivilBuilding2)
                buildType.Append("二类高层公共建筑及其地下、半地下室", "");
            if (buildingInfo.IsResidence() && buildingInfo.GetBuildingHeight() > 100)
                buildType.Append("建筑高度大于100m的住宅建筑", "");
            if (!buildType.IsValid())
                return null;
            //问题描述
            Description controlType = new Description(string.Format("{0}未设置自动灭火系统", buildType), false);

            // Grouping sprinklers by StoreyId lets each storey be tested with one lookup. For
            // example, with three storeys and sprinklers only on the first two, only the third
            // storey's id is missing and only that storey is reported.
            var dicFor = _data.Get<Sprinkler>().ToLookup(x => x.StoreyId);
            //遍历每个楼层是否有自动灭火系统
            foreach (var storey in StoreyUtils.GetBuildingStoreys())
            {
                if (!dicFor.Contains(storey.Id))
                {
                    Description compoDes = new Description(string.Format("{0}中的{1}层未设置自动灭火系统", buildType, storey.StoreyName), false);
                    var component = storey.GetComponent(compoDes);
                    issue.AddComponent(new IssueCaseInfo("1"
                                                   , controlType //条文整改项
                                           , LegendId.None, ViewType.ThreeView), component); //构件信息
                }
            }

            return new IssueModel(issue);
        }
    }
}
