/*
 * Decides whether each room contains disallowed pipe, duct, conduit or cable-tray runs, and
 * records a room-level component in an IssueDic, with a few small building checks after it.
 * CheckAllRoomsForbiddenCrossingPipes narrows the element lists to the room's storey and 2D
 * boundary through GetInRoomPipeAndFittings. It then seeds a connectivity search from segments
 * ending inside the room and from fittings with unused ports, and walks a fitting-id to
 * connected-ids map with FindAllConnectElements. In-room check elements the walk never reaches,
 * plus any in-room error elements, become the component's attached references. The later methods
 * compute a total volume, test storey hydrant coverage, and compare rooms and pumps.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public partial class CheckUtils : GlobalDataFilter
    {
        /// <summary>
        /// Adds at most one component to issueDic for checkRoom, and none when the room has no
        /// storey; compoDes is appended to before use, so a shared instance accumulates text across
        /// calls.
        /// </summary>
        public static void CheckAllRoomsForbiddenCrossingPipes(Space checkRoom, List<DistributionFlowElement> errorRefs, List<FlowFittingElement> errorConRefs,
          List<DistributionFlowElement> checkRefs, List<FlowFittingElement> checkConRefs, string issueLevel, string result1, string result2, string resultend,
          Description issueDes, Description compoDes, ref IssueDic issueDic)
        {
            var bSurf2d = BoundarySurface2dUtils.GetSpaceBoundary(checkRoom);
            var mergedLoop = BoundarySurface2dUtils.GetBoundarySurface2dCurves(bSurf2d, false);
            var roomStorey = StoreyUtils.GetStorey(checkRoom);
            if (roomStorey == null)
            {
                return;
            }
            var errorDicRefsInStorey = errorRefs.FindAll((x) => { return StoreyUtils.IsOnStorey(x, roomStorey); });
            var errorConDicRefsInStorey = errorConRefs.FindAll((x) => StoreyUtils.IsOnStorey(x, roomStorey));
            var errorRefsInRoom = GetInRoomPipeAndFittings(errorDicRefsInStorey, errorConDicRefsInStorey, mergedLoop, bSurf2d);
            var checkRefsInStorey = checkRefs.FindAll((x) => StoreyUtils.IsOnStorey(x, roomStorey));
            // Fittings to check are picked by space membership rather than by storey, unlike the
            // other three lists.
            var checkConRefsInStorey = checkConRefs.FindAll((x) => SpaceUtils.IsInSpace(x, checkRoom, true));
            var checkRefsInRoom = GetInRoomPipeAndFittings(checkRefsInStorey, checkConRefsInStorey, mergedLoop, bSurf2d);
            // With no check elements in the room, only the error elements decide the result: any
            // present selects result1 with Right, none selects result2 with Wrong.
            if (!checkRefsInRoom.Any())
            {
                bool isNoErrorRef = errorRefsInRoom.Any();
                compoDes.Append(isNoErrorRef ? result1 : result2, "");
                compoDes.Append(resultend, "");
                var component = IssueModelUtils.GetComponent(isNoErrorRef ? ComponentResult.Right : ComponentResult.Wrong, checkRoom, compoDes, errorRefsInRoom);
                issueDic.AddComponent(new IssueCaseInfo(issueLevel, issueDes), component);
                return;
            }
            // At this point checkRefsInRoom is non-empty, so this starts true and, after the later
            // &=, ends up equal to refs.Any().
            bool isNotAllChecked = checkRefsInRoom.Any() || errorRefsInRoom.Any();
            // Seeds: storey segments lying wholly inside the boundary that have a missing end link
            // or an end link not among the in-room elements.
            var allCheckRefsInRoom = GetAllEndRefsInRoom(checkRefsInStorey, bSurf2d, checkRefsInRoom);
            var allCheckConRefsInRoom = GetAllFittingConnectInfos(checkConRefsInStorey);
            // Further seeds: fittings that have fewer recorded connections than their type's
            // nominal port count.
            var checkInsertConRefs = checkConRefsInStorey.FindAll(o => CheckTerminalCntRefsInRoom(o, allCheckConRefsInRoom));
            List<GraphicElement> allCheckRefs = new List<GraphicElement>();
            allCheckRefs.AddRange(allCheckRefsInRoom);
            allCheckRefs.AddRange(checkInsertConRefs);
            // Segments on the storey whose 2D line meets the room outline; the walk may record
            // them but never continues through them.
            var insectRefs = checkRefsInStorey.FindAll((o) =>
            {
                var curve = o.StrLocation.ToSegment2d();
                return CheckOutlinesIntersection(new List<ICurve2d>() { curve }, mergedLoop, out _);
            });
            var endRefConEleIds = new List<long>();
            // Every seed adds the ids it can reach into the single shared endRefConEleIds list.
            allCheckRefs.ForEach(o => FindAllConnectElements(o.Id, allCheckConRefsInRoom, insectRefs.Select(p => p.Id).ToList(), ref endRefConEleIds));
            // Drops outline-crossing segments that no fitting lists as connected and that have an
            // end inside the room, so they are never reported as unreached.
            checkRefsInRoom.RemoveAll(o => CheckCntInRoomInsectRefs(o, insectRefs, allCheckConRefsInRoom, bSurf2d));
            // Elements whose ids the walk did not collect count as unchecked.
            var unCheckedRefs = checkRefsInRoom.FindAll(o => !endRefConEleIds.Contains(o.Id));
            var refs = new List<GraphicElement>();
            refs.AddRange(errorRefsInRoom);
            refs.AddRange(unCheckedRefs);
            isNotAllChecked &= refs.Any();
            compoDes.Append(isNotAllChecked ? result1 : result2, "");
            compoDes.Append(resultend, "");
            var compo = IssueModelUtils.GetComponent(isNotAllChecked ? ComponentResult.Right : ComponentResult.Wrong, checkRoom, compoDes, refs);
            issueDic.AddComponent(new IssueCaseInfo(issueLevel, issueDes), compo);
        }

        /// <summary>
        /// Returns segments that touch the room in 2D, followed by fittings whose location point
        /// lies inside the boundary; segments without a location are skipped.
        /// </summary>
        public static List<GraphicElement> GetInRoomPipeAndFittings(List<DistributionFlowElement> refs, List<FlowFittingElement> conRefs, List<ICurve2d> mergedLoop,
        BoundarySurface2d bSurf2d)
        {
            var refsInRoom = new List<GraphicElement>();
            foreach (var pipe in refs)
            {
                var curve0 = (pipe.StrLocation)?.ToSegment3d();
                if (curve0 == null)
                {
                    continue;
                }
                var curve = curve0.StartPoint.To2d();
                var curve2 = curve0.EndPoint.To2d();
                // A segment whose ends project to the same 2D point (for example a vertical riser)
                // is kept only when that point is inside the room.
                if (curve.IsAlmostEqualTo(curve2)
                  && bSurf2d.Contains(curve))
                {
                    refsInRoom.Add(pipe);
                    continue;
                }
                else if (!curve.IsAlmostEqualTo(curve2))
                {
                    // Any other segment is kept if its 2D line crosses the merged outline or
                    // either projected end lies inside, so a pipe passing through the room without
                    // ending there still counts.
                    var isCntInRoom = CheckOutlinesIntersection(new List<ICurve2d>() { curve0.ToLine2d() }, mergedLoop, out _);
                    if (isCntInRoom || bSurf2d.Contains(curve) || bSurf2d.Contains(curve2))
                    {
                        refsInRoom.Add(pipe);
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            foreach (var fit in conRefs)
            {
                var pnt = fit.StrLocation.ToPoint2d();
                if (pnt.HasValue && bSurf2d.Contains(pnt.Value))
                {
                    refsInRoom.Add(fit);
                }
            }
            return refsInRoom;
        }

        /// <summary>
        /// Keeps storey segments with both 2D ends inside the boundary that CheckTerminalRefsInRoom
        /// also accepts.
        /// </summary>
        private static List<DistributionFlowElement> GetAllEndRefsInRoom(List<DistributionFlowElement> checkRefsInStorey,
  BoundarySurface2d bSurf2d, List<GraphicElement> allCheckRefsInRoom)
        {
            return checkRefsInStorey.FindAll(o =>
            {
                var curve = (o.StrLocation)?.ToSegment2d();
                if (curve == null) { return false; }
                return bSurf2d.Contains(curve.StartPoint)
      && bSurf2d.Contains(curve.EndPoint)
      && CheckTerminalRefsInRoom(o, allCheckRefsInRoom);
            });
        }

        /// <summary>
        /// True when FromId or ToId is unset, or when either linked id is absent from
        /// allRefsInRoom; with From=5 in the list and To=9 not, it returns true because 9 is
        /// missing.
        /// </summary>
        private static bool CheckTerminalRefsInRoom(DistributionFlowElement graEle, List<GraphicElement> allRefsInRoom)
        {
            var fromId = graEle.FromId;
            var toId = graEle.ToId;
            if (!fromId.HasValue || !toId.HasValue)
            {
                return true;
            }
            return allRefsInRoom.All(o => o.Id != fromId) || allRefsInRoom.All(o => o.Id != toId);
        }

        /// <summary>
        /// Maps each fitting id to its connected ids; a repeated id keeps the last fitting's list.
        /// </summary>
        private static Dictionary<long, List<long>> GetAllFittingConnectInfos(List<FlowFittingElement> fittings)
        {
            var info = new Dictionary<long, List<long>>();
            foreach (var item in fittings)
            {
                info[item.Id] = item.GetConnectedIds();
            }
            return info;
        }

        /// <summary>
        /// Junction boxes and fittings missing from the map never qualify. A tee with 2 recorded
        /// connections gives 2 &lt; 3, true; with 3 it gives false. Types whose nominal count is 0
        /// never qualify.
        /// </summary>
        private static bool CheckTerminalCntRefsInRoom(FlowFittingElement fit, Dictionary<long, List<long>> cntInfo)
        {
            if (!cntInfo.Keys.Contains(fit.Id))
            {
                return false;
            }
            var cntInfoCount = cntInfo[fit.Id].Count;
            if (fit is ConduitFitting conduitFit && conduitFit.IsJunctionBox)
            {
                return false;
            }
            return cntInfoCount < GetFittingCntCount(fit);
        }
        /// <summary>
        /// Nominal port count per fitting kind and type: 2 for two-way parts, 3 for tees, 4 for
        /// crosses, and 0 for any other type or class.
        /// </summary>
        private static int GetFittingCntCount(FlowFittingElement element)
        {
            var cnt = 0;
            if (element is CableTrayFitting cabletray)
            {
                switch (cabletray.FittingType)
                {
                    case CableTrayFittingType.ReducerAndEndCap:
                    case CableTrayFittingType.SlopedBend:
                        cnt = 2;
                        break;
                    case CableTrayFittingType.Tee:
                        cnt = 3;
                        break;
                    case CableTrayFittingType.Cross:
                        cnt = 4;
                        break;
                    default:
                        break;
                }
            }
            else if (element is ConduitFitting conduit)
            {
                switch (conduit.FittingType)
                {
                    case ConduitFittingType.EndCap:
                    case ConduitFittingType.Union:
                    case ConduitFittingType.ExpansionJoint:
                        cnt = 2;
                        break;
                    case ConduitFittingType.Tee:
                        cnt = 3;
                        break;
                    case ConduitFittingType.Cross:
                        cnt = 4;
                        break;
                    default:
                        break;
                }
            }
            else if (element is DuctFitting duct)
            {
                switch (duct.FittingType)
                {
                    case DuctFittingType.EndCap:
                    case DuctFittingType.SlopeElbow:
                    case DuctFittingType.Union:
                    case DuctFittingType.Damper:
                        cnt = 2;
                        break;
                    case DuctFittingType.Tee:
                        cnt = 3;
                        break;
                    case DuctFittingType.Cross:
                        cnt = 4;
                        break;
                    default:
                        break;
                }
            }
            else if (element is PipeFitting pipe)
            {
                switch (pipe.FittingType)
                {
                    case PipeFittingType.EndCap:
                    case PipeFittingType.SlopeElbow:
                    case PipeFittingType.Coupling:
                    case PipeFittingType.Union:
                    case PipeFittingType.ExpansionJoint:
                    case PipeFittingType.Transition:
                        cnt = 2;
                        break;
                    case PipeFittingType.Tee:
                        cnt = 3;
                        break;
                    case PipeFittingType.Cross:
                        cnt = 4;
                        break;
                    default:
                        break;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Collects, for checkId, every fitting that is checkId or lists it, plus those fittings'
        /// connected ids, then recurses on newly seen ids. The recursion stops because an id is
        /// expanded only if it was absent from the collected list, and it is added right away.
        /// </summary>
        private static void FindAllConnectElements(long checkId, Dictionary<long, List<long>> cntInfo, List<long> insectRefIds, ref List<long> endRefConEleIds)
        {
            // An id of 0 is used as the "no match" marker, so a fitting whose id is 0 is never
            // collected here.
            var findItems = cntInfo.Select(o => (o.Value.Contains(checkId) || o.Key.Equals(checkId)) ? o.Key : 0).ToList().FindAll(x => x != 0);
            endRefConEleIds.AddRange(findItems);
            var cntRefs = cntInfo.Select(o => (o.Value.Contains(checkId) || o.Key.Equals(checkId)) ? o.Value : null).ToList().FindAll(x => x != null);
            // A ref parameter cannot be captured by a lambda, so a local names the same list;
            // additions through it still reach the caller.
            var cntRefIds = endRefConEleIds;
            var newCheckIds = new List<long>();
            cntRefs.ForEach(o =>
            {
                // Ids to expand exclude outline-crossing segments, already collected ids and
                // checkId itself; the crossing ids are still collected on the next line.
                var tmpList = o.FindAll(p => !insectRefIds.Contains(p) && !cntRefIds.Contains(p) && p != checkId);
                newCheckIds.AddRange(tmpList);
                var finalList = o.FindAll(p => !cntRefIds.Contains(p));
                cntRefIds.AddRange(finalList);
            }
            );
            newCheckIds.ForEach(o => FindAllConnectElements(o, cntInfo, insectRefIds, ref cntRefIds));
        }

        /// <summary>
        /// True only for an outline-crossing segment that no fitting lists as connected and that
        /// has at least one 2D end inside the room.
        /// </summary>
        private static bool CheckCntInRoomInsectRefs(GraphicElement graEle, List<DistributionFlowElement> insectRefs,
          Dictionary<long, List<long>> cntInfo, BoundarySurface2d bSurf2d)
        {
            if (!insectRefs.Contains<GraphicElement>(graEle))
            {
                return false;
            }
            if (cntInfo.Any(x => x.Value.Contains(graEle.Id)))
            {
                return false;
            }
            var curve = graEle.StrLocation.ToSegment2d();
            if (curve == null)
            {
                return false;
            }
            return bSurf2d.Contains(curve.StartPoint) || bSurf2d.Contains(curve.EndPoint);
        }

        /// <summary>
        /// Sums area times storey height divided by 1000 over service spaces that have a storey,
        /// rounded to 2 places; area 20 and height 3000 give 60.
        /// </summary>
        public static double GetVolume()
        {
            var totalVolume = 0.0;
            foreach (var room in _data.GetSpaces(SpaceCategory.Service))
            {
                var storey = StoreyUtils.GetStorey(room);
                if (storey == null)
                {
                    continue;
                }
                totalVolume += room.Area * storey.Height / 1000;
            }
            totalVolume = UnitUtils.RoundAwayFromZero(totalVolume, 2);
            return totalVolume;
        }

        /// <summary>
        /// A null predicate returns the first item without testing it, so the list must then be
        /// non-empty; otherwise it returns the first match or null.
        /// </summary>
        public static TStruct? FirstOrDefault<TStruct>(IList<TStruct> pnts, Func<TStruct, bool> predicate) where TStruct : struct
        {
            if (predicate == null)
            {
                return pnts[0];
            }
            for (int i = 0; i < pnts.Count; i++)
            {
                if (predicate(pnts[i]))
                {
                    return pnts[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Rooms count as nearby when their curves beside the wall overlap in projection within
        /// tolerance.
        /// </summary>
        public static bool CheckRoomNearby(Space room1, Space room2, Wall wall, double tolerance = 1.0)
        {
            var curve = WallUtils.GetCurveBesideWall(wall, room1, tolerance);
            var curve2 = WallUtils.GetCurveBesideWall(wall, room2, tolerance);
            return curve.IsProjectionOverlap(curve2, tolerance);
        }

        public static bool CheckEqual(Pump pump1, Pump pump2)
        {
            // Power and Head must match exactly with ==, while Flow is compared through IsEqual.
            return (pump1.Power == pump2.Power) && (pump1.Head == pump2.Head) && (pump1.Flow.IsEqual(pump2.Flow));
        }

        /// <summary>
        /// A storey is listed when it has no hydrant or no internal fire-hydrant water pipe; the
        /// result is true only when no storey is listed, which includes having no storeys.
        /// </summary>
        public static bool CheckHydrantSystem(out List<Storey> relatedStoreys)
        {
            relatedStoreys = new List<Storey>();
            var storeys = StoreyUtils.GetBuildingStoreys();
            var hydrants = _data.Get<Hydrant>();
            var hydrantPipes = _data.Get<WaterPipe>().Where(x => x.MepSystemType == MEPSystemType.InternalFireHydrantSystem);
            foreach (var storey in storeys)
            {
                var allHydrantsArePlaced = hydrants.Any(x => StoreyUtils.IsOnStorey(x.StoreyId, storey));
                var allHydrantPipesArePlaced = hydrantPipes.Any(x => StoreyUtils.IsOnStorey(x.StoreyId, storey));
                if (!(allHydrantsArePlaced && allHydrantPipesArePlaced))
                {
                    relatedStoreys.Add(storey);
                }
            }
            return !relatedStoreys.Any();
        }
    }
}
