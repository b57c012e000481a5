/*
 * Finds the shortest evacuation path from a start door to an allowed safety exit on one storey,
 * decides whether the door lies in a pocket aisle or between two safety exits, and builds a rule
 * description of the distance. The constructor filters the candidate exits.
 * GetOriginalEvacuationPath fills _evacuationPaths, which GetDoorLocationType reads.
 * GetDoorLocationType then stores its result in doorLocationType, which GetCalculationExpression
 * uses to choose its wording, so the three must be called in that order.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
namespace FENBEVO.IDBAlgorithm
{
    internal class FindClosestSafetyExit : GetEvacuationPathBase
    {
        private Door _startDoor;
        private List<GraphicElement> _safetyExits;
        private List<EvacuationPath> _evacuationPaths;
        /// <summary>
        /// Starts as PocketAisle and is changed only by GetDoorLocationType.
        /// </summary>
        private DoorLocationType doorLocationType = DoorLocationType.PocketAisle;
        public FindClosestSafetyExit(StoreyGraph storeyGraph, Door startDoor, List<GraphicElement> safetyExits)
        {
            _storeyGraph = storeyGraph;
            _startDoor = startDoor;
            _safetyExits = new List<GraphicElement>();
            Space suiteType = SuiteTypeUtils.GetSuiteType(_startDoor);

            foreach (GraphicElement safetyExit in safetyExits)
            {
                if (safetyExit is Door door)
                {
                    Space doorSuiteType = SuiteTypeUtils.GetSuiteType(door);
                    // A door is kept when its suite matches the start door's, or when either suite
                    // is unknown (null).
                    if (suiteType == null || doorSuiteType == null || suiteType == doorSuiteType)
                    {
                        _safetyExits.Add(door);
                    }
                }
                else if (safetyExit is Space space && space.Is(SpaceCategory.OpenStaircasePass))
                {
                    _safetyExits.Add(space);
                }
            }
        }

        protected override EvacuationPath? GetOriginalEvacuationPath()
        {
            _evacuationPaths = new List<EvacuationPath>();
            foreach (var safetyExit in _safetyExits)
            {
                // Each candidate gets its own distance calculation, and candidates without a path
                // are dropped.
                CalculateMinDistance calculateClosestSafetyExit = new CalculateMinDistance(_storeyGraph, _startDoor, safetyExit, false);
                var calculateDistanceEvacuationPath = calculateClosestSafetyExit.GetEvacuationPath(DoorLocation.VertexPoint);
                if (calculateDistanceEvacuationPath.HasValue)
                {
                    _evacuationPaths.Add(calculateDistanceEvacuationPath.Value);
                }
            }

            // Returns null when no candidate exit is reachable.
            if (!_evacuationPaths.Any()) { return null; }

            // OrderBy is stable, so on equal Dist the exit listed first in _safetyExits wins.
            return _evacuationPaths.OrderBy(x => x.Dist).First();
        }

        public DoorLocationType GetDoorLocationType()
        {
            var safetyExits = _evacuationPaths.Select(x => x.EndGraphicElement).ToList();
            //如果全为门
            if (safetyExits.TrueForAll(x => x is Door))
            {
                var doors = safetyExits.ConvertAll(x => x as Door);
                // Picks the first space graph that connects to every end door.
                var spaceGraph = _storeyGraph.SpaceGraphs.Find(x => doors.TrueForAll(y => x.ConnectToSpaceGraph(y)));
                //如果能找到
                if (spaceGraph != null)
                {
                    EvacuationAisle ea = new EvacuationAisle(spaceGraph, doors);
                    // If the start door is on a pocket-aisle path, the default type is kept.
                    if (ea.IsInPocketAislePath(_startDoor))
                    {
                        return doorLocationType;
                    }
                    else
                    {
                        doorLocationType = DoorLocationType.BetweenTwoSafetyExit;
                        return doorLocationType;
                    }
                }
            }


            // The door's facing direction is the reference for the side test below.
            var startDoorFacingOrientation = _startDoor.FacingOrientation.ToVector2d().Value;
            var count = _evacuationPaths.Count;
            for (int i = 0; i < count - 1; i++)
            {
                var i_path = _evacuationPaths[i].Path;
                // A path with fewer than two points has no start-to-end direction, so it cannot
                // take part in the test.
                if (i_path.Count < 2)
                {
                    continue;
                }
                var i_evacuationVector = new Vector2d(i_path.First(), i_path.Last());
                // The sign of this cross product tells which side of the facing direction the
                // path's straight start-to-end vector points to.
                var i_cross = startDoorFacingOrientation.Crossed(i_evacuationVector);
                for (int j = i + 1; j < count; j++)
                {
                    var j_path = _evacuationPaths[j].Path;
                    if (j_path.Count < 2)
                    {
                        continue;
                    }
                    var j_evacuationVector = new Vector2d(j_path.First(), j_path.Last());
                    var j_cross = startDoorFacingOrientation.Crossed(j_evacuationVector);
                    // Opposite signs mean two exits lie on opposite sides of the door. For
                    // example, crosses of 3 and -2 give -6, which counts as between two exits. A
                    // zero cross, where the vector is parallel to the facing direction, never
                    // triggers this.
                    if (i_cross * j_cross < 0)
                    {
                        doorLocationType = DoorLocationType.BetweenTwoSafetyExit;
                        return doorLocationType;
                    }
                }
            }

            // With no opposing pair found, the current value is returned, which is PocketAisle
            // unless set earlier.
            return doorLocationType;
        }

        public Description GetCalculationExpression(EvacuationPath unfavorablePointEvacuationPath, string compoDesStr,bool hasSprinkler = false)
        {
            Description des = new Description();
            des.Append("计算规则", "");
            if (hasSprinkler)
            {
                des.AppendStartLine("建筑物内设置自动喷水灭火系统", Separator.Semicolon);
            }
            // Uses whatever type GetDoorLocationType last stored; without that call the
            // pocket-aisle wording is chosen.
            if (doorLocationType == DoorLocationType.BetweenTwoSafetyExit)
            {
                des.AppendStartLine("位于两个安全出口之间", Separator.Semicolon);
            }
            else
            {
                des.AppendStartLine("位于袋形走道两侧或尽端", Separator.Semicolon);
            }


            if (IsPassByOpenOutsideCorridor(unfavorablePointEvacuationPath))
            {
                des.AppendStartLine("且开向敞开式外廊", Separator.Semicolon);
            }

            // The "(open staircase)" suffix is added only when the path ends at an open-staircase
            // space.
            string enter = SpaceUtils.IsGivenSpace(unfavorablePointEvacuationPath.EndGraphicElement, SpaceCategory.OpenStaircasePass) ? "(敞开楼梯间)" : "";

            des.AppendStartLine($"的{compoDesStr}至最近的安全出口{enter}的直线距离 D = {unfavorablePointEvacuationPath.GetDistance().ToMString()}", "");
            return des;
        }

        /// <summary>
        /// Collects every space of each space graph that contains at least one point of the path,
        /// not just the space holding that point.
        /// </summary>
        private List<Space> GetPassByRoom(EvacuationPath unfavorablePointEvacuationPath)
        {
            List<Space> spaces = new List<Space>();
            var path = unfavorablePointEvacuationPath.Path;
            foreach (SpaceGraph spaceGraph in _storeyGraph.SpaceGraphs)
            {
                if (path.Any(x => spaceGraph.IsPointInside(x)))
                {
                    spaces.AddRange(spaceGraph.AllSpaces);
                }
            }
            return spaces;
        }

        public bool IsPassByOpenOutsideCorridor(EvacuationPath unfavorablePointEvacuationPath)
        {
            // True if any of those spaces is an open outside aisle.
            return GetPassByRoom(unfavorablePointEvacuationPath).Any(x => x.Is(SpaceCategory.OpenOutsideAisle));
        }
    }
}
