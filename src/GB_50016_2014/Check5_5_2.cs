/*
 * Checks the fixed 5 m spacing twice on each storey. First it measures every pair of evacuation
 * doors serving the same room, leaving out module spaces, front rooms and staircases. Then it
 * measures every pair of safety exits on the storey along the path found between them. Each
 * measured pair adds a pass or fail component with an annotation drawn at the storey elevation,
 * and both checks fill one issue dictionary.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 建筑内的安全出口和疏散门应分散布置。每个房间相邻两个疏散门最近边缘之间的水平距离不应小于5m
    /// 两个安全出口布置时每层相邻两个安全出口最近边缘之间的水平距离不应小于5m
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.2")]
    public class Check5_5_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            #region 目的变量

            // The limit is in metres, and the measured distances are compared as metres.
            double distance = 5;
            IssueDic elements = new IssueDic();

            #endregion

            #region 变量

            var rooms = _data.GetRooms();
            var staircases = StaircaseUtils.GetStaircase();

            // 限定建筑空间
            var buildingFilterRoom = rooms.FindAll(o => !o.Is(SpaceCategory.Module) && !FrontRoomUtils.GetFrontRoom().Contains(o) && !staircases.Contains(o));

            // 安全出口过滤器 获取房间对应的安全出口（作为起点） 门/窗
            var safetyExitFilterDoor = CheckUtils.GetEvacuationDoors();
            // Exits are fetched once here and filtered per storey in the second check.
            var safetyExitFilterF = CheckUtils.GetSafetyExitsForDistance();

            #endregion

            #region 检查疏散门之间距离

            // 疏散门至疏散门
            var descForDoor = new Description("建筑内的安全出口和疏散门应分散布置，每个房间相邻两个疏散门最近边缘之间的水平距离不应小于5m");
            var descForSafetyZone = new Description("建筑内的安全出口和疏散门应分散布置，每层相邻两个安全出口最近边缘之间的水平距离不应小于5m");
            var spacesDoors = safetyExitFilterDoor;

            foreach (var storey in _data.Get<Storey>())
            {
                var storeyGraph = ModelGraph.GetStoreyGraph(storey);
                var spaceofStorey = buildingFilterRoom.FindAll(x => x.IsOnStorey(storey));
                foreach (var spaceItem in spaceofStorey)
                {
                    var spaceGraph = ModelGraph.GetSpaceGraph(spaceItem);
                    // A door belongs to the room when it connects to the room's space graph, so a
                    // door between two rooms is checked in each of them.
                    var currentSpaceDoors = spacesDoors.FindAll(x => spaceGraph.ConnectToSpaceGraph(x));
                    // The i/j loops visit each unordered pair once: three doors give three pairs,
                    // and fewer than two give none.
                    for (int i = 0; i < currentSpaceDoors.Count - 1; i++)
                    {
                        var previousDoor = currentSpaceDoors[i];

                        // A door without a two-point segment on this room's graph is left out of
                        // every pair.
                        var previousSeg = GetDoorInSpaceSegment(storeyGraph, previousDoor, spaceItem);
                        if (previousSeg == null)
                        { continue; }
                        for (int j = i + 1; j < currentSpaceDoors.Count; j++)
                        {
                            var afterDoor = currentSpaceDoors[j];

                            var afterSeg = GetDoorInSpaceSegment(storeyGraph, afterDoor, spaceItem);
                            if (afterSeg == null) { continue; }

                            // The measured line joins the nearest points of the two door segments,
                            // which gives the edge-to-edge spacing.
                            var line = CurveUtils.GetDistance(previousSeg, afterSeg);

                            // The millimetre length becomes metres rounded to three places, so
                            // 4999.6 mm reads as 5.000 m and passes.
                            var dis = UnitUtils.Mm2MRound(line.GetLength(), 3);
                            // The door check accepts 5 m or more, as does the exit check below.
                            bool isGreater = DoubleExtend.IsNotLess(dis, distance);
                            ComponentResult result = isGreater ? ComponentResult.PASS : ComponentResult.FAIL;
                            string flag = isGreater ? "" : "不";
                            Description dec = new Description(spaceItem.Name + "相邻两个疏散门最近边缘之间的水平距离为" + UnitUtils.ToMString(dis) + "，不应小于" + UnitUtils.ToMString(distance) + "，" + flag + "满足要求");
                            List<GraphicElement> relatedIDBObjects = new List<GraphicElement> { previousDoor, afterDoor };

                            var anno = new IssueAnnotation();
                            // The connecting line is lifted to the storey elevation so it is drawn
                            // at the right height.
                            anno.AddIssueSegment(LineUtils.To3d(line, storey.Elevation).GetIssueSegment("相邻两个疏散门最近边缘之间的水平距离=" + UnitUtils.ToMString(dis), SegmentType.Solid, AnnotationColor.cyan, 5));

                            var component = IssueModelUtils.GetComponent(result, spaceItem, dec, relatedIDBObjects, anno);
                            elements.AddComponent(new IssueCaseInfo("0", descForDoor, LegendId.Distance), component);
                        }
                    }
                }
            }

            #endregion
  
            #region 检查每层两两安全出口的距离

            var storeysf = _data.Get<Storey>();
            // With no storeys there are no exit pairs either, so only the door results are
            // returned.
            if (storeysf.Count == 0)
                return new IssueModel(elements);

            foreach (var storey in storeysf)
            {
                var storeyGraph = ModelGraph.GetStoreyGraph(storey);
                var sfItemsForStorey2 = safetyExitFilterF.FindAll(x => x.IsOnStorey(storey));
                for (int i2 = 0; i2 < sfItemsForStorey2.Count - 1; i2++)
                {
                    for (int j2 = i2 + 1; j2 < sfItemsForStorey2.Count; j2++)
                    {
                        // 求一层两两最近安全出口的最近边缘
                        CalculateMinDistance calculateMinDistance = new CalculateMinDistance(storeyGraph, sfItemsForStorey2[i2], sfItemsForStorey2[j2], false);
                        // The path is taken between the exits' vertex points, and a pair with no
                        // path found gets no component at all.
                        var evacuationPath = calculateMinDistance.GetEvacuationPath(DoorLocation.VertexPoint);

                        if (evacuationPath.HasValue)
                        {
                            double dis = evacuationPath.Value.GetDistance(2);
                            bool isNotLess = DoubleExtend.IsNotLess(dis, distance);
                            string flag = isNotLess ? "满足" : "不满足";
                            ComponentResult result = isNotLess ? ComponentResult.PASS : ComponentResult.FAIL;
                            Description dec = new Description("位于" + storey.StoreyName + "层相邻两个安全出口最近边缘之间的水平距离为" + UnitUtils.ToMString(dis) + "，不应小于" + UnitUtils.ToMString(distance) + "，" + flag + "要求");

                            var anno = new IssueAnnotation();
                            var anExit1 = evacuationPath.Value.GetPath3d(storey.Elevation).GetIssuePolyline("距离" + sfItemsForStorey2[j2].TypeName + "的距离 = " + UnitUtils.ToMString(dis), PolylineType.LineSegment, AnnotationColor.red, 5);
                            anno.AddIssuePolyline(anExit1);

                            // The component is anchored on the first exit of the pair, and the
                            // second is attached as the related object.
                            List<GraphicElement> relatedIDBObjects = new List<GraphicElement> { sfItemsForStorey2[j2] };
                            var component = IssueModelUtils.GetComponent(result, sfItemsForStorey2[i2], dec, relatedIDBObjects, anno);
                            elements.AddComponent(new IssueCaseInfo("0", descForSafetyZone, LegendId.Distance), component);
                        }
                    }
                }
            }
            #endregion

            return new IssueModel(elements);
        }

        /// <summary>
        /// Returns the door's opening as the segment between its two vertex locations on the room
        /// graph, or null when it has any other number of locations.
        /// </summary>
        private Segment2d GetDoorInSpaceSegment(StoreyGraph storeyGraph, Door door, Space room)
        {
            var graph = storeyGraph.GetSpaceGraph(room);
            var doorLocations = storeyGraph.GetDoorVertexLocationOnSpaceGraph(door, graph);
            if (doorLocations.Count == 2)
            {
                return new Segment2d(doorLocations[0], doorLocations[1]);
            }

            return null;
        }
    }
}
