/*
 * Runs only for primary or middle school projects, and checks that each classroom has at least one
 * window connected to it. Each classroom without one is reported on its own, under a shared main
 * description about openable ventilation windows. The check returns null when the project is not a
 * school or when the classroom list cannot be obtained.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndex(Number = "GB 50099-2011-5.1.10")]
    public class Check5_1_10 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();

            /// 是否为中小学校
            var result = SchoolUtils.IsPrimaryOrMiddleSchool();
            if (!result)
            {
                return null;
            }

            /// 获取教室
            if (!SchoolUtils.GetAllClassrooms(out List<Space> classRoomList))
            {
                return null;
            }

            var windowList = _data.Get<Window>();
            var mainDescription = new Description("炎热地区的教学用房及教学辅助用房中，可在内外墙设置可开闭的通风窗", false);

            foreach (var classRoom in classRoomList)
            {
                // A single window that connects to the room is enough for it to pass; the window's
                // type and whether it opens are not examined.
                if (windowList.Any(o => o.ConnectToSpace(classRoom)))
                {
                    continue;
                }

                var description = new Description("炎热地区的" + classRoom.Name + "，未设置可开闭的通风窗", false);
                var component = IssueModelUtils.GetComponent(classRoom, description, null, null);
                issueDic.AddComponent(new IssueCaseInfo("0", mainDescription), component);
            }

            return new IssueModel(issueDic);
        }
    }
}
