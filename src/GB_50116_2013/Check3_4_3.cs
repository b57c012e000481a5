/*
 * Checks clause 3.4.3 by recording, for every fire control room, whether any external-line
 * telephone has a RoomId equal to the room's Id. There is no early null return, so a model without
 * fire control rooms yields an IssueModel over an empty dictionary. Each room yields a component
 * marked Yes or No.
 */
using System.Collections.Generic;
using System.Linq;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 3.4.3	消防控制室应设有用于火灾报警的外线电话
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-3.4.3")]
    public class Check3_4_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            /* 准备数据 */
            List<Telephone> allTelephones = _data.Get<Telephone>().FindAll(o => o.TelephoneType == TelephoneType.ExternalLine);
            List<Space> allFireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);

            IssueDic dic = new IssueDic();

            Description desP = new Description("消防控制室应设有用于火灾报警的外线电话", false);

            foreach (var fireControlRoom in allFireControlRooms)
            {
                Description des = new Description("消防控制室", false);
                bool existExternal = allTelephones.Any(o => o.RoomId == fireControlRoom.Id);
                // The negation "未" is appended only when no external line was found, so the same
                // three pieces form either the positive or the negative sentence.
                des.Append(existExternal ? "" : "未", "");
                des.Append("设有用于火灾报警的外线电话", "");

                Component component = IssueModelUtils.GetComponent(existExternal ? ComponentResult.Yes : ComponentResult.No, fireControlRoom, des);
                dic.AddComponent(new IssueCaseInfo("2", desP), component);
            }

            /* 返回问题 */
            return new IssueModel(dic);
        }
    }
}
