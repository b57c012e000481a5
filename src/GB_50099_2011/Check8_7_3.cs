/*
 * Runs three stair checks on every Step in a primary or middle school project: number of treads,
 * tread depth with riser height, and slope against 30°. The depth and height limits depend on the
 * default building information's sub-function category. Each check is a CheckUtils method that
 * takes a per-step description by ref. Its result, the step and that description go to
 * IssueModelUtils.GetComponent, and the component is added under the matching shared description.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.7.3")]
    public class Check8_7_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }
            //防疫情验收防火疏散-中小学的楼梯应符合的规定：
            //楼梯的坡度大于1:6.5(30度，不应大于30度)；
            //楼梯踏步的宽度不应小于0.26m，高度不应大于0.15m
            //楼梯改变方向时，每梯段的踏步级数不应少于3级，且不应超过18级
            double depth;
            double height;
            BuildingInformation primaryBuildingInformation = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Primary schools use a 260 mm tread depth and 150 mm riser limit. Every other school
            // type uses the middle-school 280 mm and 160 mm.
            if (primaryBuildingInformation.SubFunctionCategory == SubFunctionCategory.PrimarySchool)
            {
                depth = 260;
                height = 150;
            }
            else
            {
                depth = 280;
                height = 160;
            }

            var schoolSubFunctionCategoryDescription = SchoolUtils.GetSchoolSubFunctionCategoryDescription();
            var tredNumberDescription = new Description("中小学校内每个梯段的踏步级数不应少于3级，且不应超过18级", false);
            // The chosen depth and height are interpolated here, so the shared message always
            // matches the branch taken above.
            var depthHeightDescription = new Description($"各类{schoolSubFunctionCategoryDescription}内楼梯踏步的宽度不得小于{UnitUtils.Mm2MString(depth)}，高度不得大于{UnitUtils.Mm2MString(height)}", false);
            var slopeDescription = new Description("中小学校内楼梯的坡度不得大于30°", false);

            var steps = _data.Get<Step>();
            foreach (var item in steps)
            {
                // New descriptions are made for each step because the check methods receive them
                // by ref and may change or replace them.
                var description1 = new Description($"{schoolSubFunctionCategoryDescription}内的梯段的踏步级数为{item.TreadNumber}级", true);
                var component = IssueModelUtils.GetComponent(CheckUtils.CheckStepTreadNumber(item,ref description1), item, description1);
                issueDic.AddComponent(tredNumberDescription, 0, component);

                var description2 = new Description($"{schoolSubFunctionCategoryDescription}内的楼梯", true);
                // The limits passed here are the same depth and height chosen above, 260/150 or
                // 280/160 mm.
                var component2 = IssueModelUtils.GetComponent(CheckUtils.CheckStepDepthHeight(item, depth, height, ref description2), item, description2);               
                issueDic.AddComponent(depthHeightDescription, 0, component2);

                var description3 = new Description($"{schoolSubFunctionCategoryDescription}内楼梯梯段的坡度为", false);
                // The slope limit is passed as 30, matching the 30° stated in slopeDescription.
                var component3 = IssueModelUtils.GetComponent(CheckUtils.CheckStepSlope(item, 30, ref description3), item, description3);
                issueDic.AddComponent(slopeDescription, 0, component3);
            }
            return new IssueModel(issueDic);
        }
    }
}
