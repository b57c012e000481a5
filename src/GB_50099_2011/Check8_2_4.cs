/*
 * Flags, in primary and middle school projects, each door narrower than 900 mm that connects to at
 * least one circulation space. Every flagged door goes under one shared description, with its own
 * width in metres rounded to two decimals.
 */
using System;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.2.4")]
    public class Check8_2_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }

            //防疫情验收防火疏散-中小学的疏散门应符合的规定：
            //疏散门必须能够在紧急情况下从内向外自由开启，并且达到最小尺寸要求（宽度不应小于0.9m）
            var doors = _data.Get<Door>();
            var spaces = _data.GetSpaces(SpaceCategory.CIRCULATION);
            var description = new Description("房间疏散门开启后，每樘门净通行宽度不应小于0.90m", false);
            foreach (var door in doors)
            {
                // The width test runs first, so wide doors skip the connection scan. A door of
                // exactly 900 mm passes.
                if (door.Width >= 900 || !spaces.Any(o => door.ConnectToSpace(o))) continue;
                var description2 = new Description($"房间疏散门开启后，每樘门净通行宽度为{UnitUtils.Mm2MRoundString(door.Width, 2, MidpointRounding.AwayFromZero)}，小于0.90m", false);
                var component = IssueModelUtils.GetComponent(door, description2);
                issueDic.AddComponent(description, 0, component);
            }

            return new IssueModel(issueDic);
        }
    }
}
