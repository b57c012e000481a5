/*
 * Answers spatial questions about building elements and spaces: whether an element lies in a
 * space, crosses its boundary, shares a wall or door with another space, or sits beside it. Most
 * checks first filter by storey and then test 2D points or segments against the boundary returned
 * by GetSpaceBoundary. StaircaseUtils uses these checks to classify the staircases in the shared
 * _data into smoke-proof, open, enclosed and scissor kinds. It keeps each result in a static list
 * that is built on first request and kept until Destroy runs.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// Stateless extension and helper methods over Space and GraphicElement; each result depends
    /// only on its arguments and the objects they reach.
    /// </summary>
    public static class SpaceUtils
    {
        /// <summary>
        /// 当前图元是否在指定的空间中
        /// 使用该方法时，需确保
        /// 图元已设置了StoreyId属性
        ///  图元的location或boundingbox不能为空
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="space"></param>
        /// <param name="includingInnerBoundary"></param>
        /// <returns></returns>
        public static bool IsInSpace<T>(this GraphicElement obj, T space, bool includingInnerBoundary = true) where T : Space
        {
            // The storey filter depends on the element kind. A roof passes only when the space is
            // below the roof's storey, a stair passes when the space is on the same storey or
            // below it, and any other element must share the space's storey.
            if (obj is Roof roof)
            {
                if (!space.IsBelowStorey(roof))
                {
                    return false;
                }
            }
            else if (obj is Stair stair)
            {
                if (!space.IsBelowStorey(stair) && !space.IsSameStorey(stair))
                {
                    return false;
                }
            }
            else if (!obj.IsSameStorey(space))
            {
                return false;
            }

            // A missing boundary means nothing can be inside, so the method returns false rather
            // than testing points.
            var boundary = space.GetSpaceBoundary();
            if (boundary == null)
            {
                return false;
            }
            else if (!includingInnerBoundary) //不包含房间的内边界
            {
                // The boundary is rebuilt from the curves reached through Curve(i) alone, and that
                // copy replaces the original for every containment test below.
                var noInnerBoundary = new BoundarySurface2d();
                for (int i = 0; i < boundary.NbCurves(); i++)
                {
                    noInnerBoundary.AppendBoundary(boundary.Curve(i));
                }
                boundary = noInnerBoundary;
            }

            // Location is tried in three forms, in order: a single point, then a point list where
            // any inside point is enough, then the bounding box.
            var location = JsonConverter.ToPoint2d(obj.StrLocation);
            if (location != null)
            {
                return BoundarySurface2dUtils.IsPointInsideSurface(location.Value, boundary);
            }

            var points = JsonConverter.ToPoint2ds(obj.StrLocation);
            if (points != null)
            {
                return points.Any(x => BoundarySurface2dUtils.IsPointInsideSurface(x, boundary));
            }

            var bBox = obj.GetBoundingBox();
            if (bBox != null)
            {
                // The fallback tests the box centre and the top-face midpoints projected to 2D;
                // one of them inside the boundary is enough.
                var points2 = bBox.Center.To2d();
                var midPoints = bBox.GetTopSurfaceMidPoints().ConvertAll(o => o.To2d());
                midPoints.Add(points2);
                return midPoints.Any(o => BoundarySurface2dUtils.IsPointInsideSurface(o, boundary));
            }

            return false;
        }

        /// <summary>
        /// Only the element's location read as a single 2D segment is tested, so an element stored
        /// as a point or point list never counts as crossing.
        /// </summary>
        public static bool IsCrossSpaceBoundary(GraphicElement graEle, Space space)
        {
            if (!graEle.IsSameStorey(space))
            {
                return false;
            }
            var locationB = JsonConverter.ToSegment2d(graEle.StrLocation);
            var curveA = space.GetSpaceBoundary();
            if (locationB == null || curveA == null)
            {
                return false;
            }
            return curveA.CrossBoundary(locationB);
        }

        /// <summary>
        /// 判断对象列表是否在指定的建筑空间内
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buildSpace"></param>
        /// <param name="objs"></param>
        /// <returns></returns>
        public static bool IsObjsInBuildSpace<T>(T buildSpace, List<GraphicElement> objs) where T : IDBObject
        {
            // An empty objs list always gives false. Types other than Space and Storey also give
            // false.
            if (buildSpace is Space space)
            {
                return objs.Any(o => IsInSpace(o, space));
            }
            else if (buildSpace is Storey storey)
            {
                return objs.Any(o => o.IsOnStorey(storey));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断房间是否通过门连接两个房间
        /// </summary>
        /// <param name="space"></param>
        /// <param name="checkSpace"></param>
        /// <param name="doorsToSpace"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool IsConnectSpace(this Space space, Space checkSpace, List<Door> doorsToSpace, double tolerance = 1e-6)
        {
            // A door linked to both spaces connects them even across storeys, so this check runs
            // before the same-storey filter.
            if (doorsToSpace.Any(x => x.ConnectToSpace(space) && x.ConnectToSpace(checkSpace)))
            {
                return true;
            }

            if (!space.IsSameStorey(checkSpace))
            {
                return false;
            }

            // The first loop of each space is treated as its outer boundary. Every pair of its
            // curves is tested for lying on one line and then for one containing the other within
            // tolerance. Example: A has edge (0,0)-(10,0) and B has edge (2,0)-(6,0); A contains
            // B, so the spaces share a wall.
            var boundaryA = JsonConverter.ConvertJsonToBoundaryLoops3d(space.BoundaryLoops);
            var bounaryB = JsonConverter.ConvertJsonToBoundaryLoops3d(checkSpace.BoundaryLoops);
            if (!bounaryB.Any() || !boundaryA.Any())
            {
                return false;
            }
            var curveOuterAs = boundaryA.First();
            var curveOuterBs = bounaryB.First();
            foreach (var curveOuterA in curveOuterAs)
            {
                foreach (var curveOuterB in curveOuterBs)
                {
                    if ((curveOuterA as Segment3d).CheckSegment3dInline(curveOuterB as Segment3d))
                    {
                        if (curveOuterB.To2d().IsContainCurve(curveOuterA.To2d(), tolerance) ||
                           curveOuterA.To2d().IsContainCurve(curveOuterB.To2d(), tolerance))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 验证rooms是否在room的内部或者在下方
        /// </summary>
        /// <param name="room"></param>
        /// <param name="objStorey"></param>
        /// <param name="objLocation"></param>
        /// <returns></returns>
        public static bool IsInsideOrBelowRoom(this Space room, Storey objStorey, Point2d objLocation)
        {
            // The point test is shared with IsInsideOrAboveRoom. Only the storey filter differs:
            // here the room's storey is the receiver of IsBelowStorey, and there objStorey is.
            if (!(room.IsOnStorey(objStorey) ||
               (StoreyUtils.GetStorey(room).IsBelowStorey(objStorey))))
            {
                return false;
            }
            var boundary = room.GetSpaceBoundary();
            return BoundarySurface2dUtils.IsPointInsideSurface(objLocation, boundary);
        }

        /// <summary>
        /// 判断rooms是否在room的内部或者在上方
        /// </summary>
        /// <param name="room"></param>
        /// <param name="objStorey"></param>
        /// <param name="objLocation"></param>
        /// <returns></returns>
        public static bool IsInsideOrAboveRoom(Space room, Storey objStorey, Point2d objLocation)
        {
            if (!room.IsOnStorey(objStorey) && !objStorey.IsBelowStorey(StoreyUtils.GetStorey(room)))
            {
                return false;
            }
            var boundary = room.GetSpaceBoundary();
            return BoundarySurface2dUtils.IsPointInsideSurface(objLocation, boundary);
        }

        /// <summary>
        /// A segment is built through the box centre along VAxis, reaching VLength plus tolerance
        /// on each side. With VLength 500 and tolerance 100 it runs from centre minus 600·VAxis to
        /// centre plus 600·VAxis. The room is beside the box when that segment meets any boundary
        /// curve.
        /// </summary>
        public static bool IsBesideSpace(this Space room, MinBoundingBox2d box, double tolerance)
        {
            var length = tolerance + box.VLength;
            var boundary = room.GetSpaceBoundary();
            var box2dSeg = new Segment2d(box.Center.Translated(box.VAxis * length),
                                         box.Center.Translated(box.VAxis * -length));
            // The using block disposes the native intersection helper on both return paths.
            using (var queryIntCurve = new Geom2dIntCurve())
            {
                for (int i = 0; i < boundary.NbCurves(); i++)
                {
                    queryIntCurve.Perform(box2dSeg, boundary.Curve(i));
                    if (queryIntCurve.NbPoints() > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The result follows the order of the group's room ids. Ids with no match among rooms on
        /// the group's storey are skipped, and a repeated id adds its space again.
        /// </summary>
        public static List<Space> GetAllRooms(this RoomGroup group, List<Space> rooms)
        {
            var ids = new List<Space>();
            var roomsAtStorey = rooms.FindAll(x => x.StoreyId == group.StoreyId);
            foreach (var roomId in group.GetRoomIds())
            {
                var find = roomsAtStorey.Find(x => x.Id == roomId);
                if (find != null)
                {
                    ids.Add(find);
                }
            }
            return ids;
        }

        public static bool IgnoreInnerBoundary(this Space s)
        {
            // Elevator spaces and spaces whose Area exceeds 5000 are flagged.
            return s.Is(SpaceCategory.ELEVATOR) || s.Area > 5000;
        }

        public static bool IsRoom(this object element, out Space room)
        {
            // room stays null unless the object is a Space that reports IsRoom, so the out value
            // and the return value always agree.
            room = null;
            if (element is Space spa && spa.IsRoom())
            {
                room = spa;
            }
            return room != null;
        }

        public static bool IsGivenSpace(this object element, SpaceCategory category, out Space space)
        {
            space = null;
            if (element is Space spa && spa.Is(category))
            {
                space = spa;
            }
            return space != null;
        }

        public static bool IsGivenSpace(this object element, SpaceCategory category)
        {
            return IsGivenSpace(element, category, out _);
        }

        public static bool IsOnlyOf(this Space space, SpaceCategory category)
        {
            // A null space gives false. The category must be the space's single category, not just
            // one of several.
            return space!=null && space.Is(category) && space.GetCategories().Count == 1;
        }

        /// <summary>
        /// Every pair of spaces is compared, so the cost grows with the square of the list size.
        /// </summary>
        public static List<Space> GetBottomSpace(List<Space> spaces)
        {
            var s = new List<Space>();
            foreach (var space in spaces)
            {
                // Each space must have a single-point StrLocation; otherwise Nullable.Value throws
                // InvalidOperationException.
                var pt = JsonConverter.ToPoint2d(space.StrLocation).Value;
                // A space is kept when no other space on its storey or on the storey directly below
                // contains its location, i.e. nothing else lies under it.
                if (!spaces.Any(x => x.Id != space.Id &&
                                     IsInsideOrAboveRoom(x, StoreyUtils.GetStorey(space), pt)
                                    )
                    )
                {
                    s.Add(space);
                }
            }

            return s;
        }
        public static double GetShortEdgeLength(Space space)
        {
            var plateGeo = new IDBGeometry(space);
            // The oriented bounding box width is passed to Mm2MRound with two digits, and
            // midpoints round away from zero, so 1.235 becomes 1.24.
            return UnitUtils.Mm2MRound(plateGeo.GetOMBB().Width(), 2, MidpointRounding.AwayFromZero);
        }



    }
    /// <summary>
    /// Each classifier list is cached in a static field and filled lazily from _data. The same list
    /// instance is handed to every caller until Destroy clears it.
    /// </summary>
    public class StaircaseUtils : GlobalDataFilter
    {

        private static List<Space> staircases = null;
        /// <summary>
        /// Destroy empties each list before dropping it, so lists that callers still hold from
        /// earlier Get calls become empty too. It must run before _data changes, or stale results
        /// are returned.
        /// </summary>
        public static void Destroy()
        {
            if (staircases != null)
            {
                staircases.Clear();
                staircases = null;
            }

            if (smokeProofStaircases != null)
            {
                smokeProofStaircases.Clear();
                smokeProofStaircases = null;
            }

            if (openStaircases != null)
            {
                openStaircases.Clear();
                openStaircases = null;
            }

            if (enclosedStaircases != null)
            {
                enclosedStaircases.Clear();
                enclosedStaircases = null;
            }

            if (scissorStaircases != null)
            {
                scissorStaircases.Clear();
                scissorStaircases = null;
            }

            if (scissorStairs != null)
            {
                scissorStairs.Clear();
                scissorStairs = null;
            }

        }

        /// <summary>
        /// 获取所有疏散楼梯间
        /// </summary>
        /// <returns></returns>
        public static List<Space> GetStaircase()
        {
            if (staircases != null)
            {
                return staircases;
            }
            // Only the first call queries _data; later calls return this same list.
            staircases = _data.GetSpaces(SpaceCategory.STAIRCASE);
            return staircases;
        }

        /// <summary>
        /// 判断楼梯间是否为防烟楼梯间
        /// 防烟楼梯间：通过防火门与前室连接
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsSmokeProofStairCase(Space room)
        {
            if (room.Is(SpaceCategory.STAIRCASE))
            {
                // A staircase is smoke-proof when any door touching it also touches one of the
                // front rooms from FrontRoomUtils. Non-staircase spaces are rejected first.
                var doors = _data.Get<Door>().FindAll(x => x.ConnectToSpace(room));
                var frontRooms = FrontRoomUtils.GetFrontRoom();
                return doors.Any(x => x.ConnectToSpaces(frontRooms));
            }
            return false;
        }

        /// <summary>
        /// 防烟楼梯间
        /// </summary>
        /// <returns></returns>
        private static List<Space> smokeProofStaircases = null;
        public static List<Space> GetSmokeProofStaircase()
        {
            if (smokeProofStaircases != null)
            {
                return smokeProofStaircases;
            }

            smokeProofStaircases = new List<Space>();
            foreach (var staircase in GetStaircase())
            {
                if (IsSmokeProofStairCase(staircase))
                {
                    smokeProofStaircases.Add(staircase);
                }
            }
            return smokeProofStaircases;
        }

        /// <summary>
        /// 判断楼梯是否为开敞楼梯间
        /// 开敞楼梯间：一面开口或者无开口
        /// </summary>
        /// <param name="staircase"></param>
        /// <returns></returns>
        public static bool IsOpenStaircase(Space staircase)
        {
            // Open is defined purely as not enclosed, so each staircase falls into exactly one of
            // the two lists.
            return !IsEnclosedStaircase(staircase);
        }

        /// <summary>
        /// 开敞楼梯间
        /// </summary>
        /// <returns></returns>
        private static List<Space> openStaircases = null;
        public static List<Space> GetOpenStaircase()
        {
            if (openStaircases != null)
            {
                return openStaircases;
            }
            openStaircases = new List<Space>();
            foreach (var staircase in GetStaircase())
            {
                if (IsOpenStaircase(staircase))
                {
                    openStaircases.Add(staircase);
                }
            }
            return openStaircases;
        }

        /// <summary>
        /// 判断楼梯是否为封闭楼梯间
        /// 封闭楼梯间：两面及以上的开口
        /// </summary>
        /// <param name="staircase"></param>
        /// <returns></returns>
        public static bool IsEnclosedStaircase(Space staircase)
        {
            // The staircase must belong to some RoomGroup, since First throws when none contains
            // it. A group with one room id counts as enclosed, and two or more count as open.
            var openings = _data.Get<RoomGroup>()
              .First(x => x.Contains(staircase)).GetRoomIds();
            if (openings.Count > 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 封闭楼梯间
        /// </summary>
        /// <returns></returns>
        private static List<Space> enclosedStaircases = null;
        public static List<Space> GetEnclosedStaircase()
        {
            if (enclosedStaircases != null)
            {
                return enclosedStaircases;
            }

            enclosedStaircases = new List<Space>();
            foreach (var staircase in GetStaircase())
            {
                if (IsEnclosedStaircase(staircase))
                {
                    enclosedStaircases.Add(staircase);
                }
            }

            return enclosedStaircases;
        }

        /// <summary>
        /// 判断楼梯是否为剪刀楼梯，
        /// 剪刀楼梯：至少两个楼梯重叠
        /// </summary>
        /// <param name="staircase"></param>
        /// <returns></returns>
        public static bool IsScissorStaircases(Space staircase)
        {
            // Steps are gathered with the inner boundary included, so steps standing inside inner
            // loops still count for this staircase.
            var steps = _data.Get<Step>();
            var staircaseSteps = new List<Step>();
            foreach (var step in steps)
            {
                if (step.IsInSpace(staircase, true))
                {
                    staircaseSteps.Add(step);
                }
            }

            // scissorStairs is filled here as a side effect. It records the host Stair objects of
            // overlapping steps and is shared across all staircases tested.
            if (scissorStairs == null)
            {
                scissorStairs = new List<Stair>();
            }

            var stairs = _data.Get<Stair>();
            var count = staircaseSteps.Count;
            for (int i = 0; i < count - 1; i++)
            {
                var stepI = staircaseSteps[i];
                var bBoxI = stepI.GetBoundingBox();
                for (int j = i + 1; j < count; j++)
                {
                    var stepJ = staircaseSteps[j];
                    var bBoxJ = stepJ.GetBoundingBox();
                    if (bBoxJ.Center.Z.IsBetween(bBoxI.Min.Z, bBoxI.Max.Z))
                    {
                        var x = stairs.Find(z => z.Id == stepI.HostId);
                        if (x != null && !scissorStairs.Contains(x))
                        {
                            scissorStairs.Add(x);
                        }

                        var stair_j = stairs.Find(z => z.Id == stepJ.HostId);
                        if (stair_j != null && !scissorStairs.Contains(stair_j))
                        {
                            scissorStairs.Add(stair_j);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 剪刀楼梯
        /// </summary>
        /// <returns></returns>
        private static List<Space> scissorStaircases = null;
        public static List<Space> GetScissorStaircase()
        {
            if (scissorStaircases != null)
            {
                return scissorStaircases;
            }

            scissorStaircases = new List<Space>();
            foreach (var staircase in GetStaircase())
            {
                if (IsScissorStaircases(staircase))
                {
                    scissorStaircases.Add(staircase);
                }
            }

            return scissorStaircases;
        }

        /// <summary>
        /// 是否连接到出口
        /// </summary>
        /// <param name="checkSpaces"></param>
        /// <returns></returns>
        public static List<Space> IsToSpace(List<Space> checkSpaces)
        {
            // A staircase is kept when it connects to any of the given spaces, either through a
            // shared door or through a collinear shared boundary edge.
            var doors = _data.Get<Door>();
            var connectSpaces = new List<Space>();
            foreach (var staircase in GetStaircase())
            {
                if (checkSpaces.Any(o => staircase.IsConnectSpace(o, doors, 1e-6)))
                {
                    connectSpaces.Add(staircase);
                }
            }

            return connectSpaces;
        }

        public static List<Space> GetConnectStaircases(Space staircase)
        {
            // Every staircase on any storey whose location point falls inside this staircase's
            // plan boundary is collected. The result is sorted by storey elevation, which gives
            // the vertical stack from bottom up.
            var boundary = staircase.GetSpaceBoundary();
            var connectStaircases = new List<Space>();
            foreach (var space in GetStaircase())
            {
                var location = JsonConverter.ToPoint2d(space.StrLocation);
                if (location != null && BoundarySurface2dUtils.IsPointInsideSurface(location.Value, boundary))
                {
                    connectStaircases.Add(space);
                }
            }
            return connectStaircases.OrderBy(st => st.GetStorey().Elevation).ToList();
        }

        public static List<List<Space>> GetStaircasesConnectingList(List<Space> staircases)
        {
            var orderLists = new List<List<Space>>();
            foreach (var staircase in staircases)
            {
                var count = 0;
                // The loop stops once the collected stacks hold as many staircases as the input. A
                // staircase already in a stack is skipped, so each stack is added once. Example:
                // A, B and C stacked give [A,B,C] on the first pass, and the loop breaks on the
                // next.
                orderLists.ForEach(l =>
                {
                    count += l.Count;
                });
                if (count == staircases.Count)
                {
                    break;
                }

                var connectingS = GetConnectStaircases(staircase);
                if (!orderLists.Any(s => s.Contains(staircase)))
                {
                    orderLists.Add(connectingS);
                }
            }
            return orderLists;
        }

        /// <summary>
        /// Shared by IsScissorStaircases and IsScissorStair, and reset only by Destroy.
        /// </summary>
        private static List<Stair> scissorStairs = null;
        public static bool IsScissorStair(Stair stair)
        {
            // GetScissorStaircase is called so that scissorStairs is populated by
            // IsScissorStaircases before the lookup. On later calls the cached list is returned
            // and scissorStairs keeps its earlier contents.
            var s = GetScissorStaircase();
            return scissorStairs != null && scissorStairs.Contains(stair);
        }
    }
}
