/*
 * Checks each door close switch against three rules. It must be on a wall beside a door whose
 * fire-proof level is not None and for which IsFromSpace holds for the switch's room; it must lie
 * within 500 of that door; and its bottom must be between 0.9 and 1.3 above the ground. The host
 * wall comes from the switch's HostId. Among the doors on that wall, GetPtDisToWall keeps a
 * running shortest segment, and the door that set the final segment becomes the host door. A
 * switch yields up to three components: the distance rule is filed under case "3" and the other
 * two under case "2". With no such switches Inspect returns null.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.11.2")]
    public class Check6_11_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var secureSwitches = _data.Get<Switch>().FindAll(o=>o.SwitchType == SwitchType.DoorCloseSwitch);
            if(!secureSwitches.Any())
            {
                return null;
            }
            var walls = _data.Get<Wall>();
            var rooms = _data.GetRooms();
            var doors = _data.Get<Door>();
            // Collected once and reused for every switch's height measurement.
            var horizontalObjs = CheckUtils.GetAllHorizontalObjs();
            CheckUtils.GetObjsSurfaceVertices3ds(horizontalObjs, Vector3d.BasisZ, out Dictionary<long, List<List<Segment3d>>> belongRoomIdTo3dSurfaceMap);

            //最远
            var maxDis = 1.3;
            //最近
            var minDis = 0.9;
            //标准距离500
            var sizeBase = 500d;
            var swtichDes = SwitchType.DoorCloseSwitch.ToDescription();
            var res = new IssueDic();

            var chapterDes = new Description($"{swtichDes}应设置在防火门内侧墙面上");
            var stdSizeDes = new Description($"{swtichDes}距门不宜超过" + UnitUtils.Mm2MString(sizeBase));
            var heightDes = new Description($"{swtichDes}底边距地面高度宜为" + UnitUtils.ToMString(minDis) + "～" + UnitUtils.ToMString(maxDis));

            var wrongDes = new Description($"{swtichDes}未设置在墙面上", true);

            foreach (var tempSwitch in secureSwitches)
            {
                var hostWall = walls.Find(o => o.Id == tempSwitch.HostId);
                var switchBox = IDBGeometryUtils.GetBoundingBox(tempSwitch);
                // The bottom-centre point is used both for the plan projection onto the wall and
                // as the height of the door-distance segment.
                var checkPt = new Point3d(switchBox.Center.X, switchBox.Center.Y, switchBox.Min.Z);

                Segment3d resDisSeg = null;
                var room = rooms.Find(o => o.Id == tempSwitch.RoomId);
                var hostObjs = new List<GraphicElement>();

                if (hostWall == null)
                {
                    var component = IssueModelUtils.GetComponent(tempSwitch, wrongDes);
                    res.AddComponent(new IssueCaseInfo("2", chapterDes, LegendId.FireProModelNotFireProTip), component);
                }
                else
                {
                    Door hostDoor = null;

                    // resDisSeg starts as null for each switch, so the nearest door is tracked per
                    // switch. If the doors measure 800, 300 and 600, only the first two calls
                    // return true, and the 300 door is kept.
                    foreach (var door in doors.FindAll(o => o.HostId == hostWall.Id))
                    {
                        if (GetPtDisToWall(checkPt, hostWall, door, ref resDisSeg))
                        {
                            hostDoor = door;
                        }
                    }

                    if(hostDoor != null)
                    {
                        hostObjs.Add(hostDoor);
                    }

                    // A pass needs all four conditions: a known room, a door on the same wall,
                    // IsFromSpace holding for that room, and a fire-proof level other than None.
                    var isHostRoom = room != null && hostDoor != null && hostDoor.IsFromSpace(room) && hostDoor.FireProofLevel != FireProofLevel.None;
                    var tempDes = new Description($"{swtichDes}", true);
                    // An empty insertion produces the passing sentence, and inserting the negation
                    // produces the failing one.
                    tempDes.Append(isHostRoom ? "" : "未", "");
                    tempDes.Append("设置在防火门内侧墙面上");
                    var component = IssueModelUtils.GetComponent(isHostRoom ? ComponentResult.Right : ComponentResult.Wrong, tempSwitch, tempDes, hostObjs);
                    res.AddComponent(new IssueCaseInfo("2", chapterDes, LegendId.FireProModelNotFireProTip), component);
                }

                // This is set only when a host wall exists and some door on it was measured. A
                // switch with no such door gets no distance check.
                if(resDisSeg != null)
                {
                    // IsNotGreater lets a length equal to 500 pass. For example, 480 passes and
                    // 520 fails. The comparison uses the unrounded length, and the rounded value
                    // below is only for display.
                    var flag = DoubleExtend.IsNotGreater(resDisSeg.GetLength(), sizeBase);
                    var disStr = UnitUtils.Mm2MRound(resDisSeg.GetLength());
                    var sizeDes = new Description($"{swtichDes}距门距离为" + UnitUtils.ToMString(disStr) + "，", true);
                    sizeDes.Append(flag ? "不超过" : "大于", "");
                    sizeDes.Append("规范规定的" + UnitUtils.Mm2MString(sizeBase));

                    var issueSegments = IssueModelUtils.GetIssueSegment(resDisSeg, "构件距门距离 = " + UnitUtils.ToMString(disStr));
                    var issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssueSegment(issueSegments);

                    var component = IssueModelUtils.GetComponent(flag ? ComponentResult.Right : ComponentResult.Wrong, tempSwitch, sizeDes, hostObjs, issueAnnotation);
                    res.AddComponent(new IssueCaseInfo("3", stdSizeDes, LegendId.FireProModelNotFireProTip), component);
                }

                // The height check needs only a known room, so it still runs for a switch that has
                // no host wall.
                if(room!=null)
                {
                    // The returned distance is compared against the bounds as it is. For example,
                    // 1.1 passes and 1.5 fails. The out segment and element feed the annotation
                    // and the related objects.
                    var flag = DoubleExtend.IsBetween(CheckUtils.GetDistanceofElementToGround(tempSwitch, room, horizontalObjs, out Segment3d disSeg, out GraphicElement ele, false), minDis, maxDis);
                    var disStr = UnitUtils.Mm2MRoundString(disSeg.GetLength());
                    var issueSegments = IssueModelUtils.GetIssueSegment(disSeg, swtichDes + "的底边距地面高度 = " + disStr);
                    var issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssueSegment(issueSegments);

                    var heightDisDes = new Description(swtichDes + "的底边距地面高度为" + disStr + "，");
                    heightDisDes.Append(flag ? "满足" : "不满足", "");
                    heightDisDes.Append("规范的" + UnitUtils.ToMString(minDis) + "~" + UnitUtils.ToMString(maxDis) + "的规定");

                    var component = IssueModelUtils.GetComponent(flag ? ComponentResult.Right : ComponentResult.Wrong, tempSwitch, heightDisDes, new List<GraphicElement> { ele }, issueAnnotation);
                    res.AddComponent(new IssueCaseInfo("2", heightDes, LegendId.FireProModelNotFireProTip), component);
                }
                
            }
            return new IssueModel(res);
        }

        /// <summary>
        /// Returns true only when this door gives a strictly shorter segment than the one held in
        /// resDisSeg, and then replaces it. The distance is measured from the switch's plan
        /// projection onto the wall's location line to the edges of the door's box, not from the
        /// switch itself. It returns false if the wall line, the projection or the door box is
        /// unavailable.
        /// </summary>
        private bool GetPtDisToWall(Point3d checkPt, Wall wall, Door door, ref Segment3d resDisSeg)
        {
            var curve3d = JsonConverter.ToSegment3d(wall.StrLocation);
            if (curve3d == null)
            {
                return false;
            }

            var projector = new Extrema2dPoint2Curve(LineUtils.To2d(curve3d));
            projector.Perform(Point3dUtils.To2d(checkPt));
            if (projector.NbExt() == 0)
            {
                return false;
            }

            // Only the first extremum is used.
            var projPt2d = projector.Point(0);
            
            var omb = IDBGeometryUtils.GetOMBB(door);
            if (omb == null)
            {
                return false;
            }

            var doorEdges = omb.GetEdges();
            Segment2d disSeg2d = null;
            // Every box edge is passed to GetDisToCurve with the same ref segment.
            doorEdges.ForEach(o => CheckUtils.GetDisToCurve(projPt2d, o, ref disSeg2d));

            // The strict comparison keeps the earlier door when two distances tie.
            if (resDisSeg == null || resDisSeg.GetLength() > disSeg2d.GetLength())
            {
                // Both ends are lifted to the check point's Z, so the annotated segment is
                // horizontal at the switch bottom.
                resDisSeg = LineUtils.To3d(disSeg2d, checkPt.Z, checkPt.Z);
                return true;
            }
            return false;
        }
    }
}
