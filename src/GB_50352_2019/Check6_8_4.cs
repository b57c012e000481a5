/*
 * Checks each stair's landings against minimum landing widths and records every shortfall in an
 * IssueModel. Steps and landings are grouped by host stair. For each valid landing, the step edges
 * that meet its bounding box decide whether it is treated as a turning or a straight-run landing.
 * Straight-run landings are measured from those edges, or by StairUtils when there are fewer than
 * two, and compared with 900. Turning landings are compared with the larger of 1200 and the flight
 * clearance. Each failing landing becomes a component whose measured segment is annotated.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    /// <summary>
    /// 中间平台的设计深度不应小于1.2m ，宽度不应小于楼梯宽度，且不得小于1.2m。
    /// 直跑楼梯的中间平台宽度不应小于0.9m。
    /// 当楼梯踏步数量设计超过18步时，应设置中间平台，平台的设计深度不应小于1.2m。
    /// </summary>
    [ClauseIndex(Number = "GB 50352-2019-6.8.4")]
    public class Check6_8_4 : ClauseInspector
    {
        /// <summary>
        /// Returns null, not an empty IssueModel, when the data holds no stairs; otherwise an
        /// IssueModel is returned even if no landing fails.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var dic = new IssueDic();
            #region 初始化楼梯信息
            List<Stair> stairs = _data.Get<Stair>();
            if (!stairs.Any())
            {
                return null;
            }
            // Steps and landings are keyed by host id and looked up below by stair Id, so elements
            // whose host is not a listed stair are never checked.
            var stepDict = CheckUtils.GetObjectHostIdDictionary(_data.Get<Step>());
            var platformDict = CheckUtils.GetObjectHostIdDictionary(_data.Get<Platform>());

            // Straight-run landing limit, matching the 0.9m of the clause text; it is the same for
            // every stair.
            double stairPlatformWidthLim = 900;

            foreach (var stair in stairs)
            {
                var stairId = stair.Id;
                // Turning-landing limit starts at 1200 (the clause's 1.2m) and is raised to the
                // flight clearance when that is larger: a clearance of 1350 gives a limit of 1350,
                // while 1100 leaves 1200.
                double stairTread = 1200; //最小踏面宽度
                double trd = StairUtils.GetTrdClearance(stairId); //扶手内侧 Clearance < 梯段净宽
                if (trd > stairTread)
                {
                    stairTread = trd;
                }

                // A stair missing from either dictionary keeps an empty list, so a stair without
                // landings produces no issue.
                List<Platform> platformList = new List<Platform>();
                if (platformDict.ContainsKey(stairId))
                {
                    platformList = platformDict[stairId];
                }
                List<Step> stepList = new List<Step>();
                if (stepDict.ContainsKey(stairId))
                {
                    stepList = stepDict[stairId];
                }

                // Both clause descriptions are built per stair; description goes with straight-run
                // failures and description2 with turning failures.
                var description = new Description("直跑楼梯的中间平台宽度不应小于" + UnitUtils.Mm2MRoundString(stairPlatformWidthLim));
                var description2 = new Description("当梯段改变方向时，扶手转向端处的平台最小宽度不应小于梯段净宽，并不得小于1.2m");

                foreach (var platform in platformList)
                {
                    IDBGeometry xdbGeo = new IDBGeometry(platform);
                    // Landings without valid geometry are skipped, not reported.
                    if (!xdbGeo.IsVaild)
                    {
                        continue;
                    }
                    BoundingBox3d platformBoundingBox = xdbGeo.GetBoundingBox();
                    // Returns the step edges that meet the landing's bounding box and, through the
                    // out parameter, the riser thickness that the straight-run measurement adds to
                    // its distances.
                    var stepPlatformOverlappedBoundary = StairUtils.GetStepPlatformOverlappedBoundary(stepList, platformBoundingBox, out double stepRiserThickness);
                    // A landing counts as turning when any two of these edges pass
                    // CheckSegment3dInline; with fewer than two edges it always takes the
                    // straight-run branch.
                    if (!IsStairCornerPlatform(stepPlatformOverlappedBoundary))
                    {
                        //直跑楼梯（梯段不改变方向）：平台最小宽度 > 限制宽度
                        Segment3d platformWidthSeg = null; // 平台最窄处的段 平面取法
                        // With no pair of step edges to measure between, the width comes from
                        // StairUtils using the 900 limit; the adjacent elements it returns are not
                        // used in this branch.
                        if (stepPlatformOverlappedBoundary.Count < 2)
                        {
                            var adjacentElements = new List<GraphicElement>();
                            platformWidthSeg = StairUtils.GetPlatformWidthSeg3d(platform, stairPlatformWidthLim, out adjacentElements);
                        }
                        else
                        {
                            platformWidthSeg = GetStraightStairPlatformWidthSeg3d(stepPlatformOverlappedBoundary, stepRiserThickness);
                        }

                        if (platformWidthSeg != null)
                        {
                            // The length is rounded to one decimal before the comparison, so
                            // 899.96 becomes 900.0 and passes, while 899.94 becomes 899.9 and is
                            // reported.
                            var platformWidth = UnitUtils.RoundAwayFromZero(platformWidthSeg.GetLength(), 1);
                            if (DoubleExtend.IsLess(platformWidth, stairPlatformWidthLim))
                            {
                                var issueSeg = IssueModelUtils.GetIssueSegment(platformWidthSeg, string.Format("楼梯平台最小宽度 = {0}", UnitUtils.Mm2MRoundString(platformWidth)));
                                IssueAnnotation annotation = new IssueAnnotation();
                                annotation.AddIssueSegment(issueSeg);

                                var widthDescription = new Description(
                                        "直跑楼梯的中间平台最小宽度为" + UnitUtils.Mm2MRoundString(platformWidth) + "，" +
                                        "小于规范规定的" + UnitUtils.Mm2MRoundString(stairPlatformWidthLim));

                                var comp = IssueModelUtils.GetComponent(platform, widthDescription, annotation: annotation);
                                // Straight-run failures use case key "0" with the Litigious
                                // legend, the same key and legend as turning failures but with a
                                // different clause description.
                                dic.AddComponent(new IssueCaseInfo("0", description, legendId: LegendId.Litigious), comp);
                            }
                        }
                    }
                    else
                    {
                        //改变方向的楼梯（梯段改变方向）：平台扶手处最小宽度 > 限制宽度
                        var platformWidthSeg = StairUtils.GetPlatformWidthSeg3d(platform, stairTread, out var adjacentElements); //平台测量点
                        // Measures the landing against stairTread and returns neighbouring
                        // elements, which are attached to the component below.
                        if (platformWidthSeg != null)
                        {
                            var platformWidth = UnitUtils.RoundAwayFromZero(platformWidthSeg.GetLength(), 1);
                            if (DoubleExtend.IsLess(platformWidth, stairTread))
                            {
                                var issueSeg = IssueModelUtils.GetIssueSegment(platformWidthSeg, string.Format("楼梯平台最小宽度 = {0}", UnitUtils.Mm2MRoundString(platformWidth)));
                                IssueAnnotation annotation = new IssueAnnotation();
                                annotation.AddIssueSegment(issueSeg);
                                var widthDescription = new Description(
                                        "平台最小宽度为" + UnitUtils.Mm2MRoundString(platformWidth), true);
                                // A limit above 1200 can only come from the flight clearance, so
                                // the message names the flight clear width; otherwise it names the
                                // code minimum.
                                if (stairTread > 1200)
                                {
                                    widthDescription.Append("小于梯段净宽" + UnitUtils.Mm2MRoundString(stairTread), Separator.Bar);
                                }
                                else
                                {
                                    widthDescription.Append("小于规范规定的" + UnitUtils.Mm2MRoundString(stairTread), Separator.Bar);
                                }

                                var comp = IssueModelUtils.GetComponent(platform, widthDescription, adjacentElements, annotation);
                                dic.AddComponent(new IssueCaseInfo("0", description2, legendId: LegendId.Litigious), comp);
                            }
                        }
                    }
                }
            }
            return new IssueModel(dic);
            #endregion
        }

        /// <summary>
        /// 判断当前平台内是否有转角的踏步
        /// </summary>
        /// <param name="stepPlatformOverlappedBoundary"></param>
        /// <returns></returns>
        private bool IsStairCornerPlatform(List<Segment3d> stepPlatformOverlappedBoundary)
        {
            // Compares every pair of segments and stops at the first pair CheckSegment3dInline
            // accepts; an empty or single-segment list returns false because the outer loop never
            // runs.
            bool isCornerShape = false;
            for (int i = 0; i < stepPlatformOverlappedBoundary.Count - 1; i++)
            {
                for (int j = i + 1; j < stepPlatformOverlappedBoundary.Count; j++)
                {
                    if (CurveUtils.CheckSegment3dInline(stepPlatformOverlappedBoundary[i], stepPlatformOverlappedBoundary[j]))
                    {
                        isCornerShape = true;
                        break;
                    }
                }

                if (isCornerShape)
                {
                    break;
                }
            }

            return isCornerShape;
        }

        /// <summary>
        /// 获取直跑楼梯平台的边界点
        /// </summary>
        /// <param name="stepPlatformOverlappedBoundary">踏步与平台边相邻的边界</param>
        /// <param name="stepRiserThickness">踏步宽度</param>
        /// <returns></returns>
        private Segment3d GetStraightStairPlatformWidthSeg3d(List<Segment3d> stepPlatformOverlappedBoundary, double stepRiserThickness)
        {
            // For every pair (i, j) of edges that are not inline, builds a segment from the
            // midpoint of edge j across to edge i, extended by the riser thickness, and keeps the
            // shortest; returns null when every pair is inline or there are fewer than two edges.
            Segment3d segment = null;
            for (int i = 0; i < stepPlatformOverlappedBoundary.Count - 1; i++)
            {
                for (int j = i + 1; j < stepPlatformOverlappedBoundary.Count; j++)
                {
                    // Plan direction of edge j; its normal is used only when the extrema search on
                    // edge i finds nothing.
                    Vector2d segmentDir = new Vector2d(Point3dUtils.To2d(stepPlatformOverlappedBoundary[j].StartPoint), Point3dUtils.To2d(stepPlatformOverlappedBoundary[j].EndPoint)); //两条平行线的方向

                    if (!CurveUtils.CheckSegment3dInline(stepPlatformOverlappedBoundary[i], stepPlatformOverlappedBoundary[j]))
                    {
                        Point3d stepSegMidPoint = stepPlatformOverlappedBoundary[j].StartPoint.Mid(stepPlatformOverlappedBoundary[j].EndPoint); //踏步边的中点
                        //计算踏步上某点到平台边界线的距离
                        Extrema2dPoint2Curve extrema2dPoint2Curve = new Extrema2dPoint2Curve(LineUtils.To2d(stepPlatformOverlappedBoundary[i]));
                        extrema2dPoint2Curve.Perform(Point3dUtils.To2d(stepSegMidPoint)); //点到平台边界的距离计算
                        double dist = 0;
                        Point3d point3d = default;
                        Vector2d vec = default;
                        // Without an extremum, the distance is taken along edge j's normal from
                        // the midpoint to the line through edge i's start point.
                        if (extrema2dPoint2Curve.NbExt() == 0)
                        {
                            vec = segmentDir.GetNormal(); //方向向量
                            vec.Normalize();

                            //计算线到线的最短距离
                            dist = Math.Abs(vec.Dot(new Vector2d(Point3dUtils.To2d(stepPlatformOverlappedBoundary[i].StartPoint), Point3dUtils.To2d(stepSegMidPoint)))) + stepRiserThickness; //两条线之间的最短距离
                            Geom2dIntCurve geom2dIntCurve = new Geom2dIntCurve();
                            // The normal is not known to point toward edge i, so the segment is
                            // first built along it and flipped when it does not intersect edge i.
                            point3d = stepSegMidPoint.Translated(new Vector3d(vec.X * dist, vec.Y * dist, 0));
                            Segment3d extLine = new Segment3d(stepSegMidPoint, point3d);
                            geom2dIntCurve.Perform(LineUtils.To2d(extLine), LineUtils.To2d(stepPlatformOverlappedBoundary[i]));
                            if (geom2dIntCurve.NbPoints() == 0)
                            {
                                point3d = stepSegMidPoint.Translated(new Vector3d(-vec.X * dist, -vec.Y * dist, 0));
                            }
                        }
                        else
                        {
                            // Here the distance is to the nearest point found on edge i, plus the
                            // riser thickness: a 1000 gap and a thickness of 20 give 1020, and the
                            // end point is placed 1020 along the direction to that nearest point.
                            dist = extrema2dPoint2Curve.Distance(0) + stepRiserThickness;
                            vec = new Vector2d(Point3dUtils.To2d(stepSegMidPoint), extrema2dPoint2Curve.Point(0));

                            //方向向量
                            vec.Normalize();
                            point3d = stepSegMidPoint.Translated(new Vector3d(vec.X * dist, vec.Y * dist, 0));
                        }
                        // A stored segment's length equals its dist, because its end is the
                        // midpoint moved by a unit plan vector times dist, so this comparison
                        // keeps the shortest width over all pairs.
                        if (segment == null || segment.GetLength() > dist)
                        {
                            segment = new Segment3d(stepSegMidPoint, point3d);
                        }
                    }
                }
            }

            return segment;
        }
    }
}
