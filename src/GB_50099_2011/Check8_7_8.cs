/*
 * Reports, for primary and middle school projects, each wall that SpaceUtils.IsInSpace places
 * inside a stair-hall space. One component is made per wall and stair space pair. The stair space
 * is attached as a related element, and its storey name and space name go into the message.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.7.8")]
    public class Check8_7_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }
            //防疫情验收防火疏散-中小学的楼梯应符合的规定：
            //两相邻梯段间不应设置遮挡视线的隔墙
            var walls = _data.Get<Wall>();
            var stairs = _data.GetSpaces(SpaceCategory.HALL_STAIRS);
            var description = new Description("中小学校的楼梯两相邻梯段间不得设置遮挡视线的隔墙", false);

            foreach (var wall in walls)
            {
                // A wall found inside several stair spaces yields one issue for each of them.
                foreach (var item in stairs.FindAll(o => SpaceUtils.IsInSpace(wall, o)))
                {
                    var gg = new List<GraphicElement>() { item };
                    var description2 = new Description($"中小学校{StoreyUtils.GetStorey(item).StoreyName}层的{item.Name}相邻梯段间设置了遮挡视线的隔墙", false);
                    var component = IssueModelUtils.GetComponent(wall, description2, gg);
                    issueDic.AddComponent(description, 0, component);
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
