/*
 * Checks where fire door monitors are placed, by matching each monitor's RoomId against space Ids.
 * When any PoliceStation space exists, each monitor must be in one of those spaces; otherwise it
 * must be in a MessRoom space. A monitor is reported only when its description received failure
 * text.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.11.1")]
    public class Check6_11_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var monitors = _data.Get<Monitor>().FindAll(o => o.MonitorType == MonitorType.FireDoorMonitor);

            if (!monitors.Any())
            {
                return null;
            }

            var policeStation = _data.GetSpaces(SpaceCategory.PoliceStation);
            var messRoom = _data.GetSpaces(SpaceCategory.MessRoom);

            var res = new IssueDic();
            var rightDes = new Description("防火门监控器应设置在消防控制室内，未设置消防控制室时，应设置在有人值班的场所");
            //如果没消防控制室，就会有目标房间
            var flag = policeStation.Any();

            foreach (var monitor in monitors)
            {
                var tempDes = new Description();
                if(flag)
                {
                    if(!policeStation.Any(o=>o.Id == monitor.RoomId))
                    {
                        tempDes.Append("防火门监控器未设置在消防控制室内", "");
                    }
                }
                else if(!messRoom.Any(o => o.Id == monitor.RoomId))
                {
                    tempDes.Append("未设置消防控制室时，防火门监控器未设置在有人值班的场所内", "");
                }

                if(tempDes.IsValid())
                {
                    var component = IssueModelUtils.GetComponent(monitor, tempDes);
                    res.AddComponent(new IssueCaseInfo("2", rightDes), component);
                }
            }

            return new IssueModel(res);
        }
    }
}
