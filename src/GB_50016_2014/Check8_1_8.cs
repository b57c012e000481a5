/*
 * Checks each fire water pump room and fire control centre for flood protection and reports the
 * rooms that lack it. Each room's findings are appended to one description. A missing door
 * threshold counts for every room. Underground rooms also need a gutter inside their boundary, and
 * underground pump rooms also need a collecting well and a drain pump inside or below the room.
 * Rooms whose description passes IsValid become components in the returned IssueModel, linked to
 * the doors that connect to them.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.1.8")]
    public class Check8_1_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();
            // botHeight is the argument to HasThreshold and gutterDist the tolerance for
            // IsPointInsideSurface; both are fixed here and _rule is not consulted.
            double botHeight = 50;
            double gutterDist = 1000;
            var pumpRooms = _data.GetSpaces(SpaceCategory.FireWaterPumpsRoom);

            var controlRooms = _data.GetSpaces(SpaceCategory.FireControlCenter);

            List<Space> rooms = new List<Space>();
            rooms.AddRange(pumpRooms);
            rooms.AddRange(controlRooms);

            var doors = _data.Get<Door>();
            var gutters = _data.Get<Gutter>();
            var collectingWells = _data.Get<CollectingWell>();
            // Drain pumps come from PumpUtils, not from _data like the other element lists.
            var pumps = PumpUtils.GetDrainPump();

            foreach (var room in rooms)
            {

                // isFirePump holds a room-type label, pump room or control room, used in both
                // descriptions; it is not a flag.
                string isFirePump = room.Is(SpaceCategory.FireWaterPumpsRoom) ? "消防水泵房" : "消防控制室";
                Description controlType = new Description(isFirePump + "未采取防水淹的技术措施", false);
                int? storeyNo = room.GetStoreyNo();
                Description compoDes = new Description(string.Format("位于{0}层的{1}", storeyNo, isFirePump), true);
                List<GraphicElement> relatedComponents = new List<GraphicElement>();

                var doorsOnStorey = doors.FindAll(x => x.IsSameStorey(room));
                var gutterOnStorey = gutters.FindAll(x => x.IsSameStorey(room));

                // A graph rooted at the room decides which same-storey doors connect to it, and
                // those doors become the related components shown with the room.
                SpaceGraph spaceGraph = new SpaceGraph(room, 0);
                var doorsConnectedToRoom = doorsOnStorey.FindAll(x => spaceGraph.ConnectToSpaceGraph(x));
                relatedComponents.AddRange(doorsConnectedToRoom);

                // Any over an empty list is false, so a room with no connected door is reported as
                // lacking a water-retaining threshold, just like one whose doors all lack it.
                var isExistedThreshold = doorsConnectedToRoom.Any(x => x.HasThreshold(botHeight));
                if (!isExistedThreshold)
                {
                    compoDes.Append("未设置挡水门槛", Separator.AndWithCommaLogical);
                }

                if (room.IsUndergroundStorey())
                {
                    var roomBoundary = room.GetSpaceBoundary();
                    // A gutter counts when its stored location, as a 2D point, lies inside the
                    // room boundary within gutterDist; only gutters on the room's storey are
                    // tried.
                    var isExistedGutter = gutterOnStorey.Any(x => BoundarySurface2dUtils.IsPointInsideSurface(JsonConverter.ToPoint2d(x.StrLocation).Value, roomBoundary, gutterDist));
                    if (!isExistedGutter)
                    {
                        compoDes.Append("未设置排水沟", Separator.AndWithCommaLogical);
                    }
                    if (room.Is(SpaceCategory.FireWaterPumpsRoom))
                    {
                        // Wells and pumps are searched on all storeys, because IsInsideOrBelowRoom
                        // takes each element's own storey and may accept one placed below the
                        // room.
                        var isExistedCollectingWell = collectingWells.Any(x => room.IsInsideOrBelowRoom(StoreyUtils.GetStorey(x.StoreyId), JsonConverter.ToPoint2d(x.StrLocation).Value));
                        var isExistedPump = pumps.Any(x => room.IsInsideOrBelowRoom(StoreyUtils.GetStorey(x.StoreyId), JsonConverter.ToPoint2d(x.StrLocation).Value));
                        if (!isExistedCollectingWell)
                        {
                            compoDes.Append("未设置集水井", Separator.AndWithCommaLogical);
                        }
                        if (!isExistedPump)
                        {
                            compoDes.Append("未设置排水泵", Separator.AndWithCommaLogical);
                        }
                    }
                }

                // Only rooms whose description passes IsValid after the appended findings are
                // reported, all under case id "1" and controlType.
                if (compoDes.IsValid())
                {
                    Component component = room.GetComponent(compoDes, relatedComponents);
                    issue.AddComponent(new IssueCaseInfo("1"
                                                   , controlType //条文整改项
                                           , LegendId.None, ViewType.ThreeView), component); //构件信息
                }
            }
            return new IssueModel(issue);
        }
    }
}
