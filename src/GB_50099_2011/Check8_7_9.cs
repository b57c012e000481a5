/*
 * Flags each stair-hall space in a primary or middle school project when no window satisfies
 * IsOutOfSpace against it. Every flagged space is reported under one shared description.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.7.9")]
    public class Check8_7_9 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }
            var stairs = _data.GetSpaces(SpaceCategory.HALL_STAIRS);
            var windows = _data.Get<Window>();
            var description = new Description("教学用房的楼梯间没有天然采光和自然通风", false);
            // The same text is used twice: once as the group heading and once as the per-space
            // component description.
            var description2 = new Description("教学用房的楼梯间没有天然采光和自然通风", false);
            foreach (var sc in stairs)
            {
                // Windows are not filtered by storey or location, so any single window in the
                // whole list that passes clears this stair space.
                if (windows.Any(x => x.IsOutOfSpace(sc))) continue;
                else
                {
                    var component = IssueModelUtils.GetComponent(sc, description2);
                    issueDic.AddComponent(description, 0, component);
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
