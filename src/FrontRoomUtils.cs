/*
 * Sorts front-room spaces by the spaces their doors connect to, and finds the shortest
 * storey-graph path between element locations. FrontRoomUtils reads spaces and doors through the
 * inherited _data, and builds each category list from GetFrontRoom on first request. It keeps each
 * list in a static field until Destory runs, so later calls return the same list even if _data has
 * changed. CalculateMinDistance asks DistanceElement for candidate points of every start and end
 * element. It then evaluates each point pair on the StoreyGraph and keeps the shortest path found.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
    public class FrontRoomUtils : FENBEVO.IDBCommon.GlobalDataFilter 
    {

		/// <summary>
		/// Cache of every Front-category space; null means it has not been built yet, and the other
		/// Get methods build their lists from it.
		/// </summary>
		private static List<Space> frontRooms;

        private static List<Space> fireElevatorFrontRooms;

        private static List<Space> shareFrontRooms;

        private static List<Space> combineFrontRooms;

        private static List<Space> trinityFrontRooms;

        /// <summary>
        /// Hides the base class's Destory and resets only these five caches. Each list is cleared
        /// before being dropped, so a list a caller got earlier from a Get method is emptied too.
        /// </summary>
        public static new void Destory()
        {
            if (frontRooms != null)
            {
                frontRooms.Clear();
                frontRooms = null;
            }

            if (fireElevatorFrontRooms != null)
            {
                fireElevatorFrontRooms.Clear();
                fireElevatorFrontRooms = null;
            }

            if (shareFrontRooms != null)
            {
                shareFrontRooms.Clear();
                shareFrontRooms = null;
            }

            if (combineFrontRooms != null)
            {
                combineFrontRooms.Clear();
                combineFrontRooms = null;
            }

            if (trinityFrontRooms != null)
            {
                trinityFrontRooms.Clear();
                trinityFrontRooms = null;
            }
        }

        /// <summary>
        /// Returns the cached list itself rather than a copy, so a caller that adds or removes
        /// items changes what every later caller sees.
        /// </summary>
        public static List<Space> GetFrontRoom()
        {
            if (frontRooms != null)
            {
                return frontRooms;
            }
            frontRooms = _data.GetSpaces(SpaceCategory.Front);
            return frontRooms;
        }

        /// <summary>
        /// Not cached: each call scans all doors and re-reads the fire-elevator spaces. It is true
        /// when any door touching the front room also connects to any fire-elevator space, on any
        /// storey.
        /// </summary>
        public static bool IsFireElevatorFrontRoom(Space frontRoom)
        {
            List<Door> doors = _data.Get<Door>().FindAll(x => x.ConnectToSpace(frontRoom));
            List<Space> fireElevators = _data.GetSpaces(SpaceCategory.FireElevator);
            return doors.Any(x => x.ConnectToSpaces(fireElevators));
        }

        public static List<Space> GetFireElevatorFrontRoom()
        {
            if (fireElevatorFrontRooms != null)
            {
                return fireElevatorFrontRooms;
            }

            // The list is assigned before filling, so an empty result is still cached and is not
            // recomputed until Destory.
            fireElevatorFrontRooms = new List<Space>();

            List<Space> frontRooms = GetFrontRoom();
            foreach (var frontRoom in frontRooms)
            {
                if (FrontRoomUtils.IsFireElevatorFrontRoom(frontRoom))
                {
                    fireElevatorFrontRooms.Add(frontRoom);
                }
            }
            return fireElevatorFrontRooms;
        }

        /// <summary>
        /// A shared front room must first qualify as a fire-elevator front room, and must also have
        /// a door into an enclosed staircase.
        /// </summary>
        public static bool IsShareFrontRoom(Space frontRoom)
        {
            if (!IsFireElevatorFrontRoom(frontRoom))
            {
                return false;
            }

            // Unlike IsCombineFrontRoom, the staircases are not filtered to the front room's
            // storey; only the door connection limits the match.
            List<Space> staircases = StaircaseUtils.GetEnclosedStaircase();
            return _data.Get<Door>().FindAll(x => x.ConnectToSpace(frontRoom)).Any(x => x.ConnectToSpaces(staircases));
        }

        public static List<Space> GetShareFrontRoom()
        {
            if (shareFrontRooms != null)
            {
                return shareFrontRooms;
            }
            shareFrontRooms = new List<Space>();

            List<Space> frontRooms = GetFrontRoom();
            foreach (var frontRoom in frontRooms)
            {
                if (FrontRoomUtils.IsShareFrontRoom(frontRoom))
                {
                    shareFrontRooms.Add(frontRoom);
                }
            }
            return shareFrontRooms;
        }

        /// <summary>
        /// True when at least one scissor staircase on the same storey has every one of its doors
        /// among the front room's doors. A scissor staircase with no doors also satisfies this,
        /// because its difference set is empty.
        /// </summary>
        public static bool IsCombineFrontRoom(Space frontRoom)
        {
            List<Door> doors = _data.Get<Door>().FindAll(x => x.ConnectToSpace(frontRoom));
            List<Space> scissorStaircases = StaircaseUtils.GetScissorStaircase().FindAll(x => StoreyUtils.IsSameStorey(x, frontRoom));
            foreach (var scissorStaircase in scissorStaircases)
            {
                List<Door> staircaseDoors = _data.Get<Door>().FindAll(x => x.ConnectToSpace(scissorStaircase));

                // Example: the front room has doors {A,B,C}. A staircase with doors {A,B} leaves
                // nothing after Except, so the method returns true. A staircase with doors {A,D}
                // leaves D, and the loop moves on.
                if (!staircaseDoors.Except(doors).Any())
                {
                    return true;
                }
            }
            return false;
        }

        public static List<Space> GetCombineFrontRoom()
        {
            if (combineFrontRooms != null)
            {
                return combineFrontRooms;
            }

            combineFrontRooms = new List<Space>();

            List<Space> frontRooms = GetFrontRoom();
            foreach (var frontRoom in frontRooms)
            {
                if (FrontRoomUtils.IsCombineFrontRoom(frontRoom))
                {
                    combineFrontRooms.Add(frontRoom);
                }
            }
            return combineFrontRooms;
        }

        /// <summary>
        /// Needs both a fire-elevator door and a scissor staircase entered only through this room.
        /// It does not check for an enclosed staircase the way IsShareFrontRoom does.
        /// </summary>
        public static bool IsTrinityFrontRoom(Space frontRoom)
        {
            return IsFireElevatorFrontRoom(frontRoom) &&
                IsCombineFrontRoom(frontRoom);
        }

        public static List<Space> GetTrinityFrontRoom()
        {
            if (trinityFrontRooms != null)
            {
                return trinityFrontRooms;
            }

            trinityFrontRooms = new List<Space>();

            List<Space> frontRooms = GetFrontRoom();
            foreach (var frontRoom in frontRooms)
            {
                if (FrontRoomUtils.IsTrinityFrontRoom(frontRoom))
                {
                    trinityFrontRooms.Add(frontRoom);
                }
            }
            return trinityFrontRooms;
        }

        /// <summary>
        /// Returns the front rooms on the staircase's storey that share at least one door with it.
        /// It builds a new, uncached list on every call.
        /// </summary>
        public static List<Space> GetFrontRooms(Space staircase)
        {
            List<Space> result = new List<Space>();
            List<Door> doors = _data.Get<Door>().FindAll(x => x.ConnectToSpace(staircase));
            List<Space> frontRooms = GetFrontRoom().FindAll(x => StoreyUtils.IsSameStorey(x, staircase));
            foreach (var frontRoom in frontRooms)
            {               
                if (doors.Any(x => x.ConnectToSpace(frontRoom)))
                {
                    result.Add(frontRoom);
                }
            }
            return result;
        }

    }


    class CalculateMinDistance : GetEvacuationPathBase
    {
        /// <summary>
        /// When true, any start/end pair whose elements have equal Id is not evaluated.
        /// </summary>
        private bool _skipIfSameElement;

        private List<GraphicElement> _startElements = new List<GraphicElement>();

        private List<GraphicElement> _endElements = new List<GraphicElement>();

        public CalculateMinDistance(StoreyGraph storeyGraph, GraphicElement startElement, GraphicElement endElement, bool skipIfSameElement = false)
        {
            this._storeyGraph = storeyGraph;
            this._startElements.Add(startElement);
            this._endElements.Add(endElement);
            this._skipIfSameElement = skipIfSameElement;
        }

        /// <summary>
        /// The end list is stored by reference, so changes the caller makes to it before the path
        /// is computed are seen here.
        /// </summary>
        public CalculateMinDistance(StoreyGraph storeyGraph, GraphicElement startElement, List<GraphicElement> endElements, bool skipIfSameElement = false)
        {
            this._storeyGraph = storeyGraph;
            this._startElements.Add(startElement);
            this._endElements = endElements;
            this._skipIfSameElement = skipIfSameElement;
        }

        public CalculateMinDistance(StoreyGraph storeyGraph, List<GraphicElement> startElements, List<GraphicElement> endElements, bool skipIfSameElement = false)
        {
            this._storeyGraph = storeyGraph;
            this._startElements = startElements;
            this._endElements = endElements;
            this._skipIfSameElement = skipIfSameElement;
        }

        /// <summary>
        /// Tries every start point against every end point, so the cost grows with the product of
        /// the two point counts. It returns null when no pair has an evaluable path, including when
        /// either side yields no points.
        /// </summary>
        protected override EvacuationPath? GetOriginalEvacuationPath()
        {
            EvacuationPath? result = null;

            Dictionary<GraphicElement, List<Point2d>> startElements = new Dictionary<GraphicElement, List<Point2d>>();

            foreach (var item in _startElements)
            {
                DistanceElement distanceElement = new DistanceElement(item);
                List<Point2d> points = distanceElement.GetLocation(_storeyGraph);
                // Dictionary.Add throws if the same element appears twice in the start list; the
                // end list below has the same rule.
                startElements.Add(item, points);
            }

            Dictionary<GraphicElement, List<Point2d>> endElements = new Dictionary<GraphicElement, List<Point2d>>();
            foreach (var item in _endElements)
            {
                DistanceElement distanceElement = new DistanceElement(item);
                List<Point2d> points = distanceElement.GetLocation(_storeyGraph);
                endElements.Add(item, points);
            }

            foreach (var item1 in startElements)
            {
                foreach (var point1 in item1.Value)
                {
                    foreach (var item2 in endElements)
                    {
                        // Checked per element pair before any points are tried, so every point
                        // pair of a same-Id pair is skipped.
                        if (_skipIfSameElement && item1.Key.Id == item2.Key.Id)
                        {
                            continue;
                        }

                        foreach (var point2 in item2.Value)
                        {
                            List<Point2d> path;

                            if (_storeyGraph.Evaluate(point1, point2, out path))
                            {
                                double distance = IDBGeometryUtils.CalculateDistance(path);
                                if (result.HasValue)
                                {
                                    // The strict comparison keeps the first of equal-length paths.
                                    // For distances 5, 3, 3 the first 3 wins and the later 3 is
                                    // skipped.
                                    if (!(distance < result.Value.Dist))
                                    {
                                        continue;
                                    }
                                }

                                // Records which start and end elements produced the winning path,
                                // along with its length and points.
                                result = new EvacuationPath(item1.Key, item2.Key, distance, path);
                            }
                        }
                    }
                }
            }

           return result;
        }
    }
    /// <summary>
    /// Wraps one graphic element to resolve the points that distance measurement starts from or
    /// ends at.
    /// </summary>
    public class DistanceElement
    {
        private GraphicElement _graphicElement;

        /// <summary>
        /// A component gives at most one point, its location in the storey graph. An open-staircase
        /// space gives the two endpoints of its entrance line. Anything else, or a missing location
        /// or line, gives an empty list, which adds no pairs in CalculateMinDistance.
        /// </summary>
        public List<Point2d> GetLocation(StoreyGraph storeyGraph)
        {
            List<Point2d> result = new List<Point2d>();

            GraphicComponent component = _graphicElement as GraphicComponent;
            if (component != null)
            {
                Point2d? location = storeyGraph.GetGraphicElementLocation(component);
                if (location.HasValue)
                {
                    result.Add(location.Value);
                }
               
            }
            else
            {
                Space space;
                if (_graphicElement.IsGivenSpace(SpaceCategory.OpenStaircase, out space))
                {
                    Segment2d openStaircaseEntranceDoor = storeyGraph.GetOpenStaircaseEntranceLine(space);

                    if (openStaircaseEntranceDoor != null)
                    {
                        result.Add(openStaircaseEntranceDoor.StartPoint);
                        result.Add(openStaircaseEntranceDoor.EndPoint);
                    }
                }
            }
            return result;
        }



        public DistanceElement(GraphicElement graphicElement)
        {
            this._graphicElement = graphicElement;
        }

        public GraphicElement GetGraphicElement()
        {
            return _graphicElement;
        }
    }
}
