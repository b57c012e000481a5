/*
 * Checks each vehicle entrance's width: one-way entrances need at least 4 m and two-way entrances
 * at least 7 m. A too-narrow entrance with a parsable location gets a component with a width
 * dimension on its location segment, filed under a title that names the broken limit.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// 4.2.4.
    /// </summary>
    [ClauseIndexAttribute(Number = "JGJ 100-2015-4.2.4")]
    public class Check4_2_4 : ClauseInspector
    {
        /// <inheritdoc />
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueData = new IssueDic();

            List<VehicleEntrance> vehicleEntrances = _data.Get<VehicleEntrance>();
            foreach (VehicleEntrance en in vehicleEntrances)
            {
                // 标题描述
                Description title = new Description();

                // 错误描述
                Description content = new Description();
                // Widths are in millimetres and the branches are exclusive, so each entrance gets
                // at most one message, e.g. at 6500 a two-way entrance fails while a one-way
                // entrance passes.
                if (en.IsOneWay && en.Width < 4000)
                {
                    title.Append("单向行驶车辆出入口宽度小于4m");
                    content.Append("单向行驶车辆出入口宽度为" + UnitUtils.Mm2MRoundString(en.Width) + "，小于4m");
                }
                else if (en.IsOneWay == false && en.Width < 7000)
                {
                    title.Append("双向行驶车辆出入口宽度小于7m");
                    content.Append("双向行驶车辆出入口宽度为" + UnitUtils.Mm2MRoundString(en.Width) + "，小于7m");
                }

                // Entrances that meet their limit leave content empty and are skipped.
                if (content.IsValid() == false)
                {
                    continue;
                }

                Segment3d seg = JsonConverter.ToSegment3d(en.StrLocation);
                // Entrances whose location cannot be parsed are not reported, even when too
                // narrow.
                if (seg == null)
                {
                    continue;
                }

                // 注释
                IssueAnnotation annotation = new IssueAnnotation();
                annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(seg, "车辆出入口宽度 = " + UnitUtils.Mm2MRoundString(en.Width)));

                // 添加构件
                Component component = IssueModelUtils.GetComponent(BuildingInfoUtils.GetDefaultBuildingInfo(_data), content, null, annotation);
                issueData.AddComponent(new IssueCaseInfo("0", title), component);
            }

            return new IssueModel(issueData);
        }
    }
}
