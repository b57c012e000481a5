/*
 * Checks clause 4.5.1: every room that is not exempt and contains a smoke exhaust duct must also
 * contain a make-up air duct. Ducts are assigned to rooms with SpaceUtils.IsInSpace, and only
 * rooms failing the rule become components.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    /// <summary>
    /// 4.5.1 除地上建筑的走道或建筑面积小于500m2的房间外，设置排烟系统的场所应设置补风系统。
    /// </summary>
    [ClauseIndex(Number = "GB 51251-2017-4.5.1")]
    public class Check4_5_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Only ducts of the smoke exhaust system type count, so other ducts never trigger the
            // rule.
            List<AirDuct> ductsSmoke = _data.Get<AirDuct>().FindAll(o => o.MepSystemType == MEPSystemType.空气调节排烟风管);

            if (!ductsSmoke.Any()) return null;//没有排烟风管时不检查

            List<AirDuct> ductsSupply = _data.Get<AirDuct>().FindAll(o => o.MepSystemType == MEPSystemType.空气调节补风风管);
            // GetRooms supplies every candidate space, and rooms without smoke ducts pass without
            // a component.
            List<Space> rooms = _data.GetRooms();


            IssueDic issues = new IssueDic();
            int maxRoomArea = 500;

            Description des = new Description("除地上建筑的走道或建筑面积小于500m2的房间外，设置排烟系统的场所应设置补风系统");


            //跳过地上建筑的走道以及地上建筑面积小于maxRoomArea的房间
            foreach (Space tempRoom in rooms)
            {
                // Above-ground corridors are exempt whatever their area.
                if (tempRoom.Is(SpaceCategory.Corridor) && !StoreyUtils.IsUndergroundStorey(tempRoom))
                {

                    continue;
                }
                // IsLess keeps a room of exactly 500 m² in the check. Underground rooms are
                // not exempt.
                if (tempRoom.Area.IsLess(maxRoomArea)
                     && !StoreyUtils.IsUndergroundStorey(tempRoom)
                )
                {

                    // Example: an above-ground 300 m² room is skipped here, while an underground
                    // 300 m² room or corridor stays in the check.
                    continue;
                }

                //空间有排烟风管（且没有补风风管）
                if (ductsSmoke.FindAll(o => SpaceUtils.IsInSpace(o, tempRoom)).Any()
                    && !ductsSupply.FindAll(o => SpaceUtils.IsInSpace(o, tempRoom)).Any())
                {
                    // A room holding both kinds of duct, or neither, adds nothing; each failing
                    // room becomes its own component under the one shared case.
                    Description detail = new Description("除地上建筑的走道或建筑面积小于500m2的房间外，设置了排烟系统的" + tempRoom.Name + "未设置补风系统");
                    Component component = IssueModelUtils.GetComponent(tempRoom, detail);
                    issues.AddComponent(new IssueCaseInfo("0", des), component);
                }
            }

            return new IssueModel(issues);
        }
    }
}
