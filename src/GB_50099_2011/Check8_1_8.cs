/*
 * Reports three kinds of door and window finding for primary and middle schools, all into one
 * issue dictionary. These are evacuation doors of listed kinds, classroom doors flagged by
 * IsToSpace, and outside windows on storey 2 or above with no ToRoomId. The three checks run
 * independently over the data, and only the non-school case returns null.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    /// <summary>
    /// GB 50099-2011-8.1.8
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-8.1.8")]
    public class Check8_1_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issue = new IssueDic();

            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }


            List<Door> doors = _data.Get<Door>();

            List<Space> spaces = _data.GetRooms();

            var evacuationDoors = CheckUtils.GetEvacuationDoors(doors, spaces);

            var noe = new Description("疏散通道上使用了弹簧门、旋转门、推拉门、大玻璃门等不利于疏散通畅、安全的门");
            foreach (var item in evacuationDoors)
            {
                // Only categories after NDEF up to and including SCREENDOOR are reported, so the
                // enum order decides which door kinds count, and each door names its kind through
                // the enum's description.
                if (item.DoorCategory == DoorCategory.NDEF || item.DoorCategory > DoorCategory.SCREENDOOR)
                {
                    continue;
                }

                string str = EnumExtension.ToDescription(item.DoorCategory);
                var description = new Description("疏散通道上使用了" + str);
                var component = IssueModelUtils.GetComponent(item, description);
                issue.AddComponent(new IssueCaseInfo("0", noe), component);
            }

            // 2022.9.3 8.1.8由于纳入解释，检查开向出去的门
            var noe2 = new Description("教学用房的门未向疏散方向开启");
            List<Space> classrooms;
            // 所有教室
            if (SchoolUtils.GetAllClassrooms(out classrooms))
            {
                // Every door is tested here, not only evacuation doors; a door that connects to
                // classrooms is reported against the first classroom for which IsToSpace holds,
                // and that room is attached.
                foreach (var item in doors)
                {
                    if (item.ConnectToSpaces(classrooms))
                    {
                        Space toSpace = classrooms.Find(x => item.IsToSpace(x));
                        if (toSpace != null)
                        {
                            var targertRoomList = new List<GraphicElement>() { toSpace };
                            var description2 = new Description(string.Format("{0}层教学用房的门{1}未开向疏散方向", StoreyUtils.GetStoreyNo(item), item.Name));
                            var component2 = IssueModelUtils.GetComponent(item, description2, targertRoomList);
                            issue.AddComponent(new IssueCaseInfo("0", noe2), component2);
                        }

                    }
                }
            }

            // 2022.6.27 从OuterRoomClimbDetection移过来的，合并以后，部分条文会显示重复
            // 2022 6 14 临空外窗的开启方式暂时放在这
            // 二层以上的外窗不能正对室外方向开启
            var matches = CheckUtils.GetOutsideWindowandCurtainWall(false);
            var des = new Description("二层及二层以上的临空外窗的开向室外");
            foreach (var match in matches)
            {
                int? wallStoreyNo = StoreyUtils.GetStoreyNo(match);
                // A null storey number makes this comparison false, so such elements are not
                // skipped here.
                if (wallStoreyNo < 2)
                {
                    continue;
                }
                // Curtain walls returned by the lookup are skipped; only Window elements are
                // checked.
                if (!(match is Window window))
                {
                    continue;
                }
                // 不能直接对外就检测成功
                if (window.ToRoomId == null)
                {
                    // A window with no ToRoomId is reported with its storey number.
                    var description = new Description(string.Format("位于{0}的临空外窗开向室外", wallStoreyNo));
                    var component = IssueModelUtils.GetComponent(window, description);
                    issue.AddComponent(new IssueCaseInfo("0", des), component);
                }
            }

            return new IssueModel(issue);
        }
        
    }
}
