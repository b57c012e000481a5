/*
 * Measures, for each wall-mounted manual fire alarm button, the height of its bottom edge above
 * the floor of its room and grades it against 1.3 to 1.5. Buttons with no matching room, and
 * buttons that CheckObjHanging rejects against the vertical objects, are skipped. For every other
 * button, the measured segment is drawn as an annotation labelled with its length in metres. The
 * button is recorded as qualified or unqualified, with the neighbouring object found by the
 * distance call, so passing buttons are also listed in the result.
 */
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.3.2")]
    public class Check6_3_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var manualFireAlarmButtons = _data.Get<Switch>().FindAll(o => o.SwitchType == SwitchType.ManualFireAlarmButton);

            if (!manualFireAlarmButtons.Any()) return null;

            var horizontalObjects = CheckUtils.GetAllHorizontalObjs();
            CheckUtils.GetObjsSurfaceVertices3ds(horizontalObjects, Vector3d.BasisZ,  out var horizontalObjDic);

            var verticalObjects = CheckUtils.GetAllVerticalObjs();

            var spaces = _data.GetRooms();

            // These bounds are in metres, formatted by ToMString, and distL is compared against
            // them directly.
            const double maxValue = 1.5;
            const double minValue = 1.3;

            var issueDic = new IssueDic();
            var des = new Description("手动火灾报警按钮当采用壁挂方式安装时，其底边距地面高度宜为" + UnitUtils.ToMString(minValue) + "~" + UnitUtils.ToMString(maxValue));

            foreach (var manualFireAlarmButton in manualFireAlarmButtons)
            {
                // The room is found by matching the button's RoomId, and a button in no known room
                // gets no result.
                var sp = spaces.Find(o => o.Id == manualFireAlarmButton.RoomId);
                if (sp == null)
                    continue;

                if (!CheckUtils.CheckObjHanging(manualFireAlarmButton, verticalObjects))
                    continue;

                var distL = CheckUtils.GetDistanceofElementToGround(manualFireAlarmButton, sp, horizontalObjects, out var segment, out var neighborObj);

                // The 0.0001 tolerance widens both ends, so for example a distL of 1.5 or 1.3
                // passes, while 1.2 or 1.6 fails.
                var isNumQualified = DoubleExtend.IsBetween(distL, minValue, maxValue, 0.0001);
                // The segment length is converted from millimetres to metres and rounded to three
                // places for display, separately from the distL value used for grading.
                var measuredValue = UnitUtils.Mm2MRoundString(segment.GetLength(), 3);
                var issueSID1 = IssueModelUtils.GetIssueSegment(segment, "手动火灾报警按钮的底边距地面高度 = " + measuredValue);

                var issueA = new IssueAnnotation();
                issueA.AddIssueSegment(issueSID1);

                var objectDes = new Description("手动火灾报警按钮采用壁挂方式安装时，其底边距地面高度为" + measuredValue + "，");
                objectDes.Append(isNumQualified ? "满足" : "不满足", "");
                objectDes.Append("规范的" + UnitUtils.ToMString(minValue) + "~" + UnitUtils.ToMString(maxValue) + "的规定", "");

                var comp = IssueModelUtils.GetComponent(
                    isNumQualified ? ComponentResult.Qualified : ComponentResult.Unqualified,
                    manualFireAlarmButton, objectDes, new[] {neighborObj}, issueA);

                // Every measured button, whether it passes or fails, is filed under the same case
                // with the clause description.
                issueDic.AddComponent(new IssueCaseInfo("2", des), comp);
            }

            return new IssueModel(issueDic);
        }
    }
}
