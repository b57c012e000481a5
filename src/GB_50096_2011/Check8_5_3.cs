/*
 * Flags bathrooms in residential buildings that have no air vent and no way to the outside through
 * a window, and reports each one as an issue. Inspect checks each bathroom in turn. An air vent
 * inside the bathroom clears it, and having no connected window flags it. A window for which
 * RoomIdBothValid is false clears it. Otherwise the balconies reached through its windows are
 * tested by CheckBalconyEnclosed. That test passes only when every opening, low wall and railing
 * curve on the balcony has a window within 300 of it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndexAttribute(Number = "GB 50096-2011-8.5.3")]
    public class Check8_5_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var bdInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Non-residential models return null instead of an empty IssueModel, which is also
            // what happens when there are no bathrooms.
            if (!BuildingInfoUtils.IsResidence(bdInfo))
            {
                return null;
            }

            var bathrooms = _data.GetSpaces(SpaceCategory.BathRoom);
            if (!bathrooms.Any())
            {
                return null;
            }

            // Only ventilators of type AirVent count, so other ventilator types inside a bathroom
            // do not clear it.
            var ventilators = _data.Get<Ventilator>().FindAll(v => v.VentilatorType == VentilatorType.AirVent);
            var windows = _data.Get<Window>();
            var balconys = _data.GetSpaces(SpaceCategory.Balcony);
            var railings = _data.Get<Railing>();
            var openings = _data.Get<Opening>();
            var walls = _data.Get<Wall>();
            var stowDic = CheckUtils.GetSpaceToWallDic();
            var suiteTypes = _data.GetSpaces(SpaceCategory.SuiteType);

            var issueDic = new IssueDic();
            var issueDescription = new Description("无外窗的暗卫生间，应设置防止回流的机械通风设施或预留机械通风设置条件");

            foreach (var bathroom in bathrooms)
            {
                var bathStorey = StoreyUtils.GetStorey(bathroom);
                // A bathroom with no resolvable storey is skipped rather than flagged.
                if (bathStorey == null || ventilators.FindAll(o => StoreyUtils.IsOnStorey(o, bathStorey))
                    .Any(o => SpaceUtils.IsInSpace(o, bathroom, true)))
                {
                    continue;
                }

                var vorString = SetStoreySuiteTypeVorString(bathroom, suiteTypes);
                var windowsInStorey = windows.FindAll(o => StoreyUtils.IsOnStorey(o, bathStorey));
                var windowsInBath = windowsInStorey.FindAll(window => window.ConnectToSpace(bathroom));
                if (!windowsInBath.Any())
                {
                    SetIssueDic(bathroom, issueDescription, vorString, ref issueDic);
                    continue;
                }

                // Finding one window with RoomIdBothValid false is enough to clear the bathroom.
                var outterWindows = windowsInBath.FindAll(window => !window.RoomIdBothValid());
                if (outterWindows.Any()) 
                {
                    continue;
                }

                var wallsInStorey = walls.FindAll(o => StoreyUtils.IsOnStorey(o, bathStorey));
                var railingsInStorey = railings.FindAll(o => StoreyUtils.IsOnStorey(o, bathStorey));
                // From here on, every window of the bathroom has a valid room on both sides. The
                // only balconies kept are those on the bathroom's storey that one of the
                // bathroom's windows also connects to.
                var balconysInBath = balconys.FindAll(o => StoreyUtils.IsOnStorey(o, bathStorey))
                    .FindAll(balcony => windowsInBath.Any(window => window.ConnectToSpace(balcony)));
                // All returns true on an empty sequence, so a bathroom whose windows lead to no
                // balcony at all is flagged here.
                var allBalconyEnclosed = balconysInBath.All(balcony => CheckBalconyEnclosed(balcony, bathStorey.Height, wallsInStorey, windowsInStorey, railingsInStorey,
                        openings, stowDic));
                if (allBalconyEnclosed) 
                {
                    SetIssueDic(bathroom, issueDescription, vorString, ref issueDic);
                    continue;
                }
            }

            // Returned even when no bathroom was flagged, in which case issueDic is empty.
            return new IssueModel(issueDic);
        }

        private bool CheckBalconyEnclosed(Space balcony, double storeyHeight, List<Wall> walls, List<Window> windows,
            List<Railing> railings, List<Opening> openings, Dictionary<long, List<long>> stowDic)
        {
            // A balcony with no wall list in stowDic is treated as open, so its bathroom is not
            // flagged.
            if (!stowDic.ContainsKey(balcony.Id))
            {
                return false;
            }

            var balconyWalls = walls.FindAll(x => stowDic[balcony.Id].Contains(x.Id));
            // Walls lower than the storey height leave a gap above them, so they are checked like
            // openings.
            var shortWalls = balconyWalls.FindAll(x => DoubleExtend.IsLess(x.Height, storeyHeight));
            var wallsContainsOpening = balconyWalls.FindAll(x => openings.Any(o => o.HostId == x.Id));
            var balconyOpenings = openings.FindAll(x => wallsContainsOpening.Any(o => o.Id == x.HostId));
            var balconyRailings = railings.FindAll(x => SpaceUtils.IsInSpace(x, balcony, true));

            // A balcony with no railing, no low wall and no hosted opening is fully closed off.
            if (!balconyRailings.Any() && !shortWalls.Any() && !balconyOpenings.Any())
            {
                return true;
            }

            // Only windows on the balcony's storey and near its boundary loops can cover a gap.
            // The three checks that follow all use this same list.
            var windowsBesideBalcony = GetAllWindowsBesideSpace(balcony, windows);
            if (!CheckWindowOnObjs(balconyOpenings.ConvertAll(o => o as IDBObject), windowsBesideBalcony))
            {
                return false;
            }

            if (!CheckWindowOnObjs(shortWalls.ConvertAll(o => o as IDBObject), windowsBesideBalcony))
            {
                return false;
            }
            
            if (!CheckWindowBesideRailing(balconyRailings, windowsBesideBalcony))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// The default tolerance of 300 is the distance allowed between a window and the space
        /// boundary, measured by CheckUtils.BesideBoundaryLoop2d.
        /// </summary>
        private List<Window> GetAllWindowsBesideSpace(Space space, List<Window> windows, double tolerance = 300)
        {
            var boundary = JsonConverter.ConvertJsonToBoundaryLoops2d(space.BoundaryLoops);
            return windows.FindAll(o => StoreyUtils.IsSameStorey(o, space))
                .FindAll(o => CheckUtils.BesideBoundaryLoop2d(boundary, o, tolerance));
        }
        /// <summary>
        /// An object that is neither an Opening nor a Wall, or whose location cannot be turned into
        /// a segment, fails the whole check. An empty list passes.
        /// </summary>
        private bool CheckWindowOnObjs(List<IDBObject> checkObjs, List<Window> windows)
        {
            return checkObjs.All(o => 
            {
                Segment2d segment = null;
                
                var opening = o as Opening;
                if (opening != null)
                {
                    segment = JsonConverter.ToSegment2d(opening.StrLocation);
                }
                else
                {
                    var wall = o as Wall;
                    if (wall != null)
                    {
                        segment = JsonConverter.ToSegment2d(wall.StrLocation);
                    }
                }

                if (segment == null)
                {
                    return false;
                }

                return CheckWindowBeside(segment, windows);
            });
        }

        /// <summary>
        /// Every curve of every path loop must have a window beside it. A railing whose path has no
        /// curves makes the result false.
        /// </summary>
        private bool CheckWindowBesideRailing(List<Railing> railings, List<Window> windows)
        {
            return railings.All(o => 
            {
                var pathLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(o.PathLoops);
                var pathCurve3ds = new List<ICurve2d>();
                pathLoops.ForEach(p => pathCurve3ds.AddRange(p));

                if (!pathCurve3ds.Any())
                {
                    return false;
                }

                return pathCurve3ds.All(x => CheckWindowBeside(x, windows));
            });
        }

        /// <summary>
        /// Each window's 3D location is projected to 2D and measured against the curve. The first
        /// extremum must be under the tolerance. For example, a window at 250 from the curve passes
        /// and one at 300 fails.
        /// </summary>
        private bool CheckWindowBeside(ICurve2d checkCurve, List<Window> windows, double tolerance = 300.0)
        {
            return windows.Any(x => 
            {
                var windowPoint3d = JsonConverter.ToPoint3d(x.StrLocation);
                if (windowPoint3d == null)
                {
                    return false;
                }

                // Extrema2dPoint2Curve is disposable, so one is created and released for each
                // window tested.
                using (var comput = new Extrema2dPoint2Curve(checkCurve))
                {
                    comput.Perform(windowPoint3d.Value.To2d());
                    if (comput.NbExt() == 0)
                    {
                        return false;
                    }

                    return DoubleExtend.IsLess(comput.Distance(0), tolerance);
                }
            });
        }

        /// <summary>
        /// The description is built from the storey name plus the floor marker, then the name of
        /// the first suite-type space containing the element, then the closing marker. If IsValid
        /// reports false, an empty Description is returned instead.
        /// </summary>
        private Description SetStoreySuiteTypeVorString(GraphicElement graEle, List<Space> suiteTypes)
        {
            var des = new Description("位于", true);

            var sto = StoreyUtils.GetStorey(graEle);
            if (sto != null)
            {
                des.Append(sto.StoreyName + "层");
            }

            var suiteType = suiteTypes.Find(o => SpaceUtils.IsInSpace(graEle, o, true));
            if (suiteType != null)
            {
                des.Append(suiteType.Name);
            }

            if (!des.IsValid())
            {
                des = new Description();
            }
            else
            {
                des.Append("内");
            }

            return des;
        }

        private void SetIssueDic(Space bathroom, Description issueDes, Description vorStr, ref IssueDic issueDic)
        {
            // vorStr is interpolated as the location prefix of the message, and the bathroom's own
            // name is placed in the sentence.
            var des = new Description($"{vorStr}无外窗的暗{bathroom.Name}，未设置防止回流的机械通风设施或未预留机械通风设置条件");
            var component = IssueModelUtils.GetComponent(bathroom, des);
            // Every flagged bathroom is filed under the same case "0" with the shared clause
            // description.
            issueDic.AddComponent(new IssueCaseInfo("0", issueDes), component);
        }
    }
}
