/*
 * Runs fire-safety compliance checks over building model elements and records each result as a
 * Pass or Issue component in an IssueDic, keyed by an IssueCaseInfo made of a level string and a
 * case description. The checks cover: safety exit counts per building unit and storey; forbidden
 * doors, windows and openings in a room; the volume of collecting wells and the flow of drain
 * pumps linked to a space; rooms near a given set of rooms; and evacuation doors of a space. The
 * opening checks share one geometric helper. It builds a 2D rectangle around each opening from its
 * location points and its host wall's thickness. That rectangle is used both to place the opening
 * inside a room and to match it with an air terminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// Loops over every building unit and every non-empty storey, counting the exits that are
        /// on that storey and belong to that unit. It emits one component per pair, which is an
        /// Issue when the count is below limitCount. For example, with limitCount 2, a count of 1
        /// gives an Issue and a count of 2 gives a Pass. The requirement text is appended to the
        /// caller's issueDescription object, and that same object is used in every case key added
        /// here.
        /// </summary>
        public static IssueDic CheckSaftyExitCount(Description issueDescription, List<GraphicElement> safetyExits, int limitCount = 2)
        {
            IssueDic issues = new IssueDic();
            issueDescription.Append($"每个单元每层的安全出口不应少于{limitCount}个");

            List<Storey> storeys = StoreyUtils.GetStoreys();
            List<Space> buildingUnits = BuildingUnitUtils.GetBuildingUnits();

            foreach (var buildingUnit in buildingUnits)
            {
                foreach (var storey in storeys)
                {
                    // Empty storeys produce no component at all, so they never show up as a Pass
                    // or an Issue.
                    if (StoreyUtils.IsEmpty(storey)) continue;

                    int no = StoreyUtils.GetStoreyNo(storey);

                    List<GraphicElement> safetyExitsStorey = safetyExits.FindAll(x => StoreyUtils.IsOnStorey(x, storey) && IsBelongUnit(x, buildingUnit));
                    int count = safetyExitsStorey.Count;
                    var issueDes = new Description($"{buildingUnit.Name}的{no}F安全出口数量为{count}个", false);
                    var issue = IssueModelUtils.GetComponent(count < limitCount ? ComponentResult.Issue : ComponentResult.Pass, storey, issueDes, safetyExitsStorey.CastToIDBObject());
                    issues.AddComponent(new IssueCaseInfo("0", issueDescription), issue);
                }
            }

            return issues;
        }

        /// <summary>
        /// Throws ArgumentException when the space is not a room; a null owner just leaves the
        /// message without a prefix.
        /// </summary>
        public static void Assert(Space room, string owner)
        {
            if (!room.IsRoom())
            {
                owner = owner ?? string.Empty;
                throw new ArgumentException(owner + " <space> param not a room");
            }
        }

        /// <summary>
        /// Gathers three kinds of bad objects connected to the room and emits a single component
        /// that passes only if the combined list is empty. The three kinds are: openings in the
        /// room's walls that serve no air terminal, doors that are neither outer doors nor lead to
        /// an allowed space, and windows that are not outer windows.
        /// </summary>
        public static void CheckRoomNoInvalidOpenings(Space room, List<Wall> walls, Dictionary<long, List<long>> stowDic, List<Door> doors, List<AirTerminal> airTerminals, List<Window> windows, List<Opening> openings, List<Door> outerDoors, List<Window> outerWindows, List<Space> okDoorToRooms, Description issueDes, ref IssueDic issueDic)
        {
            var badObjects = new List<IDBObject>();

            // The indexer throws KeyNotFoundException if stowDic has no entry for the room's Id;
            // the entry lists the ids of the room's walls.
            var stCaseWallIds = stowDic[room.Id];
            var stWalls = walls.FindAll(o => stCaseWallIds.Contains(o.Id));

            var stAirTerminals = RoomUtils.GetGraphicComponentsInRoom(room, airTerminals);
            // The openings are first narrowed to those hosted on the room's walls and lying in the
            // room. Every opening that passes this step therefore has a host wall in stWalls and a
            // non-null rectangle, which the air-terminal test relies on.
            var stOpenings = GetInvalidOpeningsNotForAirTerminals(GetOpeningsInSpace(room, openings, stWalls), stWalls, stAirTerminals);
            badObjects.AddRange(stOpenings);

            var stDoors = GetInvalidDoorsToStaircase(room, doors, outerDoors, okDoorToRooms);
            badObjects.AddRange(stDoors);
            // Any window touching the room counts as bad unless it appears in outerWindows.
            var stWindows = windows.FindAll(o => o.ConnectToSpace(room) && !outerWindows.Contains(o));
            badObjects.AddRange(stWindows);

            bool res = !badObjects.Any();
            ComponentResult componentResult = res ? ComponentResult.Pass : ComponentResult.Issue;
            string conformResutl = res ? "满足" : "不满足";
            var issueDetail = new Description($"{room.Name}的墙上不应开设除疏散门、外窗和送风口外的其他门、窗、洞口，{conformResutl}要求", false);
            var issue = IssueModelUtils.GetComponent(componentResult, room, issueDetail, badObjects);
            issueDic.AddComponent(new IssueCaseInfo("0", issueDes), issue);
        }

        /// <summary>
        /// Keeps an opening only if its host wall is in the given list and at least one corner of
        /// its rectangle lies inside the space's 2D boundary. Openings with fewer than two location
        /// points get a null rectangle and are dropped.
        /// </summary>
        private static List<Opening> GetOpeningsInSpace(Space space, List<Opening> openings, List<Wall> walls)
        {
            BoundarySurface2d surface = BoundarySurface2dUtils.GetSpaceBoundary(space);
            var openingsInSpace = new List<Opening>();
            foreach (var opg in openings)
            {
                Wall wall = walls.Find(p => opg.HostId.Value == p.Id);
                if (wall == null)
                    continue;

                List<double> eleZs;
                List<Point2d> openingBB = GetOpeningBoundingBox(opg, wall, out eleZs);
                var isInSpace = openingBB != null && openingBB.Any(o => BoundarySurface2dUtils.IsPointInsideSurface(o, surface));
                if (isInSpace)
                    openingsInSpace.Add(opg);
            }

            return openingsInSpace;
        }

        /// <summary>
        /// Returns the openings for which no air terminal matches; the order of the input list is
        /// kept.
        /// </summary>
        public static List<Opening> GetInvalidOpeningsNotForAirTerminals(List<Opening> openings, List<Wall> walls, List<AirTerminal> airTerminals)
        {
            var invalidOpenings = new List<Opening>();
            foreach (var opg in openings)
            {
                Wall wall = walls.Find(p => opg.HostId.Value == p.Id);
                if (IsOpeningForAirTerminal(opg, airTerminals, wall))
                    continue;

                invalidOpenings.Add(opg);
            }
            return invalidOpenings;
        }

        /// <summary>
        /// Returns true as soon as some air terminal's bounding-box centre lies within the
        /// opening's height range, both ends included, and its 2D projection falls inside the
        /// opening rectangle. For example, with location points at z 1.2 and 2.4, a terminal
        /// centred at z 1.8 can match, while one at 2.5 cannot.
        /// </summary>
        private static bool IsOpeningForAirTerminal(Opening opening, List<AirTerminal> airTerminals, Wall hostWall)
        {
            List<Point2d> openingBB = GetOpeningBoundingBox(opening, hostWall, out List<double> eleZs);

            // eleZs is empty when the opening has fewer than two location points, and Max would
            // then throw. The caller in this file only passes openings that already produced a
            // rectangle.
            double max = eleZs.Max();
            double min = eleZs.Min();

            //送风口 + 洞口
            foreach (AirTerminal airTerminal in airTerminals)
            {
                var ele = new IDBGeometry(airTerminal);
                BoundingBox3d abb = ele.GetBoundingBox();
                double cenZ = abb.Center.Z;
                var isHeightFit = !cenZ.IsGreater(max) && !cenZ.IsLess(min);
                if (isHeightFit && CurveUtils.IsPointInPolygon2d(abb.Center.To2d(), openingBB))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the first and last location points as the opening's axis and offsets them by half
        /// the wall thickness along the axis normal, once on each side. For example, start (0,0),
        /// end (1000,0) and thickness 200 give an offset of 100, so the corners are (0,±100) and
        /// (1000,±100). The corners are returned in order around the rectangle, which suits the
        /// polygon test. The Z range comes from all location points, not just the two ends.
        /// </summary>
        private static List<Point2d> GetOpeningBoundingBox(Opening opening, Wall hostWall, out List<double> eleZs)
        {
            eleZs = new List<double> ();

            Point3d[] locationPt3ds = opening.StrLocation.ToPoint3ds();
            // With fewer than two points there is no axis, so the method returns null and leaves
            // eleZs empty.
            if (locationPt3ds.Count() < 2) return null;

            double eleZMax = locationPt3ds.Max(o => o.Z);
            double eleZMin = locationPt3ds.Min(o => o.Z);
            eleZs.Add(eleZMax);
            eleZs.Add(eleZMin);


            Point2d sPoint2d = locationPt3ds.First().To2d();
            Point2d ePoint2d = locationPt3ds.Last().To2d();

            var vector01 = new Vector2d(sPoint2d, ePoint2d);
            vector01.Normalize();
            var normV01N = vector01.GetNormal();
            var normYV = normV01N.Rotated(Math.PI);

            double ofSet = hostWall.Thickness * 0.5;

            //构造洞口的矩形区域用于后续判断
            var polygon2ds = new List<Point2d>
            {
                sPoint2d.Translated(normV01N * ofSet),
                ePoint2d.Translated(normV01N * ofSet),
                ePoint2d.Translated(normYV * ofSet),
                sPoint2d.Translated(normYV * ofSet),
            };
            return polygon2ds;
        }

        /// <summary>
        /// A door touching the room is allowed if it is an outer door or if it also connects to any
        /// space in okDoorToRooms; every other door is returned as invalid.
        /// </summary>
        private static List<Door> GetInvalidDoorsToStaircase(
            Space room,
            List<Door> doors, List<Door> outerDoors, List<Space> okDoorToRooms)
        {
            var stDoors = doors.FindAll(o => o.ConnectToSpace(room));
            var invalidDrs = new List<Door>();
            foreach (var dr in stDoors)
            {
                if (outerDoors.Contains(dr))
                    continue;
                if (okDoorToRooms.Any(o => dr.ConnectToSpace(o)))
                    continue;
                invalidDrs.Add(dr);
            }

            return invalidDrs;
        }

        /// <summary>
        /// 检查井底部集水井的容量是否大于限值
        /// </summary>
        /// <param name="space"></param>
        /// <param name="collectingWells"></param>
        /// <param name="volumeLimit"></param>
        /// <param name="issueCase"></param>
        /// <param name="issueLevel"></param>
        /// <param name="issueDic"></param>
        public static void CheckSpaceBottomCollectingWellVolumeLimit(Space space, List<CollectingWell> collectingWells, double volumeLimit, Description issueCase, string issueLevel, ref IssueDic issueDic)
        {
            // Emits one component per collecting well connected to the space, and nothing when
            // none are connected. The volume is rounded to three decimals before the comparison,
            // so 1.9996 becomes 2.0 and passes a limit of 2. The space itself is attached as the
            // related object.
            var bottomCollectingWells = collectingWells.FindAll(o => space.ConnectToDrainage(o));
            var collectingWellGEs = new List<GraphicElement>() { space };
            foreach (var cWell in bottomCollectingWells)
            {
                double checkValue = cWell.EffectiveVolume.RoundAwayFromZero(3);
                var isOK = checkValue.IsNotLess(volumeLimit);

                ComponentResult componentResult = isOK ? ComponentResult.Pass : ComponentResult.Issue;
                string conformResutl = isOK ? "" : "不";

                var issueDes = new Description($"消防电梯的井底设置的排水井的容量为{checkValue}m³，不应小于2.00m³，{conformResutl}满足要求");
                var issue = IssueModelUtils.GetComponent(componentResult, cWell, issueDes, collectingWellGEs, null);
                issueDic.AddComponent(new IssueCaseInfo(issueLevel, issueCase), issue);
            }
        }

        /// <summary>
        /// 检查井底部当其排水泵的排水量是否大于限值
        /// </summary>
        /// <param name="space"></param>
        /// <param name="drainPumps"></param>
        /// <param name="speedLimit"></param>
        /// <param name="issueCase"></param>
        /// <param name="issueLevel"></param>
        /// <param name="issueDic"></param>
        public static void CheckSpaceBottomDrainPumpVolumeLimit(Space space, List<Pump> drainPumps, double speedLimit, Description issueCase, string issueLevel, ref IssueDic issueDic)
        {
            // Works the same way as the well check, but reads each connected pump's Flow and
            // compares it with speedLimit.
            var bottomPump = drainPumps.FindAll(o => space.PumpConnectToSpace(o));
            var collectingWellGEs = new List<GraphicElement>() { space };
            foreach (var cPump in bottomPump)
            {
                double checkValue = cPump.Flow.RoundAwayFromZero(3);
                var isOK = checkValue.IsNotLess(speedLimit);

                ComponentResult componentResult = isOK ? ComponentResult.Pass : ComponentResult.Issue;
                string conformResutl = isOK ? "" : "不";

                var issueDes = new Description($"消防电梯的井底设置的排水泵的排水量为{checkValue}L/s，不应小于10L/s，{conformResutl}满足要求");
                var issue = IssueModelUtils.GetComponent(componentResult, cPump, issueDes, collectingWellGEs, null);
                issueDic.AddComponent(new IssueCaseInfo(issueLevel, issueCase), issue);
            }
        }

        /// <summary>
        /// 消防控制室不应与变压器室、高压或低压配电室、变配电室、强电间以及弱电机房相邻
        /// </summary>
        /// <param name="fireControlRooms"></param>
        /// <param name="desStr"></param>
        /// <param name="issueLevel"></param>
        /// <param name="issueDic"></param>
        public static void IsFireControlRoomNearElectromagneticRoom(List<Space> fireControlRooms, string desStr, string issueLevel, ref IssueDic issueDic)
        {
            // With no rooms to check, or no rooms to compare them against, the method returns
            // without adding any component.
            if (!fireControlRooms.Any())
                return;
            List<Space> ckSpaces = RoomUtils.GetAllElectromagneticRooms();
            if (!ckSpaces.Any())
                return;

            var wallToSpaceDic = GetWallToSpaceDic();
            var spaceToWallDic = GetSpaceToWallDic();
            var allWalls = _data.Get<Wall>();

            var issueDes = new Description(desStr);

            foreach (var fireControlRoom in fireControlRooms)
            {                
                // The two calls differ only in the flag; their results, plus the wall-sharing
                // neighbours found next, together form the list of offending rooms.
                FindDownUpRoomsByInserted(fireControlRoom, ckSpaces, out List<Space> downFCs, true);
                FindDownUpRoomsByInserted(fireControlRoom, ckSpaces, out List<Space> upFCs, false);
                // Each tuple's second item is a neighbouring space that shares a wall, found
                // through the wall-to-space and space-to-wall dictionaries.
                GetNearbySpacesCntWalls(fireControlRoom, ckSpaces, allWalls, wallToSpaceDic, spaceToWallDic, out var stCntWallSpace);
                
                List<GraphicElement> issObjs = new List<GraphicElement>();
                issObjs.AddRange(downFCs);
                issObjs.AddRange(upFCs);
                issObjs.AddRange(stCntWallSpace.Select(o => o.Item2));
                bool anyIssue = issObjs.Any();

                // A fresh Description is built for each room, so appending the verdict does not
                // change issueDes, which is shared as the case key.
                var issueDtl = new Description(desStr ?? "");
                var conform = anyIssue ? "不" : "";
                issueDtl.Append($"{conform}满足要求");

                var issue = IssueModelUtils.GetComponent(anyIssue ? ComponentResult.Issue : ComponentResult.Pass, fireControlRoom, issueDtl, issObjs);
                issueDic.AddComponent(new IssueCaseInfo(issueLevel, issueDes), issue);
            }

        }

        /// <summary>
        /// 检查消防水池（消防水泵房）的疏散门（到室外的门-到防烟楼梯间合避难走道的防火门）
        /// </summary>
        /// <param name="ckSpaces"></param>
        /// <param name="desStr"></param>
        /// <param name="issueDic"></param>
        public static void IsEvacuationDoorToOutsideOrSafetyDoor(List<Space> ckSpaces, string desStr, ref IssueDic issueDic)
        {
            // For each space, collects the doors on the same storey and keeps those connected to a
            // SpaceGraph built from the space. If none remain, an Issue is recorded under a fixed
            // "no evacuation door" case at level "1". Otherwise FindEvacuationDoors decides the
            // result and supplies the offending doors.
            var doors = _data.Get<Door>();
            var issueDes = new Description(desStr);
            foreach (var space in ckSpaces)
            {
                var doorsInSpace = doors.FindAll(x => StoreyUtils.IsSameStorey(x, space));
                var graph = new SpaceGraph(space, 0);
                var doorsInGraph = doorsInSpace.FindAll(x => graph.ConnectToSpaceGraph(x));
                if (!doorsInGraph.Any())
                {
                    var issueCase = new Description("消防水泵房未设置疏散门");

                    var issueDetail = new Description($"{space.Name}未设置疏散门");
                    var issue = IssueModelUtils.GetComponent(space, issueDetail);
                    issueDic.AddComponent(new IssueCaseInfo("1", issueCase), issue);
                }
                else
                {
                    var allSpaceInSpaceGraph = graph.AllSpaces;
                    var issueDetail = new Description(desStr);
                    // All spaces in the graph are passed along with both door lists, so the
                    // decision can take into account doors reachable through connected spaces.
                    bool res = FindEvacuationDoors(doorsInGraph, doorsInSpace, allSpaceInSpaceGraph, out var badDoors);
                    string conformStr = res ? "" : "不";
                    issueDetail.Append($"{conformStr}满足要求");
                    var issue = IssueModelUtils.GetComponent(res?ComponentResult.Pass : ComponentResult.Issue, space, issueDetail, badDoors.CastToIDBObject());
                    issueDic.AddComponent(new IssueCaseInfo("1", issueDes), issue);
                }
            }
        }
    }
}
