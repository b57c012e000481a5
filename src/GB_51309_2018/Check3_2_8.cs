/*
 * Checks that exit-sign lights sit above the entrances to open staircases, to doors from
 * staircases onto accessible roofs, and to doors of a given list of spaces. Each check judges one
 * object at a time, open staircase or door, as OK or NG and adds one component for it to the
 * caller's issueDic under case "0", with the shared issueDes. The fields hold the lights, doors,
 * spaces and storeys the checks read, and must be filled before any check runs.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51309_2018
{
    [ClauseIndexAttribute(Number = "GB 51309-2018-3.2.8")]
    public class Check3_2_8 : ClauseInspector
    {
        /// <summary>
        /// Read only by the door check, to decide which side of an elevator door a light must stay
        /// out of.
        /// </summary>
        private Storey firstStorey;
        private Storey roofStorey;
        /// <summary>
        /// Read by every check and never changed here.
        /// </summary>
        private List<Lighting> exitLights;
        private List<Door> doors;
        /// <summary>
        /// Any door that connects to one of these spaces is left out of the door check.
        /// </summary>
        private List<Space> noLivingRooms;
        private List<Space> spaces;
        /// <summary>
        /// A door is skipped if any space it connects to is of one of these categories.
        /// </summary>
        private List<SpaceCategory> ignoreSpaces;

        /// <summary>
        /// Adds one component per open staircase, OK when at least one exit light on the same
        /// storey lies inside the staircase; the light's position relative to a door is not tested
        /// here.
        /// </summary>
        private void CheckExitLightUpperDoorToOpenStaircase(Description issueDes, ref IssueDic issueDic)
        {
            foreach (Space openStCase in StaircaseUtils.GetOpenStaircase())
            {
                List<Lighting> eviLightUpOst = exitLights.FindAll(o => StoreyUtils.IsSameStorey(o, openStCase) &&
                                                  SpaceUtils.IsInSpace(o, openStCase, true));
                bool eachEviLightUpDis = eviLightUpOst.Any();
                ComponentResult result = eachEviLightUpDis ?
                    ComponentResult.OK : ComponentResult.NG;
                string resultStr = eachEviLightUpDis ? "满足" : "不满足";
                Description compoDes = new Description(
                        "出口标志灯应设置在" + openStCase.Name + "入口的上方，" + $"{resultStr}要求");
                // The lights found are attached as related objects, so an NG component carries an
                // empty list.
                Component compo = IssueModelUtils.GetComponent(result, openStCase, compoDes, eviLightUpOst);

                issueDic.AddComponent(new IssueCaseInfo("0", issueDes), compo);
            }
        }

        private void CheckExitLightUpperDoorToAccessibleRoof(List<Roof> roofs, Description issueDes, ref IssueDic issueDic)
        {
            // Staircases are fetched once and filtered per roof inside the loop.
            List<Space> staircaseS = StaircaseUtils.GetStaircase();
            foreach (Roof roof in roofs)
            {
                // This local storey hides the roofStorey field inside this method only.
                Storey roofStorey = StoreyUtils.GetAboveStorey(roof);
                List<List<ICurve2d>> bloops = JsonConverter.ConvertJsonToBoundaryLoops2d(roof.BoundaryLoops);
                if (!bloops.Any())
                {
                    // A roof without a boundary loop is skipped and the remaining roofs are
                    // still checked.
                    continue;
                }

                // Only the first boundary loop is used as the roof outline; a staircase counts
                // when it is on the storey above the roof and its location point lies inside that
                // outline.
                List<Space> staircases = staircaseS.FindAll(st =>
                {
                    Point2d p = JsonConverter.ToPoint2d(st.StrLocation).Value;
                    return StoreyUtils.IsOnStorey(st, roofStorey) && CurveUtils.IsPointInPolygon2d(p, bloops.First());
                });
                foreach (Space stCase in staircases)
                {
                    // Only doors of this staircase whose location also lies inside the roof
                    // outline are judged.
                    List<Door> drToSt = doors.FindAll(d => 
                    { 
                        Point2d p = JsonConverter.ToPoint2d(d.StrLocation).Value;
                        return d.ConnectToSpace(stCase) && CurveUtils.IsPointInPolygon2d(p, bloops.First()); 
                    });
                    foreach (Door drToSC in drToSt)
                    {
                        // A door passes when some exit light is on its storey, is found above it
                        // by DoorUtils, and lies inside the staircase.
                        bool isEvacLightUpDoor = exitLights.Any(l => StoreyUtils.IsSameStorey(l, drToSC) &&
                                                                     DoorUtils.IsDoorHasUpperGraphicElement(drToSC, l) &&
                                                                     SpaceUtils.IsInSpace(l, stCase, true));
                        ComponentResult result = isEvacLightUpDoor ?
                                             ComponentResult.OK : ComponentResult.NG;
                        string resultStr = isEvacLightUpDoor ?
                                           "满足" : "不满足";
                        Description compoDes = new Description(
                            "出口标志灯应设置在直通上人屋面出口的上方，" + $"{resultStr}要求");
                        // The roof, not the staircase, is attached as the related object.
                        Component compo = IssueModelUtils.GetComponent(result, drToSC, compoDes, new List<IDBObject>() { roof });

                        issueDic.AddComponent(new IssueCaseInfo("0", issueDes), compo);
                    }
                }
            }
        }

        /// <summary>
        /// Judges each door of each space in ckSpaces, skipping doors that connect to
        /// noLivingRooms, and records the result through SetIssueDic.
        /// </summary>
        private void CheckExitLightUpperDoorToSpaces(List<Space> ckSpaces, Description issueDes, ref IssueDic issueDic)
        {
            // Shared across all spaces, so a door between two checked spaces is judged once, for
            // whichever of them comes first in ckSpaces.
            List<long> doorIds = new List<long>();
            foreach (Space ckSpace in ckSpaces)
            {
                List<Door> checkedDoor = doors.FindAll(d => d.ConnectToSpace(ckSpace) &&
                                                          !noLivingRooms.Any(nl => d.ConnectToSpace(nl)));
                foreach (Door outDr in checkedDoor)
                {
                    Space notInSpace = ckSpace;
                    if (!doorIds.Contains(outDr.Id))
                    {
                        doorIds.Add(outDr.Id);
                    }
                    else
                    {
                        continue;
                    }

                    // Holds every space the door connects, not just the ones being checked.
                    List<Space> spDr = spaces.FindAll(sp => outDr.ConnectToSpace(sp));
                    if (ignoreSpaces.Any(iSp => spDr.Any(sp => sp.IsOneOf(iSp))))
                    {
                        continue;
                    }

                    if (spDr.Any(sp => sp.IsOneOf(SpaceCategory.Elevator)) &&
                        outDr.RoomIdBothValid())
                    {
                        // notInSpace keeps this value for this door only.
                        notInSpace = spDr.Find(sp => sp.IsOneOf(SpaceCategory.Elevator));
                        // On the first or roof storey the light must instead stay out of the
                        // non-elevator side.
                        if (StoreyUtils.IsOnStorey(outDr, firstStorey) ||
                            StoreyUtils.IsOnStorey(outDr, roofStorey))
                        {
                            notInSpace = spDr.Find(sp => !sp.IsOneOf(SpaceCategory.Elevator));
                        }
                    }

                    
                    // When both room ids are valid the light must not lie in notInSpace: for a
                    // plain door between two rooms that is ckSpace itself, and for a
                    // corridor-to-elevator door on a middle storey it is the elevator. Otherwise
                    // the light must lie in ckSpace.
                    bool isEvacLightUpDoor = exitLights.Any(l => StoreyUtils.IsSameStorey(l, outDr) &&
                                                                 DoorUtils.IsDoorHasUpperGraphicElement(outDr, l) &&
                                                                 (outDr.RoomIdBothValid() ? 
                                                                 !SpaceUtils.IsInSpace(l, notInSpace, true) :
                                                                 SpaceUtils.IsInSpace(l, ckSpace, true)));
                    SetIssueDic(isEvacLightUpDoor, outDr, ckSpace, issueDes, ref issueDic);
                }
            }
        }

        /// <summary>
        /// Turns one pass/fail flag into a component for graEle, naming ckSpace in the text and
        /// attaching it as the related object.
        /// </summary>
        private void SetIssueDic(bool isEvacLightUpDoor, GraphicElement graEle, Space ckSpace, Description issueDes, ref IssueDic issueDic)
        {
            ComponentResult result = isEvacLightUpDoor ?
                                     ComponentResult.OK : ComponentResult.NG;
            string resultStr = isEvacLightUpDoor ?
                               "满足" : "不满足";
            Description compoDes = new Description(
                "出口标志灯应设置在" + ckSpace.Name + "入口的上方，" + $"{resultStr}要求");
            Component compo = IssueModelUtils.GetComponent(result, graEle, compoDes, new List<IDBObject>() { ckSpace });

            issueDic.AddComponent(new IssueCaseInfo("0", issueDes), compo);
        }
    }
}
