/*
 * For residential buildings, this computes a lighting area for each living room, bedroom and
 * kitchen. The area sums the room's outside doors and windows, same-storey windows within 1000 of
 * the room, and nearby curtain walls with valid geometry. A room is flagged when lighting area
 * divided by floor area is below 1/7. Outside elements and counted curtain walls are attached to
 * the component, and the message shows the ratio.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 卧室 起居室 厨房 直接天然采光且采光窗洞口的窗地面积比不低于1/7
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-7.1.5")]
    public class Check7_1_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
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
            var dic = new Dictionary<string, List<Space>>
            {
                { "起居室", _data.GetSpaces(SpaceCategory.起居室)},
                { "卧室",  _data.GetSpaces(SpaceCategory.卧室) },
                { "厨房", _data.GetSpaces(SpaceCategory.厨房) }
            };
            var curtains = _data.Get<CurtainWall>();
            IssueDic issues = new IssueDic();

            // 忽略同一扇窗户作用在两个房间
            var windowsWithRoomId = windows.FindAll(x => ((RoomSideGraphicElement)x).RoomIdBothInvalid());
            var windowsGroupByStorey = windowsWithRoomId.ToLookup(x => x.StoreyId);
            var windowBoxDic = windowsWithRoomId.ToDictionary(x => x.Id, x => x.GetOMBB());
            double tolerance = 1000;

            foreach (var key in dic.Keys)
            {
                var description = new Description(key + "的采光窗洞口的窗地面积比低于1/7", false);
                foreach (var room in dic[key])
                {
                    // lightingArea accumulates all three sources. A room with none of them stays
                    // at 0 and is flagged whenever its area is positive.
                    double lightingArea = 0;
                    double area = room.Area;
                    List<GraphicElement> relatedGraphicElement = new List<GraphicElement>();
                    // 室内
                    if (outsideDic.ContainsKey(room.Id))
                    {
                        var relatedWindows = outsideDic[room.Id];
                        relatedGraphicElement.AddRange(relatedWindows);
                        // Both doors and windows from outsideDic count toward the lighting area;
                        // their Area values are summed separately by type.
                        lightingArea += relatedWindows.Where(x => x is Door).Sum(x => (x as Door).Area); //门
                        lightingArea += relatedWindows.Where(x => x is Window).Sum(x => (x as Window).Area); //窗
                    }
                    // 阳台
                    List<Window> parentWindow = new List<Window>();
                    if (windowsGroupByStorey.Contains(room.StoreyId))
                    {
                        parentWindow.AddRange(windowsGroupByStorey[room.StoreyId].ToList());
                    }
                    // Here a nearby window adds its whole Area rather than merely qualifying the
                    // room. These windows are not added to relatedGraphicElement.
                    lightingArea += parentWindow.FindAll(x => room.IsBesideSpace(windowBoxDic[x.Id], tolerance)).Sum(x => x.Area); // 窗
                    // 幕墙
                    var nearbyCurtain = CheckUtils.GetNearbyCurtainWall(room, curtains);
                    foreach (var curtain in nearbyCurtain)
                    {
                        IDBGeometry idbGeometry = new IDBGeometry(curtain);
                        // 很多幕墙几何有问题，算不出来。忽略这些幕墙
                        if (idbGeometry.IsVaild)
                        {
                            var box3d = idbGeometry.GetBoundingBox();
                            // The height is the Z extent of the curtain wall's bounding box.
                            var height = box3d.Max.Z - box3d.Min.Z;
                            var bottomSurface = idbGeometry.GetBottomSurface();
                            // The length comes from the bottom-surface edge endpoints projected to
                            // 2D. Union drops repeated points shared by adjacent edges, and the
                            // length of their oriented minimum bounding box is used.
                            var length = bottomSurface.Select(x => x.StartPoint.To2d()).Union(bottomSurface.Select(x => x.EndPoint.To2d())).ToList().ComputeOMBB().Length();
                            relatedGraphicElement.Add(curtain);
                            // For example, a height of 3000 and a length of 2000 give
                            // 3000*2000/1E6 = 6 added to lightingArea.
                            lightingArea += height * length / 1E6;
                        }
                    }
                    // This is a double division. If area is 0, a positive lightingArea gives
                    // infinity and 0/0 gives NaN; neither compares below 1/7, so such a room is
                    // never flagged.
                    if (lightingArea / area < 1.0 / 7)
                    {
                        // A zero lighting area prints "0" instead of dividing by zero. Otherwise
                        // area 20 with lighting 2.5 gives 20/2.5 = 8, shown as "1/8".
                        var rate = lightingArea == 0 ? "0" : $"1/{(area / lightingArea).RoundAwayFromZero(3)}";
                        var suitType = SuiteTypeUtils.GetSuiteTypeName(SuiteTypeUtils.GetSuiteType(room));
                        var storeyNo = StoreyUtils.GetStoreyNo(room.GetStorey());
                        var description1 = new Description($"{storeyNo}F{suitType}套型内的{room.Name}采光窗地比为{rate}，低于规范要求", false);
                        // The counted outside doors, outside windows and curtain walls go with the
                        // room's component as related elements.
                        Component component = room.GetComponent(description1, relatedGraphicElement, null);
                        issues.AddComponent(new IssueCaseInfo("0", description, 0, 0), component);
                    }
                }
            }

            return new IssueModel(issues, null);
        }
    }
}
