/*
 * Reports living rooms, bedrooms and kitchens in a residential building that have no natural
 * ventilation. A room passes if it borders an openable external window or door, shares a room
 * group with a public space, has an openable curtain wall nearby, or lies within tolerance of an
 * external window on its storey whose room ids are both invalid. Each room that fails all four
 * tests adds one component to the returned issue model, filed under its category's description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-7.2.1")]
    public class Check7_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Non-residential buildings yield null rather than an empty issue model.
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
                return null;

            var outsideWindows = CheckUtils.GetOutsideWindow();
            var outSideDoors = CheckUtils.GetOutsideDoor();
            var all = new List<RoomSideGraphicElement>();
            all.AddRange(outsideWindows);
            all.AddRange(outSideDoors);
            var relatedSpaces = new HashSet<long>();
            foreach (var item in all)
            {
                // Elements whose name contains 不可开启 (not openable) give no ventilation, so only
                // the others mark the rooms on their two sides as ventilated.
                if (!item.Name.Contains("不可开启"))
                {
                    if (item.FromRoomId != null)
                        relatedSpaces.Add(item.FromRoomId.Value);

                    if (item.ToRoomId != null)
                        relatedSpaces.Add(item.ToRoomId.Value);
                }

            }

            var publicSpaces = _data.GetSpaces(SpaceCategory.Public);
            var groups = _data.Get<RoomGroup>();
            var febMap = new List<long>();
            // For each room group that holds a public space, every room in it except that space
            // counts as ventilated; the break stops the group from being added once per public
            // space.
            foreach (var group in groups)
            {
                foreach (var space in publicSpaces)
                {
                    if (group.Contains(space))
                    {
                        febMap.AddRange(group.GetRoomIds().Where(x => x != space.Id));
                        break;
                    }
                }
            }

            var areaDic = new Dictionary<string, List<Space>>();
            areaDic.Add("起居室", _data.GetSpaces(SpaceCategory.LivingRoom));
            areaDic.Add("卧室", _data.GetSpaces(SpaceCategory.Bedroom));
            areaDic.Add("厨房", _data.GetSpaces(SpaceCategory.Kitchen));
            // Curtain walls are filtered by the same not-openable name marker.
            var curtainMap = _data.Get<CurtainWall>().FindAll(x => !x.Name.Contains("不可开启"));
            var openDoors = _data.GetSpaces(SpaceCategory.PrimaryBedroom);

            var issue = new IssueDic();

            // Windows with no valid room on either side are matched to rooms by geometry: they are
            // grouped by storey, and each window id keeps one oriented minimum bounding box for
            // the proximity test.
            var availableWindows = outsideWindows.FindAll(x => x.RoomIdBothInvalid());
            var storeyWindowsMap = availableWindows.ToLookup(x => x.StoreyId);
            var windowBoxDic = availableWindows.ToDictionary(x => x.Id, x => IDBGeometryUtils.GetOMBB(x));
            double tolerance = 200;
            foreach (var areaName in areaDic.Keys)
            {
                // One description per category is shared by all of that category's failing rooms;
                // each room's own description adds its storey number, suite type and room name.
                var description = new Description($"{areaName}未有自然通风");
                foreach (var room in areaDic[areaName])
                {
                    if (relatedSpaces.Contains(room.Id)) continue;
                    if (febMap.Contains(room.Id)) continue;
                    var nearbyCurtain = CheckUtils.GetNearbyCurtainWall(room, curtainMap);
                    if (nearbyCurtain.Any()) continue;
                    var storeyWindow = new List<Window>();
                    if (storeyWindowsMap.Contains(room.StoreyId))
                    {
                        storeyWindow.AddRange(storeyWindowsMap[room.StoreyId].ToList());
                    }
                    // A room with no such window on its storey gets an empty list, so Any is false
                    // and the room is reported.
                    var neabySpace = storeyWindow.Any(x => SpaceUtils.IsBesideSpace(room, windowBoxDic[x.Id], tolerance));
                    if (!neabySpace)
                    {
                        var roomTypeName = SuiteTypeUtils.GetSuiteTypeName(SuiteTypeUtils.GetSuiteType(room));
                        var storeyNo = StoreyUtils.GetStoreyNo(StoreyUtils.GetStorey(room));
                        var descriptionSpace = new Description($"{storeyNo}F{roomTypeName}套型内的{room.Name}未有自然通风");
                        var spaceCom = IssueModelUtils.GetComponent(room, descriptionSpace);
                        issue.AddComponent(new IssueCaseInfo("0", description, LegendId.Zore, ViewType.DrawingView), spaceCom);
                    }
                }
            }

            return new IssueModel(issue);
        }
    }
}
