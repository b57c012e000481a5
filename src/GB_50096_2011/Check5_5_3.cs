/*
 * For residential buildings only, flags bedrooms and living rooms under a roof where more than
 * half the floor area has a clear height below 2100 above the room's lowest point. For each roof,
 * a plane is built from each boundary loop, and GetUnderneathRoom selects the candidate rooms. For
 * each such room, every roof loop is sliced horizontally at that height; if this gives a chain of
 * cut lines, the share of the room's plan it covers is estimated. Otherwise the room outline is
 * raised by 2100, the first roof plane it crosses is found with CrossPlanes, and the outline is
 * clipped with CutByPlane to get the area with enough headroom. A room whose remaining area is
 * over half its total becomes an issue, and all issues share one case description.
 */
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 每套住宅套内使用面积中，利用坡屋顶内空间作卧室、起居室（厅）时，其1／2面积的室内净高不应低于2．10m。  
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-5.5.3")]
    public class Check5_5_3 : ClauseInspector
    {
        /// <summary>
        /// Returns null when the building is not residential or has no roofs; past those checks it
        /// always returns an IssueModel, which is empty when no room fails.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool isResidence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data));
            if(! isResidence)
            {
                return null;
            }
            IssueDic issueDic = new IssueDic();
            // One case description is shared by every issue this clause records.
            Description caseDraw = new Description("利用坡屋顶内空间作卧室、起居室（厅）时，有1/2的使用面积的室内净高低于2．10m");
            List<Roof> allRoofs = _data.Get<Roof>();
            if(!allRoofs.Any())
            { 
                return null; 
            }
            // The candidate list is built once and then filtered again for each roof.
            List<Space> allRoomList = new List<Space>();
            allRoomList.AddRange(_data.GetSpaces(SpaceCategory.Bedroom, SpaceCategory.LivingRoom ));
            foreach (Roof roof in allRoofs)
            {
                List<List<ICurve3d>> roofBoundaries = JsonConverter.ConvertJsonToBoundaryLoops3d(roof.BoundaryLoops);//得到屋顶边界，是一个伪轮廓，不一定闭合
                if (!roofBoundaries.Any())
                {
                    continue;
                }
                // Each plane passes through both ends of a loop's first segment and one further
                // point from the same loop.
                List<Plane> planes = new List<Plane>();
                foreach (List<ICurve3d> boundary in roofBoundaries)
                {
                    // Arcs and other non-segment curves are dropped, and a loop with fewer than
                    // three straight segments gives no plane.
                    List<Segment3d> segments = new List<Segment3d>();
                    foreach (var curve in boundary)
                    {
                        if (curve is Segment3d)
                        {
                            segments.Add(curve as Segment3d);
                        }
                    }
                    if (segments.Count < 3)
                    {
                        continue;
                    }
                    Point3d startP = segments[0].StartPoint;
                    Point3d endP = segments[0].EndPoint;
                    Point3d? thridP = null;
                    // Takes as the third point the start of the first segment that starts at
                    // neither end of the first segment. For a loop A→B, B→C, C→A, the segment B→C
                    // starts at endP B and is skipped, so C→A gives thridP = C and the plane runs
                    // through A, B and C.
                    foreach (Segment3d segment in segments)
                    {
                        if (!startP.IsAlmostEqualTo(segment.StartPoint))
                        {
                            if (endP.IsAlmostEqualTo(segment.StartPoint))
                            {
                                continue;
                            }
                            thridP = segment.StartPoint;
                            break;
                        }
                    }

                    // If every segment starts at A or B, no third point is found and this loop
                    // adds no plane.
                    if (thridP != null)
                    {
                        planes.Add(new Plane(startP, endP, (Point3d)thridP));//将当前屋顶推出的平面存储下来
                    }
                }
                // Rooms are looked up only for roofs that produced at least one plane.
                if (planes.Any())
                {
                    List<Space> underneathRoomList = GetUnderneathRoom(roof, allRoomList);

                    //找到各平面情况后，检查屋顶命中情况，跳过没有屋顶的空间
                    if (underneathRoomList.Any())
                    {
                        foreach (Space room in underneathRoomList)
                        {
                            
                            // Non-segment curves are dropped here, so room loops are
                            // assumed to hold straight segments only.
                            List<List<Segment3d>> roomBoundaries = JsonConverter.ConvertJsonToBoundaryLoops3d(room.BoundaryLoops).Select(x => x.OfType<Segment3d>().ToList()).ToList();
                            if(!roomBoundaries.Any())
                            {
                                continue;
                            }

                            // The room's bounding box supplies the floor level, and a room without
                            // a box is skipped.
                            BoundingBox3d bounding= IDBGeometryUtils.GetBoundingBox(room);
                            if (bounding !=null)
                            {
                                // The threshold is 2100 above the room box's lowest Z, in the same
                                // millimetre units that the fallback later converts to m² by
                                // dividing by 1,000,000.
                                double minHeight = bounding.Min.Z + 2100;

                                // A roof loop gives a cut line only when exactly two of its
                                // segments cross minHeight. For example, two sloping edges
                                // crossing at P1 and P2 give the line P1–P2, while a loop crossed
                                // zero or four times is dropped.
                                List<Segment3d> cutLine=new List<Segment3d>();
                                foreach (List<ICurve3d> loop in roofBoundaries)
                                {
                                    List<Point3d> points = new List<Point3d>();
                                    foreach (var curve in loop)
                                    {
                                        if (curve is Segment3d)
                                        {
                                            // HorizontalCutSegment returns the crossing through p,
                                            // and the point is kept only when it reports true.
                                            Point3d p = new Point3d();
                                            if (CurveUtils.HorizontalCutSegment(curve as Segment3d, minHeight, out p))
                                            {
                                                points.Add(p);
                                            }
                                        }
                                    }
                                    if(points.Count()==2)
                                    {
                                        Segment3d seg = new Segment3d(points.First(), points.Last());
                                        cutLine.Add(seg);
                                    }
                                }
                                // SortSegment3d links the cut lines into ordered chains; an empty
                                // result means no roof loop reached that height, and the
                                // plane-clipping branch runs instead.
                                List<List<Segment3d>> cutedges = CurveUtils.SortSegment3d(cutLine);

                                if (cutedges.Any())
                                {                                 
                                    // Only the first sorted chain is measured, and only the part of it
                                    // over the room: the estimated share of the room's plan that the
                                    // chain covers, times room.Area, gives the cut area in m².
                                    double cutedArea = CurveUtils.EstimateOverlapAreaPerRightArea(new List<List<Segment3d>> { cutedges.First() }, roomBoundaries, 20) * room.Area;
                                    double totalArea = room.Area;
                                    // uplifed is the part of the room not covered by the cut,
                                    // which is reported as lower than 2.1 m. For a 20 m² room with
                                    // 8 m² covered, it is 12 m²; the ratio 0.6 exceeds 0.5, so an
                                    // issue is raised, while exactly 0.5 is not.
                                    double uplifed = totalArea - cutedArea;
                                    if (uplifed / totalArea > 0.5)
                                    {
                                        // Suite type and storey number are used only in the
                                        // message text.
                                        string suiteTypeName = SuiteTypeUtils.GetSuiteTypeName(SuiteTypeUtils.GetSuiteType(room));
                                        int storeyNo = StoreyUtils.GetStoreyNo(StoreyUtils.GetStorey(room));
                                        // The total area is printed unrounded, while the low area
                                        // and the ratio are rounded to two decimals, away from
                                        // zero.
                                        Description s = new Description($"{storeyNo}F，{suiteTypeName}套型内{room.Name}的室内使用面积为{totalArea}平方m，坡屋顶低于2.1m的面积为{UnitUtils.RoundAwayFromZero(uplifed, 2)}平方m，" + $"比例为{UnitUtils.RoundAwayFromZero(uplifed / totalArea, 2)}，大于使用面积的1/2");
                                        // The room is the issue component, with the roof attached
                                        // as its related element.
                                        Component component = IssueModelUtils.GetComponent(room, s, new List<GraphicElement>() { roof });
                                        issueDic.AddComponent(new IssueCaseInfo("0", caseDraw), component);
                                    }
                                }
                                else
                                {
                                    // Each room loop is raised by 2100, and the first raised loop
                                    // with a segment strictly straddling any roof plane is used;
                                    // findRoofPlane receives that plane.
                                    List<Segment3d> toplineSegments = new List<Segment3d>();
                                    Plane findRoofPlane = null;
                                    foreach (List<Segment3d> bottomLine in roomBoundaries)
                                    {
                                        List<Segment3d> topLine = RiseUp(bottomLine, 2100);
                                        if(CrossPlanes(topLine, planes, out findRoofPlane))
                                        {
                                            toplineSegments = topLine;
                                            break;
                                        }
                                    }
                                    // If no raised loop crosses a plane, toplineSegments stays
                                    // empty, sorting gives no edges and the room is not reported.
                                    List<List<Segment3d>> edges = CurveUtils.SortSegment3d(toplineSegments);
                                    if (edges.Any())
                                    {
                                        // Keeps the part of the first sorted raised loop that lies
                                        // below the roof plane, where headroom is at least 2100.
                                        // Its area is divided by 1,000,000 to turn mm² into m², so
                                        // it can be compared with room.Area.
                                        double cutedArea = CurveUtils.AreaOfSortedPolygon3d(CutByPlane(edges.FirstOrDefault(), findRoofPlane))/ 1000000;
                                        double totalArea = room.Area;
                                        double uplifed =  totalArea - cutedArea;
                                        if (uplifed / totalArea > 0.5)
                                        {                                            
                                            string suiteTypeName = SuiteTypeUtils.GetSuiteTypeName(SuiteTypeUtils.GetSuiteType(room));
                                            int storeyNo = StoreyUtils.GetStoreyNo(StoreyUtils.GetStorey(room));
                                            Description s = new Description($"{storeyNo}F，{suiteTypeName}套型内{room.Name}的室内使用面积为{totalArea}平方米，坡屋顶低于2.1m的面积为{UnitUtils.RoundAwayFromZero(uplifed, 2)}平方米，" + $"比例为{UnitUtils.RoundAwayFromZero(uplifed / totalArea, 2)}，大于使用面积的1/2");
                                            Component component = IssueModelUtils.GetComponent(room, s, new List<GraphicElement>() { roof });
                                            issueDic.AddComponent(new IssueCaseInfo("0", caseDraw), component);
                                        }
                                    }
                                }                               
                            }                           

                        }
                    }
                }
            }
            return new IssueModel(issueDic);
        }
        /// <summary>
        /// A room counts as under the element when their height ranges overlap and the room's box
        /// centre lies inside the element's box in plan.
        /// </summary>
        private List<Space> GetUnderneathRoom(GraphicElement mainObj,List<Space> relatedRoomList)//获取指定构件下的房间
        {
            List<Space> underneathRooms = new List<Space>();
            // An element without a bounding box yields no rooms.
            BoundingBox3d box = IDBGeometryUtils.GetBoundingBox(mainObj);
            if (box == null)
                return underneathRooms;
            Point3d center = box.Center;
            foreach (Space room in relatedRoomList)
            {
                BoundingBox3d roomBox = IDBGeometryUtils.GetBoundingBox(room);
                if (roomBox == null)
                    continue;
                // A room lying wholly below or wholly above the element's height range is
                // rejected, while ranges that only touch still count.
                if (roomBox.Max.Z < box.Min.Z)
                    continue;
                if (roomBox.Min.Z > box.Max.Z)
                    continue;
                // The room centre is tested at the element centre's Z, so only X and Y decide; the
                // if guards only the Add below it.
                if(!box.IsOut(new Point3d(roomBox.Center.X, roomBox.Center.Y, center.Z)))
                underneathRooms.Add(room);
            }
            return underneathRooms;
        }
        /// <summary>
        /// Shifts every segment up by z while keeping X, Y and order, so a sorted loop stays
        /// sorted.
        /// </summary>
        private List<Segment3d> RiseUp(IEnumerable<Segment3d> segs,double z)
        {
            List < Segment3d > risedSegments = new List < Segment3d >();
            foreach (Segment3d seg in segs)
            {
                Point3d newStart = new Point3d(seg.StartPoint.X, seg.StartPoint.Y, seg.StartPoint.Z + z);
                Point3d newEnd = new Point3d(seg.EndPoint.X, seg.EndPoint.Y, seg.EndPoint.Z + z);
                risedSegments.Add(new Segment3d(newStart, newEnd));
            }
            return risedSegments;
        }
        private List<Segment3d> CutByPlane (List<Segment3d> sortedLoop,Plane p)
        {
            Vector3d normal = p.GetNormal();
            Point3d location = p.GetLocation();
            // The normal is turned to point upward, so a negative dot product means a point lies
            // below the plane.
            if (normal.Z < 0)
            {
                normal.Reverse();
            }
            List<Point3d> newPoints = new List<Point3d>();
            foreach (Segment3d seg in sortedLoop)
            {
                Point3d start = seg.StartPoint;
                Point3d end= seg.EndPoint;
                Vector3d vs = new Vector3d(location, start);
                Vector3d ve = new Vector3d(location, end);
                // For each segment: both ends below keeps the start; below to above keeps the
                // start and the crossing; above to below keeps only the crossing; both above keeps
                // nothing. An end exactly on the plane matches none of these cases.
                if (vs.Dot(normal) < 0 && ve.Dot(normal) < 0)
                {
                    newPoints.Add(start);
                }
                else if (vs.Dot(normal) < 0 && ve.Dot(normal) > 0)
                {
                    newPoints.Add(start);
                    newPoints.Add(CurveUtils.IntersectWithPlane(seg, p).Value);
                }
                else if (vs.Dot(normal) > 0 && ve.Dot(normal) < 0)
                {
                    newPoints.Add(CurveUtils.IntersectWithPlane(seg, p).Value);
                }
            }
                
            // The kept points are joined in order, and a closing segment runs from the last point
            // back to the first.
            List<Segment3d> newSegs = new List<Segment3d>();
            for(int i=0;i<newPoints.Count-1;i++)
            {
                newSegs.Add(new Segment3d(newPoints[i], newPoints[i + 1]));
            }
            newSegs.Add(new Segment3d(newPoints[newPoints.Count - 1], newPoints[0]));
            return newSegs;
        }
        /// <summary>
        /// Planes are tried in order and the first one crossed wins; roofPlane stays null when none
        /// is crossed.
        /// </summary>
        private bool CrossPlanes(List<Segment3d> segmentLoop, IEnumerable<Plane> ps,out Plane roofPlane)
        {
            roofPlane = null;
            foreach (Plane roofp in ps)
            {
                if(CrossPlane(segmentLoop,roofp))
                {
                    roofPlane = roofp;
                    return true;
                }               
            }
            return false;
        }
        /// <summary>
        /// A loop crosses a plane when any one of its segments does.
        /// </summary>
        private bool CrossPlane(List<Segment3d> segmentLoop,Plane p)
        {
            foreach (Segment3d seg in segmentLoop)
            {
                 if (CrossPlane(seg, p))
                {
                    return true;
                }
            }
            return false;
        }
        private bool CrossPlane(Segment3d seg,Plane p)
        {
            Point3d loc = p.GetLocation();
            Vector3d normal = p.GetNormal();
            Point3d segStart = seg.StartPoint;
            Point3d segEnd = seg.EndPoint;

            Vector3d dis1 = new Vector3d(loc, segStart);
            Vector3d dis2 = new Vector3d(loc, segEnd);

            // These are the signed distances of both ends along the normal. Their product is
            // negative only when the ends lie strictly on opposite sides (3 and −2 give −6, so
            // true), so a segment that touches or lies in the plane does not count.
            double ns = normal.Dot(dis1);
            double ne = normal.Dot(dis2);
            return ns * ne < 0;
        }
    }
}
