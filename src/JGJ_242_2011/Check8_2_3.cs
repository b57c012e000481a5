/*
 * For residential buildings, reports each space of category EMRoom that has no socket of
 * ProngType.Single whose RoomId matches the room. Rooms that have one produce no entry, so the
 * model lists failures only. A building that is not residential, or has no such rooms, returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.JGJ_242_2011
{
    [ClauseIndex(Number = "JGJ 242-2011-8.2.3")]
    public class Check8_2_3 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }

            List<Space> eMRooms = _data.GetSpaces(SpaceCategory.EMRoom);
            if (!eMRooms.Any())
            {
                return null;
            }

            List<Socket> sockets = _data.Get<Socket>().FindAll(o => o.ProngType == ProngType.Single);
            IssueDic dic = new IssueDic();
            Description qualilyQualification = new Description("电梯机房内应至少设置一组单相两孔、三孔电源插座");
            Description qualilyQualification2 = new Description("电梯机房内未设置至少一组单相两孔、三孔电源插座");
            foreach (Space eMR in eMRooms)
            {
                // One matching socket is enough; neither the number of sockets nor their placement
                // is checked.
                if (!sockets.Any(o => o.RoomId == eMR.Id))
                {
                    Component material = IssueModelUtils.GetComponent(eMR, qualilyQualification2);
                    dic.AddComponent(new IssueCaseInfo("2", qualilyQualification,
                        LegendId.NA, ViewType.BIM), material);
                }
            }
            return new IssueModel(dic);
        }
    }
}
