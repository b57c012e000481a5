/*
 * For residential buildings, this flags living rooms, bedrooms and kitchens that have no direct
 * natural light. A room counts as lit if outsideDic holds an outside window or door for it, if it
 * shares a room group with a stairwell, or if it has a nearby curtain wall. It also counts as lit
 * if it lies within 1000 of a same-storey window that passes RoomIdBothInvalid. Each unlit room
 * becomes a component under one case per room category.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Utils;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 卧室 起居室 厨房 应有直接天然采光
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-7.1.3")]
    public class Check7_1_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            // Outside windows and doors come from CheckUtils, not from _data. AddOutsideElement
            // indexes them by room id into outsideDic, and the keys of outsideDic are the rooms
            // treated as directly lit.
            List<Window> windows = CheckUtils.GetOutsideWindow();
            List<Door> doors = CheckUtils.GetOutsideDoor();
            List<RoomSideGraphicElement> rsges = new List<RoomSideGraphicElement>();
            rsges.AddRange(windows);
            rsges.AddRange(doors);
            Dictionary<long, List<RoomSideGraphicElement>> outsideDic = new Dictionary<long, List<RoomSideGraphicElement>>();
            foreach (var rsge in rsges)
            {
                CheckUtils.AddOutsideElement(outsideDic, rsge);
            }

            // 得到房间信息
            List<Space> spaces = _data.GetSpaces(SpaceCategory.楼梯间);
            List<RoomGroup> roomGroups = _data.Get<RoomGroup>();
            //楼梯间所在的合并组内所有房间ID
            List<long> roomIdsInGroup = new List<long>();
            // A group that contains a stairwell contributes all its other room ids. The break
            // keeps the same group from being added again for a second stairwell it holds.
            foreach (var roomGroup in roomGroups)
            {
                foreach (var space in spaces)
                {
                    if (roomGroup.Contains(space))
                    {
                        roomIdsInGroup.AddRange(roomGroup.GetRoomIds().Where(x => x != space.Id));
                        break;
                    }
                }
            }
            // Each key is the category name, and it is reused in the case description for that
            // category.
            var dic = new Dictionary<string, IEnumerable<Space>>
            {
                { "起居室", _data.GetSpaces(SpaceCategory.起居室)},
                { "卧室",  _data.GetSpaces(SpaceCategory.卧室) },
                { "厨房", _data.GetSpaces(SpaceCategory.厨房) }
            };
            var curtains = _data.Get<CurtainWall>();
            var balconys = _data.GetSpaces(SpaceCategory.阳台);
            IssueDic issues = new IssueDic();

            // 匹配的距离误差
            var windowsWithRoomId = windows.FindAll(x => ((RoomSideGraphicElement)x).RoomIdBothInvalid());
            var windowsGroupByStorey = windowsWithRoomId.ToLookup(x => x.StoreyId);
            var windowBoxDic = windowsWithRoomId.ToDictionary(x => x.Id, x => x.GetOMBB());
            // This is the distance tolerance passed to IsBesideSpace, in the model's length units.
            double tolerance = 1000;

            foreach (var key in dic.Keys)
            {
                var description = new Description(key + "未有直接天然采光", false);
                foreach (var room in dic[key])
                {
                    // Any one of these three conditions marks the room as lit and skips the
                    // positional window test. The cheap dictionary lookup is evaluated first.
                    if (outsideDic.ContainsKey(room.Id) ||
                        roomIdsInGroup.Contains(room.Id) ||
                        CheckUtils.GetNearbyCurtainWall(room, curtains).Any()
                    )
                    {
                        continue;
                    }
                    var parentWindow = new List<Window>();
                    // On a storey with no matching windows, parentWindow stays empty, so Any
                    // returns false and the room is flagged.
                    if (windowsGroupByStorey.Contains(room.StoreyId))
                    {
                        parentWindow.AddRange(windowsGroupByStorey[room.StoreyId].ToList());
                    }
                    // windowBoxDic was built from the same filtered windows as the lookup, so
                    // every id looked up here has an entry.
                    if (!parentWindow.Any((x) => room.IsBesideSpace(windowBoxDic[x.Id], tolerance)))
                    {
                        var suitType = SuiteTypeUtils.GetSuiteTypeName(SuiteTypeUtils.GetSuiteType(room));
                        var storeyNo = StoreyUtils.GetStoreyNo(room.GetStorey());
                        // For a room named 卧室1 on storey 3, the message reads 3F followed by the
                        // suite type name, then 套型内的卧室1未有直接天然采光.
                        var description1 = new Description($"{storeyNo}F{suitType}套型内的{room.Name}未有直接天然采光", false);
                        Component component = room.GetComponent(description1, null, null);
                        issues.AddComponent(new IssueCaseInfo("0", description, 0, 0), component);
                    }
                }
            }

            return new IssueModel(issues, null);
        }

    }
}
