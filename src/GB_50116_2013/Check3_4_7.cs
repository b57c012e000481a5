/*
 * Checks clause 3.4.7 by handing all fire control rooms at once, with the clause text and case
 * "2", to CheckUtils.IsFireControlRoomNearElectromagneticRoom, which fills the IssueDic by
 * reference.
 */
using System.Collections.Generic;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 3.4.7	消防控制室不应设置在电磁场干扰较强及其他影响消防控制室设备工作的设备用房附近
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-3.4.7")]
    public class Check3_4_7 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic dic = new IssueDic();

            List<Space> allFireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);
            string DesP = "消防控制室不应设置在电磁场干扰较强及其他影响消防控制室设备工作的设备用房附近";

            // There is no empty check, so a model without fire control rooms still returns an
            // IssueModel.
            CheckUtils.IsFireControlRoomNearElectromagneticRoom(allFireControlRooms, DesP, "2", ref dic);

            /* 返回问题 */
            return new IssueModel(dic);
        }
    }
}
