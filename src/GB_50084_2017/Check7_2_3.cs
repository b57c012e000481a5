/*
 * Flags places where something wider than 1.2 m has no sprinkler under it, for GB 50084-2017
 * clause 7.2.3. Beams, air ducts and cable trays are checked one by one. On each storey, parallel
 * horizontal water pipes are first gathered into rows by GetPipeArray. Each row is then checked as
 * one block. A sprinkler counts as "under" an element or pipe row when its plan location lies
 * inside that footprint's oriented bounding box on the same storey. Each miss becomes an issue of
 * case "2", with a line drawn across the width that gives the rounded width in metres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using Newtonsoft.Json;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;


namespace FENBEVO.IDBAlgorithm.GB_50084_2017
{

    [ClauseIndex(
         Number = "GB 50084-2017-7.2.3")]
        public class Check7_2_3 : ClauseInspector
        {
            public override object Inspect(IDataFilter _data, InspectRule _rule)
            {
                var issueDic = new IssueDic();

                // Beams, air ducts and cable trays go into one list so that a single loop applies
                // the same width and sprinkler test to all three.
                var beams = new List<GraphicElement>();
                beams.AddRange(_data.Get<Beam>());
                beams.AddRange(_data.Get<AirDuct>());
                beams.AddRange(_data.Get<CableTray>());
                // Sprinklers of a beam's or pipe row's storey are tested by their 2D location, so a
                // sprinkler anywhere inside the footprint counts, whatever its height.
                var cnts = _data.Get<Sprinkler>();

                foreach (var beam in beams)
                {
                    // The oriented minimum bounding box of the element's footprint. It serves for
                    // a plain beam's width, for the sprinkler containment test and for placing the
                    // annotation line.
                    var omobb = beam.GetOMBB();

                    var length = 0.0;
                    var type = "梁";
                    // Ducts and trays take their width from their own Width property, not from the
                    // box. Only plain beams fall through to the box width.
                    if (beam is AirDuct airDuct)
                    {
                        length = airDuct.Width;
                        type = "风管";
                    }
                    else if (beam is CableTray cableTray)
                    {
                        length = cableTray.Width;
                        type = "桥架";
                    }
                    else
                    {
                        length = omobb.Width();
                    }

                    // The width is converted from millimetres to metres and rounded to two
                    // decimals before the comparison. For example, 1206 becomes 1.21 and is
                    // checked, while 1204 becomes 1.20 and is not.
                    var omobbWidth = UnitUtils.Mm2MRound(length, 2, MidpointRounding.AwayFromZero);
                    if (omobbWidth > 1.2)//最小外包矩形宽度大于1.2米
                    {
                        var flag = false;//下面是否有喷头
                        // The search stops at the first sprinkler found. If no sprinkler matches,
                        // flag stays false and the element is reported.
                        foreach (var cnt in cnts)
                        {
                            if (cnt.StoreyId == beam.StoreyId && omobb.IsPointInside(cnt.StrLocation.ToPoint2d().Value))
                            {
                                flag = true;
                                break;
                            }
                        }

                        if (!flag)
                        {
                            // The lowest Z of the element's 3D bounding box, so the annotation
                            // sits at the element's underside.
                            var height = (beam.GetBoundingBox()).Min.Z;
                            var vector2d = omobb.VAxis;
                            var omobbLength = omobb.VLength;
                            // The annotation line spans twice the chosen half-length, so the V
                            // axis is kept only if that span is within 10 of the width. Otherwise
                            // the U axis is used, and the line always runs across the element's
                            // width.
                            if (Math.Abs(omobbLength * 2 - length) > 10)
                            {
                                vector2d = omobb.UAxis;
                                omobbLength = omobb.ULength;
                            }

                            var annoSeg = new Segment2d(omobb.Center.Translated(vector2d * omobbLength), omobb.Center.Translated(vector2d * -omobbLength));
                            var anno = new IssueAnnotation();
                            anno.AddIssueSegment(IssueModelUtils.GetIssueSegment(annoSeg.To3d(height), string.Format("{0}宽度 = {1} m", type, omobbWidth)));
                            var description = new Description("宽度大于1.2m的" + type + "下方未设置喷头");
                            var location = new Description(StoreyUtils.GetStorey(beam).StoreyName + "层宽度大于1.2m的" + type + "下方未设置喷头");
                            // The issue is attached to the element itself, with the storey name in
                            // the location text and the width line as its annotation.
                            var component = IssueModelUtils.GetComponent(beam, location, annotation: anno);
                            issueDic.AddComponent(new IssueCaseInfo("2", description, LegendId.Annotation), component);
                        }
                    }
                }

                // 水管道
                var pipeDic = _data.Get<WaterPipe>().Where(x => x.StoreyId.HasValue).GroupBy(x=>x.StoreyId.Value).ToDictionary(x =>x.Key, x => x.ToList());
                // Pipes without a storey id were dropped when the dictionary was built. Grouping
                // by storey means a row never mixes pipes from different storeys, and sprinklers
                // are matched against that storey id.
                foreach (var item in pipeDic)
                {
                    // 每个楼层下
                    var storeyId = item.Key;
                    var pipes = item.Value.ToList();

                    var pipeArrays = GetPipeArray(pipes);
                    foreach (var tuple in pipeArrays)
                    {
                        // 每一排管道
                        var pipeDir = tuple.Item1;
                        pipeDir.Rotated(Math.PI / 2);
                        var distance = tuple.Item2;
                        var dPipes = tuple.Item3;

                        // A row is only checked if it holds at least two pipes and its smallest
                        // clear gap is at most 500. A single-pipe group keeps Double.MaxValue as
                        // its gap, so the gap test excludes it as well.
                        if (dPipes.Count <= 1 || distance > 500.0)
                            continue;

                        // Each pipe adds four corner points, widened by its outer diameter. The
                        // box of all corners therefore covers the row's full outer extent, not
                        // just the centre lines.
                        var vertices = new List<Point3d>();
                        dPipes.ForEach(x=> vertices.AddRange(GetPipeCriticalPoints(x)));
                        var omobb = (vertices.Select(x => x.To2d())).ComputeOMBB();

                        // Here the width comes from the box around the whole row, so it is the
                        // combined width of the pipes including the gaps between them.
                        var omobbWidth = UnitUtils.Mm2MRound(omobb.Width(), 2, MidpointRounding.AwayFromZero);
                        if (omobbWidth > 1.2)//最小外包矩形宽度大于1.2米
                        {
                            var flag = false;//下面是否有喷头
                            foreach (var cnt in cnts)
                            {
                                if (cnt.StoreyId == storeyId && omobb.IsPointInside(cnt.StrLocation.ToPoint2d().Value))
                                {
                                    flag = true;
                                    break;
                                }
                            }

                            if (!flag)
                            {
                                // The lowest corner Z across the row places the annotation at the
                                // row's underside.
                                var height = vertices.Min(x=>x.Z);

                                // Unlike the beam branch, the line always runs along the V axis,
                                // with no check against the width.
                                var annoSeg = new Segment2d(omobb.Center.Translated(omobb.VAxis * omobb.VLength), omobb.Center.Translated(omobb.VAxis * -omobb.VLength));
                                var anno = new IssueAnnotation();
                                anno.AddIssueSegment(IssueModelUtils.GetIssueSegment(annoSeg.To3d(height), string.Format("成排管道宽度 = {0} m", omobbWidth)));
                                var description = new Description("宽度大于1.2m的成排管道下方未设置喷头");
                                var location = new Description(StoreyUtils.GetStorey(storeyId).StoreyName + "层宽度大于1.2m的成排管道下方未设置喷头");
                                // The row is reported through its first pipe only. In sorted
                                // order, that is the pipe at the smallest offset across the row.
                                var component = IssueModelUtils.GetComponent(dPipes.First(), location, annotation: anno);
                                issueDic.AddComponent(new IssueCaseInfo("2", description, LegendId.Annotation), component);
                            }
                        }
                    }
                }

                return new IssueModel(issueDic);
            }

            /// <summary>
            /// Builds a rectangle's four corners around the pipe axis, each offset by half the
            /// actual outer diameter. The end points are listed in reverse offset order, so the
            /// corners go around the rectangle in turn.
            /// </summary>
            private List<Point3d> GetPipeCriticalPoints(WaterPipe pipe)
            {
                var isVerticalPipe = FireProtectionUtils.IsVerticalPipe(pipe);
                var seg = pipe.StrLocation.ToSegment3d();
                var width = pipe.ActualOuterDiameter;
                var dir = seg.UnitVector();
                Vector3d dir2;
                if (isVerticalPipe)
                {
                    dir2 = Vector3d.BasisX;
                }
                else
                {
                    // For a horizontal run, crossing with Z gives a horizontal vector at right
                    // angles to the pipe. Vertical pipes have no such cross product, so they use
                    // the X axis instead.
                    dir2 = dir.Crossed(Vector3d.BasisZ);
                }
                var spoint1 = seg.StartPoint.Translated(dir2 * width / 2.0);
                var spoint2 = seg.StartPoint.Translated(dir2 * -width / 2.0);
                var epoint1 = seg.EndPoint.Translated(dir2 * -width / 2.0);
                var epoint2 = seg.EndPoint.Translated(dir2 * width / 2.0);
                return new List<Point3d> { spoint1, spoint2, epoint1, epoint2 };
            }


            /// <summary>
            /// 计算成排管道
            /// </summary>
            /// <param name="pipes"></param>
            /// <returns>方向（垂直），最小间距，成排管道列表</returns>
            private List<Tuple<Vector2d, double, List<WaterPipe>>> GetPipeArray(List<WaterPipe> pipes)
            {
                // Each tuple holds the run direction, the smallest clear gap within the group, and
                // the group's pipes in order across the run. One pipe list can yield several
                // tuples per direction, from several rows and from splits at wide gaps.
                var pipeArray = new List<Tuple<Vector2d, double, List<WaterPipe>>>();

                // 获取平面方向
                var dirs = pipes.Select(x => x.StrLocation.ToSegment3d().UnitVector()).Where(x => Math.Abs(x.Z) < 1e-06).Select(x => x.To2d()).ToList();
                dirs.ForEach(x => x.Normalize());
                var distDirs = dirs.Distinct(new Vector2dComparer()).ToList();

                var segDic = pipes.ToDictionary(x => x.Id, x => x.StrLocation.ToSegment3d());
                foreach (var dir in distDirs)
                {
                    var dPipes = new List<WaterPipe>();
                    foreach (var pipe in pipes)
                    {
                        var unitVector = segDic[pipe.Id].UnitVector();
                        // Pipes with any vertical component are left out of every row, in line
                        // with the direction list built above.
                        if (Math.Abs(unitVector.Z) >= 1e-06)
                            continue;

                        var vec = unitVector.To2d();
                        vec.Normalize();

                        // Pipes that are parallel or antiparallel to dir are gathered. Directions
                        // that differ only in sense were merged by the distinct step above, so
                        // such pipes are gathered under one dir.
                        if (1 - Math.Abs(vec.Dot(dir)) < 1e-06)
                        {
                            dPipes.Add(pipe);
                        }
                    }

                    if (!dPipes.Any())
                        continue;

                    // The direction across the run, used both for sorting and for measuring the
                    // spacing between neighbouring pipes.
                    var dirRow = dir.Rotated(Math.PI / 2);
                    // Pipes are ordered by their start point's offset across the run direction, so
                    // neighbours in the list are neighbours across the row. Equal offsets compare
                    // as equal.
                    dPipes.Sort((x, y) =>
                    {
                        var point1 = segDic[x.Id].StartPoint.To2d().ToVector();
                        var point2 = segDic[y.Id].StartPoint.To2d().ToVector();
                        return point1.Dot(dirRow).CompareTo(point2.Dot(dirRow));
                    });

                    // 分成排
                    var dAlreadyPipes = new List<long>();
                    var dRowPipes = new List<List<WaterPipe>>();
                    // A pipe that is not yet placed starts a new row, and every later unplaced
                    // pipe that overlaps it along the run joins that row. Because both loops
                    // follow the sorted list, each row stays in across-run order.
                    foreach (var pipe1 in dPipes)
                    {
                        if (dAlreadyPipes.Contains(pipe1.Id))
                            continue;

                        var dRowPipe = new List<WaterPipe> { pipe1 };
                        dAlreadyPipes.Add(pipe1.Id);
                        foreach (var pipe2 in dPipes)
                        {
                            if (dAlreadyPipes.Contains(pipe2.Id))
                                continue;

                            // Membership is tested only against the row's first pipe, not against
                            // every pipe already in the row.
                            if (IsSameRow(segDic[pipe1.Id].To2d(), segDic[pipe2.Id].To2d(), dir))
                            {
                                dRowPipe.Add(pipe2);
                                dAlreadyPipes.Add(pipe2.Id);
                            }
                        }

                        if (dRowPipe.Any())
                        {
                            dRowPipes.Add(dRowPipe);
                        }
                    }

                    // 排序，每个管道之前间距最小平均值是多少
                    foreach (var dRowPipe in dRowPipes)
                    {
                        // Each row is walked in order and cut into groups wherever the gap between
                        // neighbours becomes too wide.
                        var pirpeArray = new List<WaterPipe> { dRowPipe.First() };
                        var distDis = Double.MaxValue;

                        for (int i = 1; i < dRowPipe.Count; i++)
                        {
                            var seg1 = segDic[dRowPipe[i-1].Id].To2d();
                            var seg2 = segDic[dRowPipe[i].Id].To2d();
                            var dist1 = dRowPipe[i - 1].NorminalDiameter;
                            var dist2 = dRowPipe[i].NorminalDiameter;
                            // The clear gap is the centre spacing across the run minus half of
                            // each nominal diameter. For example, DN 100 and DN 100 with centres
                            // 400 apart give 400 − 100 = 300.
                            var dis = Math.Abs(RowDistance(seg1, seg2, dirRow)) - (dist1 + dist2) / 2.0;

                            // A negative gap means the two pipes overlap. That pipe is then put
                            // into no group, and the next step measures from it.
                            if (dis < 0.0)
                                continue;

                            distDis = Math.Min(dis, distDis);

                            // A gap larger than three times the sum of the diameters starts a new
                            // group. With DN 100 and DN 100 the limit is 600, so a gap of 300
                            // stays in the group and a gap of 700 splits it. The splitting gap has
                            // already entered the minimum of the group being closed.
                            if (dis > (dist1 + dist2) * 3.0)
                            {
                                pipeArray.Add(new Tuple<Vector2d, double, List<WaterPipe>>(dir, distDis, pirpeArray));
                                distDis = Double.MaxValue;
                                pirpeArray = new List<WaterPipe> { dRowPipe[i] };
                            }
                            else
                            {
                                pirpeArray.Add(dRowPipe[i]);
                            }
                        }
                        // The last open group of the row is always saved, even if it holds only
                        // one pipe.
                        pipeArray.Add(new Tuple<Vector2d, double, List<WaterPipe>>(dir, distDis, pirpeArray));
                    }
                }

                return pipeArray;
            }

            /// <summary>
            /// The midpoint offset along the run direction must be below the average of the two
            /// lengths, whichever side seg2 lies on.
            /// </summary>
            private bool IsSameRow(Segment2d seg1, Segment2d seg2, Vector2d dir)
            {
                var vec = new Vector2d(seg1.GetMidPoint().Value, seg2.GetMidPoint().Value);
                return Math.Abs(vec.Dot(dir)) < (seg1.GetLength() + seg2.GetLength()) / 2.0;
            }


            private double RowDistance(Segment2d seg1, Segment2d seg2, Vector2d dir)
            {
                var vec = new Vector2d(seg1.GetMidPoint().Value, seg2.GetMidPoint().Value);
                // The result is signed: it is positive when seg2's midpoint lies ahead of seg1's
                // along dir. Callers take the absolute value when dir is the across-run vector.
                return vec.Dot(dir);
            }
        }
}
