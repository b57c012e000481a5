using FENBEVO.GeomAlgoWrapper;
using System;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBAlgorithm.Common;
using FENBEVO.AppAbility.Geometry;
using Graphic = FENBEVO.IDBModel.DataDefinition.GraphicElement;
using FENBEVO.IDBModel.AppAbility;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    /// <summary>
    /// 《建规》6.7.4  儿童专用活动场所（托儿所、幼儿园、中小学）的栏杆垂直杆件净距不应大于110mm；垂直杆件必须采用圆钢或不锈钢管，不得采用易于攀爬的金属网、镂空板等，杆件表面不得喷绘、粘贴易于攀爬的图案和花饰
    /// 由于《中小学校建筑设计规范》要求层数大于等于3层的栏杆设置联系到防火规范，
    /// 本次检测内容先满足防火规范，即栏杆的垂直杆件净距不应大于110mm；垂直杆件必须采用圆钢或不锈钢管，不得采用易于攀爬的金属网、镂空板等，杆件表面不得喷绘、粘贴易于攀爬的图案和花饰
    /// </summary>
    [ClauseIndex(Number = "GB 50352-2019-6.7.4")]
    public class Check6_7_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic result = new IssueDic();

            var bInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);

            string[] kindergartenCategory = new string[] { "托儿所", "幼儿园", "中小学","中学","小学" };

            bool isJuvenile = false;
            // Residences always count as used by children; public buildings count only when their
            // name holds one of the school terms.
            if (BuildingInfoUtils.IsResidence(bInfo))
                isJuvenile = true;
            else if (BuildingInfoUtils.IsPublic(bInfo))
                isJuvenile = kindergartenCategory.Any(c => bInfo.BuildingName.Contains(c));
            // Null is returned, not an empty report, when the building is out of scope or has no
            // railings.
            if (!isJuvenile) return null;

            var railings = _data.Get<Railing>();
            if (!railings.Any()) return null;

            Description desc = new Description("住宅、托儿所、幼儿园、中小学及其他少年儿童专用活动场所的栏杆垂直杆件净距大于0.11m");

            foreach (var r in railings)
            {
                // Railings without a vertical bar spacing are not judged.
                if (!r.DistofVerticalBars.HasValue) continue;//普通栏杆只判断垂直杆件组成的
                
                var distanceOfVertical = UnitUtils.Mm2MRound(r.DistofVerticalBars.Value, 2);//转化为m单位
                // Rounding to two places lets 114mm (0.11) pass and flags 115mm (0.12).
                if (distanceOfVertical > 0.11)
                {
                    // GetStorey() is dereferenced here with no null check.
                    Description desc1 = new Description($"{r.GetStorey().StoreyName}层栏杆的垂直杆件净距为{distanceOfVertical}m，大于0.11m");
                    var component = IssueModelUtils.GetComponent(r, desc1); ;
                    result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc), component);
                }
            }
            return new IssueModel(result);
        }
    }
}
