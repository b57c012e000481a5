/*
 * Checks clause 3.4.2 by confirming that every fire control room holds each of the seven required
 * kinds of equipment. The inspector returns null when the model has no fire control room.
 * Otherwise it filters the fire controllers, monitors and telephones once into seven typed lists
 * that all rooms share. For each room it appends the description of every kind that has no element
 * whose RoomId equals the room's Id. A room with gaps is reported as one component under case "2",
 * with the clause text as the shared heading.
 */
using System.Linq;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 3.4.2	消防控制室内应设置下列设备：
    /// （1）火灾报警控制器；
    /// （2）消防联动控制器；
    /// （3）消防控制室图形显示装置；
    /// （4）消防专用电话总机；
    /// （5）消防应急广播控制装置；
    /// （6）消防应急照明和疏散指示系统控制装置；
    /// （7）消防电源监控器。
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-3.4.2")]
    public class Check3_4_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            /* 准备数据 */
            var allFireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);
            // With no fire control room there is nothing to check, so null is returned instead of
            // an IssueModel.
            if (!allFireControlRooms.Any())
                return null;
            // FireController is fetched and filtered separately for each of its four types. An
            // element counts as present in a room only through its RoomId, so its placement is not
            // checked geometrically.
            var fireControllers1 = _data.Get<FireController>().FindAll(o => o.FireControllerType == FireControllerType.FireControlUnit);
            var fireControllers2 = _data.Get<FireController>().FindAll(o => o.FireControllerType == FireControllerType.FireLinkageController);
            var monitors1 = _data.Get<Monitor>().FindAll(o => o.MonitorType == MonitorType.FireControlRoomDisplayScreen);
            var telephones = _data.Get<Telephone>().FindAll(o => o.TelephoneType == TelephoneType.PBX);
            var fireControllers3 = _data.Get<FireController>().FindAll(o => o.FireControllerType == FireControllerType.EmergencyPABroadcastControl);
            var fireControllers4 = _data.Get<FireController>().FindAll(o => o.FireControllerType == FireControllerType.EmergencyLightingAndEvacController);
            var monitors2 = _data.Get<Monitor>().FindAll(o => o.MonitorType == MonitorType.FirePowerSupplyMonitor);

            IssueDic dic = new IssueDic();

            Description desP = new Description("消防控制室内设置的消防设备应包括火灾报警控制器、消防联动控制器、消防控制室图形显示装置、消防专用电话总机、消防应急广播控制装置、消防应急照明和疏散指示系统控制装置、消防电源监控器等设备或具有相应功能的组合设备", false);
            foreach (var fireControlRoom in allFireControlRooms)
            {
                // One description per room collects the names of the missing items. Example: a
                // room holding only a fire alarm control unit and a PBX gets the other five type
                // descriptions appended, in the order of the checks below.
                Description des = new Description(fireControlRoom.Name + "内未设置", true);

                if (!fireControllers1.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    // The separator is chosen from des.IsValid() before each append, so an item
                    // takes Separator.None while IsValid is false and Separator.Comma once it
                    // reports true.
                    des.Append(EnumExtension.ToDescription(FireControllerType.FireControlUnit), des.IsValid() ? Separator.Comma : Separator.None);
                }
                if (!fireControllers2.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    des.Append(EnumExtension.ToDescription(FireControllerType.FireLinkageController), des.IsValid() ? Separator.Comma : Separator.None);
                }
                if (!monitors1.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    des.Append(EnumExtension.ToDescription(MonitorType.FireControlRoomDisplayScreen), des.IsValid() ? Separator.Comma : Separator.None);
                }
                if (!telephones.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    des.Append(EnumExtension.ToDescription(TelephoneType.PBX), des.IsValid() ? Separator.Comma : Separator.None);
                }
                if (!fireControllers3.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    des.Append(EnumExtension.ToDescription(FireControllerType.EmergencyPABroadcastControl), des.IsValid() ? Separator.Comma : Separator.None);
                }
                if (!fireControllers4.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    des.Append(EnumExtension.ToDescription(FireControllerType.EmergencyLightingAndEvacController), des.IsValid() ? Separator.Comma : Separator.None);
                }
                if (!monitors2.Any(o => o.RoomId == fireControlRoom.Id))
                {
                    des.Append(EnumExtension.ToDescription(MonitorType.FirePowerSupplyMonitor), des.IsValid() ? Separator.Comma : Separator.None);
                }

                // des.IsValid() also serves as the report test: only a room for which it holds
                // after all seven checks becomes a component.
                if (des.IsValid())
                {
                    Component component = IssueModelUtils.GetComponent(fireControlRoom, des);
                    dic.AddComponent(new IssueCaseInfo("2", desP), component);
                }
            }

            /* 返回问题 */
            return new IssueModel(dic);
        }
    }
}
