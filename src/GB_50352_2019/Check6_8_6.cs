/*
 * Checks headroom over each stair's flights and landings against 2.2 and 2.0, and reports one
 * component per failing stair. Step rectangles become split lines set 300 beyond each step edge
 * whose corner lies within a landing's height range. Landing top triangles are cut along these
 * lines; pieces left of a line join the flight surfaces and the rest stay landing surfaces.
 * Undersides of steps, landings and nearby slabs and beams are gathered in one dictionary. Each
 * walking triangle is then measured up to the closest underside above it, and slabs or beams
 * causing failures become adjacent elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    /// <summary>
    /// 平台上部及下部过道处的净高不应小于2.0m。
    /// 梯段净高不应小于2.2m。
    /// 当走道等处的净高不足2.0m时，应在楼梯邻空一侧设置安全防护设施。
    /// </summary>
    [ClauseIndex(Number = "GB 50352-2019-6.8.6")]
    class Check6_8_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var dic = new IssueDic();
            List<Stair> stairs = _data.Get<Stair>();
            List<Step> steps = _data.Get<Step>();
            List<Platform> platforms = _data.Get<Platform>();
            var stepDict = CheckUtils.GetObjectHostIdDictionary(steps);
            var platformDict = CheckUtils.GetObjectHostIdDictionary(platforms);

            List<Triangle> upTriangles = new List<Triangle>();
            List<Triangle> downTriangles = new List<Triangle>();

            // Holds underside triangles keyed by stair Id for steps and landings and, further
            // down, by element Id for slabs and beams; GetInvalidSegment returns the key it hit,
            // which traces a failure back to a slab or beam.
            var stepDownTrianglesDict = new Dictionary<long, List<Triangle>>();
            // stepUpTrianglesDict holds surfaces checked against 2.2 (steps plus landing pieces
            // beside steps); platformUpTrianglesDict holds those checked against 2.0.
            var stepUpTrianglesDict = new Dictionary<long, List<Triangle>>();
            var platformUpTrianglesDict = new Dictionary<long, List<Triangle>>();

            var rects = new Dictionary<long, List<InclinedRectangle3d>>();
            List<Segment3d> splitSegs = new List<Segment3d>();
            foreach (var step in steps)
            {
                // Steps without a host stair are left out of all dictionaries.
                if (step.HostId != null)
                {
                    var ig = new IDBGeometry(step);
                    if (ig.IsVaild)
                    {
                        // Every valid step's rectangle is kept under its host stair, so
                        // landings are split only by steps of their own stair.
                        if (!rects.ContainsKey(step.HostId.Value))
                        {
                            rects[step.HostId.Value] = new List<InclinedRectangle3d>();
                        }
                        rects[step.HostId.Value].Add(IDBGeometryUtils.GetInclinedRectangle3d(ig.Vertices));
                        var downTriangle = ig.GetDownwardTriangles();
                        DictUtils.AddToDict(stepDownTrianglesDict, step.HostId.Value, downTriangle);
                        var upTriangle = ig.GetUpwardTriangles();
                        DictUtils.AddToDict(stepUpTrianglesDict, step.HostId.Value, upTriangle);
                    }
                }
            }
            foreach (var platform in platforms)
            {
                if(platform.HostId != null)
                {
                    var ig = new IDBGeometry(platform);
                    if (ig.IsVaild)
                    {
                        // A landing whose stair has no valid steps gets no split lines.
                        var segments = GetSplitSegment(ig, rects.ContainsKey(platform.HostId.Value) ? rects[platform.HostId.Value] : new List<InclinedRectangle3d>());
                        var triangle = ig.GetDownwardTriangles();
                        // Landing undersides go under the stair's own key, so a flight passing
                        // beneath a landing of the same stair is measured against it.
                        if (stepDownTrianglesDict.ContainsKey(platform.HostId.Value))
                        {
                            stepDownTrianglesDict[platform.HostId.Value].AddRange(triangle);
                        }
                        else
                        {
                            stepDownTrianglesDict[platform.HostId.Value] = triangle;
                        }

                        var tri = ig.GetUpwardTriangles();
                        foreach (var seg in segments)
                        {
                            // Each split line is applied to the pieces left by the previous ones,
                            // so a landing beside two flights is cut by all of their lines.
                            SplitBySegment(tri, LineUtils.To2d(seg));
                        }

                        foreach (var t in tri)
                        {
                            // A piece left of any one split line counts as flight surface; with no
                            // split lines every piece stays landing surface.
                            if (LeftToDirectedSegments(segments, t))
                            {
                                upTriangles.Add(t);
                                DictUtils.AddToDict(stepUpTrianglesDict, platform.HostId.Value, t);
                            }
                            else
                            {
                                downTriangles.Add(t);
                                DictUtils.AddToDict(platformUpTrianglesDict, platform.HostId.Value, t);
                            }
                        }
                    }
                }
                
            }

            // Limits are in metres because they are compared with the rounded metre values from
            // GetInvalidSegment; flights need the higher one.
            double topLimit = 2.2; // 最小净高(下上)
            double bottomLimit = 2.0; // 最小净高(上下)

            var graphDict = new List<GraphicElement>();
            graphDict.AddRange(_data.Get<Slab>());
            graphDict.AddRange(_data.Get<Beam>());
            // ToDictionary throws when any two slabs or beams share an Id.
            var graphicsDict = graphDict.ToDictionary((x) => x.Id);


            foreach (var stair in stairs)
            {
                // A stair is checked only when it has both flight-side and landing-side surfaces;
                // otherwise it is skipped entirely.
                if (platformUpTrianglesDict.ContainsKey(stair.Id) && stepUpTrianglesDict.ContainsKey(stair.Id))
                {
                    var description = new Description("楼梯", true);
                    var description2 = new Description("楼梯", true);

                    foreach (var graph in graphDict)
                    {


                        // Only slabs and beams whose DistanceRatio to the stair is below 1 add
                        // their undersides, and a null ratio is skipped. The dictionary lives
                        // across the stair loop, so undersides added for one stair are also
                        // measured for later stairs.
                        var distance = IDBGeometryUtils.DistanceRatio(graph, stair, false);

                        if (distance != null && distance < 1)
                        {
                            //板下
                            var igb = new IDBGeometry(graph);
                            if (igb.IsVaild)
                            {
                                var bDownTriangles = igb.GetDownwardTriangles();
                                DictUtils.AddToDict(stepDownTrianglesDict, graph.Id, bDownTriangles);
                            }
                        }

                        
                    }

                    var upTs = stepUpTrianglesDict[stair.Id];
                    var downTs = platformUpTrianglesDict[stair.Id];

                    List<GraphicElement> adjacentElements = new List<GraphicElement>();
                    var topSeg = new List<Tuple<double, Segment3d>>();
                    foreach (var t in upTs)
                    {
                        // Each failing flight triangle yields its shortest vertical segment, and
                        // id is the dictionary key of the underside it hit.
                        var seg = GetInvalidSegment(t, stepDownTrianglesDict, topLimit, out var dist, out var id);
                        if (seg != null)
                        {
                            // A key equal to the stair's own Id means its own steps or landings;
                            // any other key is added once as an adjacent element, and only when
                            // graphicsDict holds it.
                            if (id != stair.Id)
                            {
                                if(adjacentElements.Find(x => x.Id == id) == null && graphicsDict.ContainsKey(id))
                                {
                                    adjacentElements.Add(graphicsDict[id]);
                                }
                            }
                            topSeg.Add(new Tuple<double, Segment3d>(dist, seg));
                        }
                    }
                    var downSeg = new List<Tuple<double, Segment3d>>();
                    foreach (var t in downTs)
                    {
                        // Landing surfaces go through the same search with the 2.0 limit and share
                        // the adjacent element list.
                        var seg = GetInvalidSegment(t, stepDownTrianglesDict, bottomLimit, out var dist, out var id);
                        if (seg != null)
                        {
                            if (id != stair.Id)
                            {
                                if (adjacentElements.Find(x => x.Id == id) == null && graphicsDict.ContainsKey(id))
                                {
                                    adjacentElements.Add(graphicsDict[id]);
                                }
                            }
                            downSeg.Add(new Tuple<double, Segment3d>(dist, seg));
                        }
                    }


                    if (downSeg.Any())
                    {
                        // description collects clause text for the case and description2 the
                        // measured minima for the component; the separator choice treats a
                        // description failing IsValid as having nothing appended yet.
                        description.Append("平台上部及下部过道处的净高不应小于2.0m", description.IsValid() ? Separator.Bar : Separator.None);
                        // The minimum is over the rounded metre values: landing heights of 1.95
                        // and 1.88 report 1.88.
                        description2.Append(string.Format("平台上部及下部过道处的最小净高为{0}m，" + "小于2.0m", downSeg.Min(x => x.Item1)), description2.IsValid() ? Separator.Bar : Separator.None);
                    }
                    if (topSeg.Any())
                    {
                        description.Append("梯段净高不应小于2.2m", description.IsValid() ? Separator.Bar : Separator.None);
                        description2.Append(string.Format("梯段最小净高为{0}m，" + "小于2.2m", topSeg.Min(x => x.Item1)), description2.IsValid() ? Separator.Bar : Separator.None);
                    }


                    if (description2.IsValid())
                    {
                        var an = new IssueAnnotation();
                        // One component per stair carries both kinds of failure, each as a segment
                        // labelled with its own height.
                        downSeg.ForEach(x => an.AddIssueSegment(IssueModelUtils.GetIssueSegment(x.Item2, string.Format("楼梯平台净高 = {0}m", x.Item1))));
                        topSeg.ForEach(x => an.AddIssueSegment(IssueModelUtils.GetIssueSegment(x.Item2, string.Format("楼梯梯段净高 = {0}m", x.Item1))));
                        var comp = IssueModelUtils.GetComponent(stair, description2, adjacentElements, an);
                        // Headroom failures use case key "0" with the Violation legend.
                        dic.AddComponent(new IssueCaseInfo("0", description, legendId: LegendId.Violation), comp);
                    }
                }

            }


            return new IssueModel(dic);

        }

        /// <summary>
        /// Scans every underside triangle, under every key, for the smallest vertical distance
        /// above tr. It returns that segment only when the rounded distance is below limit, with
        /// dMin set to the rounded value and id to the key hit.
        /// </summary>
        private Segment3d GetInvalidSegment(Triangle tr, Dictionary<long, List<Triangle>> downTriangles, double limit,out double dMin,out long id)
        {
            Segment3d result = null;
            dMin = double.MaxValue;
            id = -1;
            foreach (var stepId in downTriangles.Keys)
            {
                foreach (var tri in downTriangles[stepId])
                {

                    // Undersides whose lowest point is below the triangle's highest point are
                    // skipped, so only those fully above are measured; an underside exactly at
                    // tr's top height is still measured.
                    if (tr.MaxZ() > tri.MinZ())
                    {
                        continue;
                    }
                    var seg = tr.MinVerticalDistance(tri, out var distance);
                    // A null segment leaves the candidate unused.
                    if (seg != null && distance < dMin)
                    {
                        result = seg;
                        dMin = distance;
                        id = stepId;
                    }
                }
            }

            // With no underside above, no headroom is measured and the triangle is not reported.
            if (result == null)
            {
                return null;

            }


            // Rounds to three decimals away from zero before comparing, so 2199.6 becomes 2.2 and
            // passes the 2.2 limit, while 2199.4 becomes 2.199 and fails.
            var temp = UnitUtils.Mm2MRound(dMin, 3, MidpointRounding.AwayFromZero);


            if (temp < limit)
            {
                dMin = temp;
                return result;

            }

            // On a pass, dMin keeps its unrounded value, which the caller ignores because the
            // segment is null.
            return null;
        }


        private List<Segment3d> GetSplitSegment(IDBGeometry xdbGeo,List<InclinedRectangle3d> rects)
        {
            // Each split line lies 300 beyond the step edge it comes from, along the flight's plan
            // direction.
            float stepLen = 300;
            List<Segment3d> samllSegment = new List<Segment3d>();




            var box3d = xdbGeo.GetBoundingBox();
            var ptMaxZ = box3d.Max.Z;
            var ptMinZ = box3d.Min.Z;
            foreach (var rect in rects)
            {
                // Plan direction from the rectangle's bottom edge to its top edge; Z is dropped so
                // the offset stays horizontal.
                var vecBottonToTop = new Vector3d(Point2dUtils.To3d(Point3dUtils.To2d(rect.LBpt), 0),
                                 Point2dUtils.To3d(Point3dUtils.To2d(rect.LTpt), 0));
                vecBottonToTop.Normalize();

                // These two tests accept a bottom corner whose height lies within the landing's
                // bounding-box Z range, with a 0.000001 tolerance at each end; the bottom edge
                // then moves 300 against the bottom-to-top direction.
                if (rect.LBpt.Z - ptMaxZ < 0.000001)
                {
                    if (ptMinZ - rect.LBpt.Z < 0.000001)
                    {
                        samllSegment.Add(new Segment3d(rect.LBpt.Translated(vecBottonToTop*-stepLen), 
                            rect.RBpt.Translated(vecBottonToTop * -stepLen)));
                    }
                }

                // A top corner within the range adds the top edge moved 300 forward. It runs RT to
                // LT, opposite to the bottom edge's LB to RB, which flips the side
                // LeftToDirectedSegment treats as left.
                if (rect.LTpt.Z - ptMaxZ < 0.000001)
                {
                    if (ptMinZ - rect.LTpt.Z < 0.000001)
                    {
                        samllSegment.Add(new Segment3d(rect.RTpt.Translated(vecBottonToTop * stepLen),
                            rect.LTpt.Translated(vecBottonToTop * stepLen)));
                    }
                }
            }

            return samllSegment;
        }


        private void SplitBySegment(List<Triangle> triangles, Segment2d seg)
        {
            // Replaces each triangle the segment splits with its pieces in place and steps past
            // them, so the same segment does not split them again; unsplit triangles stay.
            for (int i = 0; i < triangles.Count;)
            {
                if (!triangles[i].SplitBySegment(seg, out var ts))
                {
                    i++;
                    continue;
                }
                triangles.RemoveAt(i);
                triangles.InsertRange(i, ts);
                i += ts.Count;

            }
        }

        private bool LeftToDirectedSegments(List<Segment3d> splitSegs, Triangle triangle)
        {
            // Returns true as soon as the triangle is left of one segment; an empty list gives
            // false.
            foreach (var seg3d in splitSegs)
            {
                var seg = LineUtils.To2d(seg3d);
                if (LeftToDirectedSegment(seg, triangle))
                {
                    return true;
                }
            }

            return false;
        }


        private bool LeftToDirectedSegment(Segment2d seg, Triangle triangle)
        {
            // A vertex fails when the cross product of the segment direction with the vector from
            // the end point to that vertex is below -0.000001; vertices on the line pass. For a
            // segment from (0,0) to (1,0), a vertex at (2,1) gives 1 and passes, while (2,-1)
            // gives -1 and fails.
            Vector2d vec1 = new Vector2d(seg.StartPoint, seg.EndPoint);
            foreach (var v in triangle.GetVertices())
            {
                Vector2d vec2 = new Vector2d(seg.EndPoint, Point3dUtils.To2d(v));
                if (vec1.Crossed(vec2) < -0.000001)
                {
                    return false;
                }
            }

            return true;
        }

        
    }
}
