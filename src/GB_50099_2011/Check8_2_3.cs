/*
 * Checks the clear width of circulation spaces in primary and middle school projects against 1.80
 * m or 2.40 m. Each circulation space gets its space graph and the doors that connect to it.
 * IsSingleSideAisle uses those to decide which threshold applies, and CheckUtils.CheckAisleWidth
 * measures the space against it. Only spaces that fail become components, all gathered into one
 * IssueModel. Projects that are not primary or middle schools get null rather than an empty model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.2.3")]
    public class Check8_2_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }

            //中小学的普通教室、专业教室、实验室、舞蹈教室、合班教室的走道应满足条件：
            //单侧走道及外廊的净宽不应小于1.80m
            //双侧走道的净宽不应小于2.40m
            var spaces = _data.GetSpaces(SpaceCategory.CIRCULATION);
            var doors = _data.Get<Door>();
            foreach (var aisle in spaces)
            {
                //构造该空间的图结构
                var aisleGraph = (SpaceGraph)ModelGraph.GetSpaceGraph(aisle);
                //对于每个走廊，收集连接到该走廊的门
                var connectedDoors = doors.FindAll(x => aisleGraph.ConnectToSpaceGraph(x));
                // Only the doors touching this aisle's graph feed the single- or double-sided
                // decision.
                var isSingleSide = IsSingleSideAisle(aisleGraph, connectedDoors);
                // Thresholds are in millimetres: 1800 for a single-sided aisle or outer gallery,
                // 2400 otherwise.
                double minWidth = isSingleSide ? 1800 : 2400;
                var sideDesc = isSingleSide ? "单侧走道及外廊" : "走道";

                //求出空间的最小宽度
                double minAisleWidth;
                IssueAnnotation annotation;
                // The width check receives the full door list, and returns the narrowest width and
                // a dimension annotation through out parameters.
                var hasIssue = CheckUtils.CheckAisleWidth(aisleGraph, minWidth, doors, out minAisleWidth, out annotation);

                if (!hasIssue)
                {
                    continue;
                }
                var description = new Description($"教学用房内的{sideDesc}净宽度小于{UnitUtils.Mm2MString(minWidth)}", false);
                var description2 = new Description($"教学用房内的{sideDesc}最小净宽为{UnitUtils.Mm2MRoundString(minAisleWidth, 3, MidpointRounding.AwayFromZero)}，小于{UnitUtils.Mm2MString(minWidth)}的规范要求", false);
                // The other spaces in the aisle graph, found by excluding the aisle's own Id, are
                // attached as related elements with the annotation.
                var component = IssueModelUtils.GetComponent(aisle, description2, aisleGraph.AllSpaces.Where(s => s.Id != aisle.Id).Select(s => s).ToList(), annotation);
                // Every failing aisle is added under the same case key "0", shown with the
                // dimension legend in plan view.
                issueDic.AddComponent(new IssueCaseInfo("0", description, LegendId.Dimension, ViewType.Plan), component);
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 该方法判断传入的走道是单侧走道还是双侧走
        /// 单侧：1、只有一边与其它空间相邻 2、没有穿堂风
        /// </summary>
        /// <param name="aisleGraph"></param>
        /// <param name="doorList"></param>
        /// <returns></returns>
        private bool IsSingleSideAisle(SpaceGraph aisleGraph, List<Door> doorList)
        {
            //穿堂风判定
            var bAnyWindBigEnough = aisleGraph.InnerBoundaries.Any(x => x.GetArea() > 3 * 1000 * 1000);
            // A hole in the aisle larger than 3 m² (3,000,000 mm²) counts as a through-draught, so
            // the aisle is treated as double-sided at once.
            if (bAnyWindBigEnough)
            {
                return false;
            }
            //只有一边与其它空间相邻
            var vertices = aisleGraph.Boundary.GetVertices();
            //有时候外边界会有重合，画了一小段一模一样的，先把极短的去掉
            var vertices2 = new List<Point2d>();
            // lastIndex starts at the final vertex, and `lastIndex = i++` keeps it one step
            // behind, so every vertex is compared with its predecessor, wrapping around.
            var lastIndex = vertices.Count - 1;
            for (int i = 0; i < vertices.Count; lastIndex = i++)
            {
                // A vertex is kept only if it lies at least 1000 mm from the previous original
                // vertex. For example, in (0,0), (500,0), (5000,0) the point (500,0) is dropped.
                if (vertices[i].Distance(vertices[lastIndex]) >= 1000)
                {
                    vertices2.Add(vertices[i]);
                }
            }

            var curves = new List<ICurve2d>();
            // The closing edge from the last vertex back to the first is included.
            for (int i = 0; i < vertices2.Count; i++)
            {
                curves.Add(new Segment2d(vertices2[i], vertices2[(i + 1) % vertices2.Count]));
            }
            var segments = CurveUtils.MergeCollinearSegments(curves);
            // One start point per merged edge gives the polygon's corners. Door edge indexes of -1
            // are discarded and duplicates removed. The aisle is single-sided when the number of
            // distinct door edges is at most (corners − 2) / 2 in integer division: 1 edge for a
            // rectangle, 2 for a six-corner L-shape.
            var polyVertices = segments.Select(x => x.GetStartPoint()).ToList();

            //判断每个门在多边形上是那条边
            var indexList = doorList.Select(d => CurveUtils.GetIndexOfPointOnPolygon(polyVertices, aisleGraph.GetDoorLocation(d))).Where(x => x != -1).Distinct().ToList();// 门可能包含多个点，去一下重
            //如果门没有连通两个及以上边，则是单侧
            return indexList.Count <= (polyVertices.Count - 2) / 2;
        }
    }
}
