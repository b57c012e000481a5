/*
 * Checks the protection rating of fire pump control cabinets against clause 11.0.9. Cabinets are
 * sorted into two groups by room: those whose RoomId is a fire control room are held to IP30, and
 * those sharing a room with a fire pump are held to IP55. Each cabinet whose rating can be read
 * gets a compliant or non-compliant component under its group's case. A cabinet that fits both
 * groups is checked twice, once against each level.
 */
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    /// <summary>
    ///消防水泵控制柜的防护等级要求：
    ///1.设置在专用消防水泵控制室时，其防护等级不应低于IP30；
    ///2.与消防水泵设置在同一空间时，其防护等级不应低于IP55。
    /// </summary>
    [ClauseIndex(Number = "GB 50974-2014-11.0.9")]
    public class Check11_0_9 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var fireControlRooms = _data.GetSpaces(SpaceCategory.消防控制室);
            var electricDistributionBoards = _data.Get<ElectricDistributionBoard>().FindAll(b => b.ElectricDistributionBoardType == ElectricDistributionBoardType.消防水泵控制柜);
            var firePumps = _data.Get<Pump>().FindAll(x => x.PumpType == PumpType.消防泵);
            // Matched by room Id alone, so a cabinet whose room is in neither list is never
            // reported.
            var firePumpControlCabinetsInSeparateRoom = electricDistributionBoards.FindAll(c => fireControlRooms.Exists(r => r.Id == c.RoomId));
            var firePumpControlCabinetsInFirePumpRoom = electricDistributionBoards.FindAll(c => firePumps.Exists(p => p.RoomId == c.RoomId));

            IssueDic issues = new IssueDic();
            string des1 = "消防水泵控制柜设置在专用消防水泵控制室时，其防护等级不应低于IP30。";
            string des2 = "消防水泵控制柜与消防水泵设置在同一空间时，其防护等级不应低于IP55。";

            int protectionClass1 = 30;
            int protectionClass2 = 55;
            foreach (var firePumpControlCabinet in firePumpControlCabinetsInSeparateRoom)
            {
                // Attached as the related element of the component; Find returns the fire control
                // room the cabinet was matched to above.
                List<Space> rooms = new List<Space> { fireControlRooms.Find(r => r.Id == firePumpControlCabinet.RoomId) };
                string protectionClass = firePumpControlCabinet.ProtectionClass;
                int level;
                // Only a four-character string that starts with IP and ends in two digits is read,
                // e.g. IP44 gives 44; a null, longer or malformed rating such as IP5X is skipped
                // and adds no component at all.
                if (protectionClass != null && protectionClass.Length == 4 && !(protectionClass.Substring(0, 2) != "IP")
                    && int.TryParse(protectionClass.Substring(2, 2), out level))
                {
                    // The two digits are compared as one number: IP44 passes here since 44 ≥ 30,
                    // but the same cabinet would fail the IP55 test below.
                    bool result = level >= protectionClass1;
                    Description detail = new Description("消防水泵控制柜设置在专用消防水泵控制室，其防护等级为" + protectionClass + "，");

                    detail.Append(result ? "不低于" : "低于", "");
                    detail.Append("规范要求的IP30", "");
                    Component component = IssueModelUtils.GetComponent(result ? ComponentResult.合规 : ComponentResult.不合规, firePumpControlCabinet
                        , detail, rooms);
                    issues.AddComponent(new IssueCaseInfo("0", des1), component);
                }
            }

            foreach (var firePumpControlCabinet in firePumpControlCabinetsInFirePumpRoom)
            {
                // Find takes only the first pump in the cabinet's room as the related element.
                List<Pump> pumps = new List<Pump> { firePumps.Find(p => p.RoomId == firePumpControlCabinet.RoomId) };
                string protectionClass = firePumpControlCabinet.ProtectionClass;
                int level;
                if (protectionClass != null && protectionClass.Length == 4 && !(protectionClass.Substring(0, 2) != "IP")
                    && int.TryParse(protectionClass.Substring(2, 2), out level))
                {
                    // Example: IP54 gives 54 < 55 and a non-compliant component, while IP55 or
                    // IP65 pass.
                    bool result = level >= protectionClass2;
                    Description detail = new Description("消防水泵控制柜与消防水泵设置在同一空间，其防护等级为" + protectionClass + "，");

                    detail.Append(result ? "不低于" : "低于", "");
                    detail.Append("规范要求的IP55", "");
                    Component component = IssueModelUtils.GetComponent(result ? ComponentResult.合规 : ComponentResult.不合规, firePumpControlCabinet
                        , detail, pumps);
                    issues.AddComponent(new IssueCaseInfo("0", des2), component);
                }
            }
            return new IssueModel(issues);
        }
    }
}
