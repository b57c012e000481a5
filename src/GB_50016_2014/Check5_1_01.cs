/*
 * Implements fire-code clause inspectors for building classification, underground use, site
 * selection, site arrangement and general layout. Each class is tied to its clause number by the
 * ClauseIndex attribute and either overrides Inspect or inherits its behaviour from CheckByRule.
 * Check5_1_1 reads the default building info and returns null for non-civil buildings. Otherwise
 * it picks a title and a pass check from the civil rating, then wraps one component, labelled with
 * the building's category and height, in an IssueModel. Check5_1_2 returns an IssueModel with an
 * empty issue dictionary.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 建筑分类和耐火等级
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.1.1")]
    public class Check5_1_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Non-civil buildings yield null rather than an IssueModel, so this clause produces no
            // result for them.
            if (!BuildingInfoUtils.IsCivil(info))
            {
                return null;
            }
            Description desTitle = null;
            bool result = false;
            // Each rating pairs a title with its matching check. A rating not listed here leaves
            // the title null and result false, so the component is reported as False.
            switch (info.CivilRating)
            {
                case CivilBuildingCategory.L1House:
                    desTitle = new Description("单、多层民用住宅建筑，建筑高度不大于27m");
                    result = BuildingInfoUtils.CheckLowRiseCivilResidence(info);
                    break;
                case CivilBuildingCategory.H1House:
                    desTitle = new Description("一类高层住宅建筑，建筑高度大于54m");
                    result = BuildingInfoUtils.CheckOneHighCivilResidence(info);
                    break;
                case CivilBuildingCategory.H2House:
                    desTitle = new Description("二类高层住宅建筑，建筑高度大于27m，但不大于54m");
                    result = BuildingInfoUtils.CheckTwoHighCivilResidence(info);
                    break;
                case CivilBuildingCategory.L1Public:
                    desTitle = new Description("单、多层公共建筑：1.建筑高度大于24m的单层公共建筑。2.建筑高度不大于24m的其他公共建筑。");
                    result = BuildingInfoUtils.CheckLowRiseCivilPublic(info);
                    break;
                case CivilBuildingCategory.H1Public:
                    desTitle = new Description("一类高层公共建筑：建筑高度大于50m的公共建筑（非单层）；建筑高度大于24m的医疗建筑、重要公共建筑、独立建造的老年人照料设施。");
                    result = BuildingInfoUtils.CheckOneHighCivilPublic(info);
                    break;
                case CivilBuildingCategory.H2Public:
                    desTitle = new Description("二类高层公共建筑：除一类高层公共建筑外的其他高层公共建筑（非单层）");
                    result = BuildingInfoUtils.CheckTwoHighCivilPublic(info);
                    break;
                default:
                    break;
            }
            var issueCaseInfo = new IssueCaseInfo(ClauseId, desTitle);
            var componentResult = result ? ComponentResult.True : ComponentResult.False;
            var desResult = new Description();
            // The label is chosen from the building's function rather than from the rating, so it
            // is built independently of the switch above.
            if (BuildingInfoUtils.IsResidence(info))
            {
                desResult.Append("住宅建筑");
            }
            else
            {
                // Order matters: the single-storey test comes first, so a single-storey medical
                // building is labelled as a single-storey public building, not as a medical one.
                if (BuildingInfoUtils.CheckSingleStorey(info))
                {
                    desResult.Append("单层公共建筑");
                }
                else if (BuildingInfoUtils.IsMedical(info))
                {
                    desResult.Append("医疗建筑");
                }
                else if (info.IsImportantPublicBuilding)
                {
                    desResult.Append("重要公共建筑");
                }
                else if (info.MainFunctionCategory == MainFunctionCategory.OtherPublicBuildings
                    && info.SubFunctionCategory == SubFunctionCategory.OldAgeCare)
                {
                    desResult.Append("独立建造的老年人照料设施");
                }
                else
                {
                    desResult.Append("非单层公共建筑");
                }
            }
            // For a residence with a BuildingHeight of 30 that passes its check, the full text
            // becomes 住宅建筑, 建筑高度为30m，符合规范要求.
            desResult.Append($", 建筑高度为{ info.BuildingHeight}m");
            desResult.Append(result ? "，符合规范要求" : "，不符合规范要求");
            // The component carries the True/False outcome together with the building info, and it
            // is added as the single case under this clause's title.
            var component = IssueModelUtils.GetComponent(componentResult, info, desResult);
            var issueDic = new IssueDic();
            issueDic.AddComponent(issueCaseInfo, component);
            return new IssueModel(issueDic);
        }
    }

    /// <summary>
    /// 地下、半地下建筑的使用
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.1.2")]
    internal class Check5_1_2 : ClauseInspector
    {
        /// <summary>
        /// Returns an empty issue dictionary whatever the data or rule, so this clause never
        /// reports a component.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            return new IssueModel(new IssueDic());
        }
    }

    /// <summary>
    /// 建设用地的选择
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.1.3")]
    public class Check5_1_3 : CheckByRule
    {
    }

    /// <summary>
    /// 场地的设置
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.1.3A")]
    public class Check5_1_3A : CheckByRule
    {
    }

    /// <summary>
    /// 总平面的防火布局
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.1.4")]
    public class Check5_1_4 : CheckByRule
    {
    }
}
