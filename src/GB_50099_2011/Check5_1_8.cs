/*
 * Checks classroom windows for end-wall length and the width of the wall between windows. For each
 * classroom, the centre of each window picked by the IsOutOfSpace test is projected onto every
 * edge of the room's minimum bounding rectangle. These projections give the distance from a window
 * to a corner, which is flagged below 1.00 m. For windows lying within 500 mm of one edge, they
 * also give the pier between neighbours along that edge, which is flagged above 1.20 m. Each
 * failure carries an annotation segment drawn at window-centre height, and projects that are not
 * schools return null.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    /// <summary>
    /// 教室或自然教室临走道一侧宜设置外窗，窗端墙长度不应小于1.2m；窗间墙宽度不宜大于1.2m。
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-5.1.8")]
    public class Check5_1_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issue = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }
            var windows = _data.Get<Window>();
            var windowDic = _data.GetDict<Window>();
            var classrooms = _data.GetSpaces(SpaceCategory.中小学__教室);

            // Window centres come from 3D bounding boxes and serve both the projections and the
            // annotation height.
            var windowCenterDic = windows.ToDictionary(x => x.Id, x => x.GetBoundingBox().Center);
            foreach (var room in classrooms)
            {
                var outwindows = windows.FindAll(x => x.IsOutOfSpace(room));
                //教室的最小外接矩形
                var ombb = IDBGeometryUtils.ComputeOMBB(BoundarySurface2dUtils.GetVertices(BoundarySurface2dUtils.GetSpaceBoundary(room), false));
                var edges = ombb.GetEdges();
                // Keyed by edge index, each inner map sends a window id to the foot of the
                // perpendicular from its centre onto that edge's line. The offset is not clamped,
                // so the point may lie beyond the edge's ends.
                var edgeWindows = edges.ToDictionary(e => edges.IndexOf(e), e => outwindows.ToDictionary(w => w.Id, w =>
                //e上距离窗户最近的点
                {
                    var wCenter = windowCenterDic[w.Id].To2d();
                    var dir = new Vector2d(e.StartPoint, wCenter);
                    var edir = new Vector2d(e.StartPoint, e.EndPoint);
                    edir.Normalize();
                    var offset = dir.Dot(edir);

                    return e.StartPoint.Translated(edir * offset);
                }));

                //窗户端墙
                foreach (var w in outwindows)
                {
                    var center = windowCenterDic[w.Id];
                    var center2d = center.To2d();
                    // This collects one projected point for each edge of the rectangle.
                    var nearPoints = edgeWindows.Values.Where(x => x.ContainsKey(w.Id)).Select(x => x[w.Id]).ToList();
                    nearPoints.Sort((x, y) =>
                     {
                         if (x.Distance(center2d) < y.Distance(center2d))
                         {
                             return -1;
                         }
                         return 1;
                     });
                    // After sorting by distance from the centre, the closest point is skipped and
                    // the second closest is used. The distance to it minus half the window width
                    // is the end-wall length: a centre 1800 mm away with a 1200 mm window gives
                    // 1.2 m, which passes.
                    var close1 = nearPoints[1];
                    var distance = close1.Distance(center2d) - w.Width / 2;
                    var dir = new Vector2d(center2d, close1);
                    dir.Normalize();
                    var wallLen = UnitUtils.Mm2MRound(distance);
                    if (wallLen < 1)
                    {
                        //描述
                        var description = new Description("教室前端侧窗窗端墙的长度小于1.00m", false);
                        var tipDesc = new Description($"教室前端侧窗窗端墙的长度为{wallLen}m，小于1.00m", false);

                        IssueAnnotation annotation = new IssueAnnotation();
                        // The segment runs from the window's side to the chosen point, at the
                        // window's centre height.
                        var lenSeg = new FENBEVO.GeomAlgoWrapper.Segment3d(center2d.Translated(dir * w.Width / 2).To3d(center.Z), close1.To3d(center.Z));
                        annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(lenSeg, $"窗端墙的长度 = {wallLen}m"));
                        IDBCommon.Component com = IssueModelUtils.GetComponent(w, tipDesc, new List<GraphicElement>() { room }, annotation);
                        issue.AddComponent(new IssueCaseInfo("0", description, refViewLegendId: IDBCommon.LegendId.侧前窗), com);

                    }

                }


                foreach (var connId in edgeWindows.Keys)
                {
                    //同一面上的窗户
                    var conn = edgeWindows[connId].Where(x => x.Value.Distance(windowCenterDic[x.Key].To2d()) < 500).ToList();
                    if (conn.Count >= 2)
                    {
                        var edge = edges[connId];
                        // Sorting by distance from the edge's start point makes consecutive
                        // entries neighbours along the wall.
                        conn.Sort((x, y) =>
                        {
                            var lening = x.Value.Distance(edge.StartPoint);
                            var leney = y.Value.Distance(edge.StartPoint);
                            if (lening < leney)
                            {
                                return -1;
                            }
                            return 1;
                        });
                        for (int i = 0; i < conn.Count - 1; i++)
                        {
                            var w1 = windowDic[conn[i].Key];
                            var w2 = windowDic[conn[i + 1].Key];
                            var wH = windowCenterDic[conn[i].Key].Z;
                            var p1 = conn[i].Value;
                            var p2 = conn[i + 1].Value;
                            // Pier width is the gap between neighbouring projections less half of
                            // each window's width. Projections 3000 mm apart with 1500 mm windows
                            // give 1.5 m, which exceeds 1.2 m and is flagged.
                            var len = UnitUtils.Mm2MRound(p1.Distance(p2) - w1.Width / 2 - w2.Width / 2);
                            if (len > 1.2)
                            {
                                //描述
                                var dir = new Vector2d(p1, p2);

                                dir.Normalize();
                                // The segment spans from the facing side of w1 to the facing side
                                // of w2, drawn at the first window's centre height.
                                Segment3d lenSeg = new Segment3d(p1.Translated(dir * w1.Width / 2).To3d(wH), p2.Translated(dir * -w2.Width / 2).To3d(wH));
                                IssueAnnotation annotation = new IssueAnnotation();
                                annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(lenSeg, $"窗间墙的长度 = {len}m"));
                                var description = new Description($"教室窗间墙宽度大于1.20m", false);
                                var tipDesc = new Description($"教室窗间墙宽度为{len}m，大于1.20m", false);
                                IDBCommon.Component com = IssueModelUtils.GetComponent(room, tipDesc, new List<GraphicElement>() { w1, w2 }, annotation);
                                issue.AddComponent(new IssueCaseInfo("0", description, refViewLegendId: IDBCommon.LegendId.侧前窗), com);
                            }
                        }

                    }
                }
            }

            return new IssueModel(issue);

        }
    }
}
