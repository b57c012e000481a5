/*
 * Checks the furniture layout of primary and middle school classrooms. For each classroom that has
 * a blackboard and desks, it measures desk-to-desk gaps, desk-to-blackboard distances,
 * desk-to-room clearance and a horizontal viewing angle against fixed limits. Desk footprints are
 * oriented minimum boxes, computed once for every desk in the model and reused by the pairwise and
 * per-desk checks. The row and column directions come from the blackboard's box, so every
 * measurement is relative to the board's orientation. Each check collects its violating segments
 * in its own list, and each non-empty list becomes one annotated component in the IssueDic that
 * Inspect returns.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndex(Number = "GB 50099-2011-5.2.2")]
    public class Check5_2_2 : ClauseInspector
    {
        /// <summary>
        /// Returns null when the project is neither a primary nor a middle school. Otherwise it
        /// always returns an IssueModel, which is empty when no classroom breaks a limit.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
                return null;
            // Primary schools get 0.85 m row spacing, a 0.55 m aisle and an 8.0 m rear distance,
            // against 0.9, 0.6 and 9.0 for middle schools. The blackboard, clearance and angle
            // limits are shared.
            bool bIsPrimarySchool = SchoolUtils.IsPrimarySchool();
            double dRowDistLimit = bIsPrimarySchool ? 0.85 : 0.9;
            double dColDistLimit = bIsPrimarySchool ? 0.55 : 0.6;
            double dBlackboardDistLimit = 2.2;
            double dRearRowDistLimit = bIsPrimarySchool ? 8.0 : 9.0;
            double dSeatBoardDistLimit = 1.1;
            double dAngleLimit = 30;

            string sSubFunctionCategory = SchoolUtils.GetSchoolSubFunctionCategoryDescription();

            /// 数据查询过滤
            List<SchoolDesk> desks = _data.Get<SchoolDesk>();
            List<BlackBoard> blackBoards = _data.Get<BlackBoard>();
            List<Space> rooms = _data.GetSpaces(SpaceCategory.Classroom);
            // ToDictionary throws ArgumentException when two desks share an Id, so desk Ids must
            // be unique across the whole model, not just within a room.
            Dictionary<long, SchoolDesk> desksDic = desks.ToDictionary(x => x.Id, x => x);
            // Each footprint is the oriented box of the desk's top face. Only vertices within 1e-6
            // of the highest Z are kept and flattened to 2D, so lower parts of the desk do not
            // widen the box.
            Dictionary<long, MinBoundingBox2d> minBoxesDic = desks.ToDictionary(x => x.Id, x =>
            {
                IDBGeometry geom = new IDBGeometry(x);
                BoundingBox3d box3d = geom.GetBoundingBox();
                double dZ = box3d.Max.Z;
                return IDBGeometryUtils.ComputeOMBB(geom.Vertices.FindAll(v => Math.Abs(v.Z - dZ) < 1e-6).Select(v => v.To2d()).ToList());
            });

            // Only the first blackboard found in a room is used. Rooms without a blackboard or
            // without desks are skipped and produce no issues.
            foreach (var room in rooms)
            {
                /// 过滤出满足条件的黑板
                var _blackboard = blackBoards.Where(x => x.RoomId == room.Id).FirstOrDefault();
                if (_blackboard == null)
                    continue;

                /// 过滤出满足条件的书桌list
                var _desks = desks.FindAll(x => x.RoomId == room.Id);
                if (!_desks.Any())
                    continue;

                // The top height of the first desk is used only to lift every 2D result segment in
                // this room into 3D, whatever the heights of the other desks.
                double zMax = new IDBGeometry(_desks.First()).GetBoundingBox().Max.Z;
                // The room outline is reduced to an oriented box, so the clearance check measures
                // to this box rather than to the boundary polygon.
                MinBoundingBox2d roomBox = IDBGeometryUtils.ComputeOMBB(BoundarySurface2dUtils.GetVertices(BoundarySurface2dUtils.GetSpaceBoundary(room), false));
                MinBoundingBox2d blackboardBox = IDBGeometryUtils.GetOMBB(_blackboard);
                // The board's V axis is the column direction and its U axis is the row direction.
                // Both are normalized because IsSameRow and IsSameColumn project onto them.
                Vector2d vColDir = blackboardBox.VAxis;
                vColDir.Normalize();
                Vector2d vRowDir = blackboardBox.UAxis;
                vRowDir.Normalize();

                // These generic descriptions key the issue cases. The per-room descriptions built
                // later also carry the measured extreme value.
                Description rowDistDes = new Description(string.Format("{0}普通教室课桌椅的排距小于{1}m", sSubFunctionCategory, dRowDistLimit), false);
                Description colDistDes = new Description(string.Format("{0}普通教室内纵向走道宽度小于{1}m", sSubFunctionCategory, dColDistLimit), false);
                Description blackboardDistDes = new Description(string.Format("最前排课桌的前沿与前方黑板的水平距离小于{0}m", dBlackboardDistLimit), false);
                Description rearRowDistDes = new Description(string.Format("{0}最后排课桌的后沿与前方黑板的水平距离大于{1}m", sSubFunctionCategory, dRearRowDistLimit), false);
                Description seatBoardDistDes = new Description(string.Format("教室最后排座椅之后未设置疏散走道或自最后排课桌后沿至后墙面或固定家具的净距小于{0}m", dSeatBoardDistLimit), false);
                Description angleDes = new Description(string.Format("前排边座座椅与黑板远端的水平视角不应小于{0}°", dAngleLimit), false);

                // A desk pair can enter both the row and the column list if it passes both
                // IsSameColumn and IsSameRow.
                List<Segment3d> violatedMinRowDistOnes = new List<Segment3d>();
                List<Segment3d> violatedMinColDistOnes = new List<Segment3d>();
                List<Segment3d> violatedFrontRowDistOnes = new List<Segment3d>();
                List<Segment3d> violatedRearRowDistOnes = new List<Segment3d>();
                List<Segment3d> violatedSeatBoardDistOnes = new List<Segment3d>();
                List<Tuple<double, Segment3d, Point3d>> violatedAngleOnes = new List<Tuple<double, Segment3d, Point3d>>();

                // Starting j at i + 1 visits each unordered pair once, so n desks give n(n-1)/2
                // pair tests. The per-desk checks run after the inner loop.
                for (int i = 0; i < _desks.Count; ++i)
                {
                    long deskId = _desks[i].Id;
                    MinBoundingBox2d box = minBoxesDic[deskId];

                    for (int j = i + 1; j < _desks.Count; ++j)
                    {//静比两两判断是否有同行或同列情况
                        long nextDeskId = _desks[j].Id;
                        MinBoundingBox2d nextBox = minBoxesDic[nextDeskId];

                        // Same-column pairs measure row spacing. Example: centres offset 1500
                        // along V and 0 along U, with ULength 300 each, pass because 0 < 600. A
                        // shortest gap of 800 gives 0.8 m, which is below the 0.85 m primary
                        // limit. A null segment skips the pair.
                        if (IsSameColumn(box, nextBox, vRowDir))
                        {//同列
                            Segment2d seg = BoundingBox2dUtils.GetMinSeg(box, nextBox);
                            if (seg != null && UnitUtils.Mm2MRound(seg.GetLength(), 3) < dRowDistLimit)
                                violatedMinRowDistOnes.Add(seg.To3d(zMax));
                        }
                        // Same-row pairs measure the gap between desks side by side as the aisle
                        // width.
                        if (IsSameRow(box, nextBox, vColDir))
                        {//同行
                            Segment2d seg = BoundingBox2dUtils.GetMinSeg(box, nextBox);
                            if (seg != null && UnitUtils.Mm2MRound(seg.GetLength(), 3) < dColDistLimit)
                                violatedMinColDistOnes.Add(seg.To3d(zMax));
                        }
                    }

                    // Every desk, not only the front row, is tested against 2.2 m. The distance
                    // runs from the blackboard box to the desk corners along the column direction.
                    Segment2d nearestSeg = BoundingBox2dUtils.GetMinSeg(blackboardBox, box.GetVertices(), vColDir);
                    if (nearestSeg != null && UnitUtils.Mm2MRound(nearestSeg.GetLength(), 3) < dBlackboardDistLimit)
                        violatedFrontRowDistOnes.Add(nearestSeg.To3d(zMax));

                    // This is the farthest corner-to-board distance. Only values above the rear
                    // limit count, so the desks farthest from the board are the ones that reach
                    // it.
                    Segment2d farestSeg = BoundingBox2dUtils.GetMaxSeg(blackboardBox, box.GetVertices(), vColDir);
                    if (farestSeg != null && UnitUtils.Mm2MRound(farestSeg.GetLength(), 3) > dRearRowDistLimit)
                        violatedRearRowDistOnes.Add(farestSeg.To3d(zMax));

                    // Any desk whose clearance to the room box along the column direction is under
                    // 1.1 m is flagged.
                    var seatBoardNearestSeg = BoundingBox2dUtils.GetMinSeg(roomBox, box.GetVertices(), vColDir);
                    if (seatBoardNearestSeg != null && UnitUtils.Mm2MRound(seatBoardNearestSeg.GetLength(), 3) < dSeatBoardDistLimit)
                        violatedSeatBoardDistOnes.Add(seatBoardNearestSeg.To3d(zMax));

                    // Two points are offset by VLength along the desk's own V axis, one on each
                    // side of its centre. The one farther from the board centre is kept as the
                    // seat position for the angle.
                    Point2d frontCenter = box.Center.Translated(box.VAxis * -box.VLength);
                    Point2d rearCenter = box.Center.Translated(box.VAxis * box.VLength);
                    double dis1 = frontCenter.Distance(blackboardBox.Center);
                    double dis2 = rearCenter.Distance(blackboardBox.Center);
                    Point2d boardCenter = dis1 > dis2 ? frontCenter : rearCenter;
                    Segment2d minAngleSeg;
                    // GetMinAngle returns radians, which are converted to degrees and rounded to 2
                    // decimals before the comparison with 30.
                    double minAngle = UnitUtils.RoundAwayFromZero(GetMinAngle(blackboardBox, boardCenter, out minAngleSeg) / Math.PI * 180, 2);
                    if (minAngle < dAngleLimit)
                    {
                        // This builds the third point of the drawn angle. The board's U axis is
                        // flipped if it points the same way as the sight segment, then the end
                        // point (a board vertex) is stepped along it by the segment length.
                        Vector2d vColDirTemp = blackboardBox.UAxis;
                        if (vColDirTemp.Dot(LineUtils.UnitVector(minAngleSeg)) > 0)
                            vColDirTemp = blackboardBox.UAxis * (-1);
                        Point2d minAngleP2 = minAngleSeg.EndPoint.Translated(vColDirTemp * minAngleSeg.GetLength());
                        Point3d minAngleP3 = minAngleP2.To3d(zMax);
                        violatedAngleOnes.Add(new Tuple<double, Segment3d, Point3d>(minAngle, minAngleSeg.To3d(zMax), minAngleP3));
                    }
                }

                // The blackboard is a location element only for the front, rear and angle issues.
                // The row, aisle and clearance issues pass the desks alone.
                List<GraphicElement> locElements = new List<GraphicElement>();
                locElements.AddRange(_desks);
                locElements.Add(_blackboard);
                #region 标注

                // Every violating segment is labelled with its length in metres, and the room
                // description reports the smallest one.
                if (violatedMinRowDistOnes.Any())
                {
                    IssueAnnotation annotation = new IssueAnnotation();
                    violatedMinRowDistOnes.ForEach(x => annotation.AddIssueSegment(x.GetIssueSegment(string.Format("课桌椅的排距 = {0} m", UnitUtils.Mm2MRound(x.GetLength(), 3)))));
                    double minRowDist = violatedMinRowDistOnes.Min(x => UnitUtils.Mm2MRound(x.GetLength(), 3));
                    Description des = new Description(string.Format("{0}普通教室课桌椅的排距为{1}m，小于{2}m", sSubFunctionCategory, minRowDist, dRowDistLimit), false);
                    Component comp = room.GetComponent(des, _desks.Select(x => x as GraphicElement).ToList(), annotation);
                    issueDic.AddComponent(new IssueCaseInfo("1", rowDistDes), comp);
                }
                if (violatedFrontRowDistOnes.Any())
                {
                    IssueAnnotation annotation = new IssueAnnotation();
                    violatedFrontRowDistOnes.ForEach(x => annotation.AddIssueSegment(x.GetIssueSegment(string.Format("课桌前沿与前方黑板水平距离 = {0} m", UnitUtils.Mm2MRound(x.GetLength(), 3)))));
                    double blackboardDist = violatedFrontRowDistOnes.Min(x => UnitUtils.Mm2MRound(x.GetLength(), 3));
                    Description des = new Description(string.Format("最前排课桌的前沿与前方黑板的水平距离为{0}m，小于{1}m", blackboardDist, dBlackboardDistLimit), false);
                    Component comp = room.GetComponent(des, locElements, annotation);
                    issueDic.AddComponent(new IssueCaseInfo("1", blackboardDistDes), comp);
                }
                if (violatedRearRowDistOnes.Any())
                {
                    IssueAnnotation annotation = new IssueAnnotation();
                    violatedRearRowDistOnes.ForEach(x => annotation.AddIssueSegment(x.GetIssueSegment(string.Format("课桌后沿与前方黑板水平距离 = {0} m", UnitUtils.Mm2MRound(x.GetLength(), 3)))));
                    // Max is used here because the rear limit is an upper bound; the other
                    // distance checks use Min.
                    double rearRowDist = violatedRearRowDistOnes.Max(x => UnitUtils.Mm2MRound(x.GetLength(), 3));
                    Description des = new Description(string.Format("{0}最后排课桌的后沿与前方黑板的水平距离为{1}m，大于{2}m", sSubFunctionCategory, rearRowDist, dRearRowDistLimit), false);
                    Component comp = room.GetComponent(des, locElements, annotation);
                    issueDic.AddComponent(new IssueCaseInfo("1", rearRowDistDes), comp);
                }
                if (violatedSeatBoardDistOnes.Any())
                {
                    IssueAnnotation annotation = new IssueAnnotation();
                    violatedSeatBoardDistOnes.ForEach(x => annotation.AddIssueSegment(x.GetIssueSegment(string.Format("课桌后沿至后墙面或固定家具的净距 = {0} m", UnitUtils.Mm2MRound(x.GetLength(), 3)))));
                    double seatBoardDist = violatedSeatBoardDistOnes.Min(x => UnitUtils.Mm2MRound(x.GetLength(), 3));
                    Description des = new Description(string.Format("课桌后沿至后墙面或固定家具的净距为{0}m，小于{1}m", seatBoardDist, dSeatBoardDistLimit), false);
                    Component comp = room.GetComponent(des, _desks.Select(x => x as GraphicElement).ToList(), annotation);
                    issueDic.AddComponent(new IssueCaseInfo("1", seatBoardDistDes), comp);
                }
                if (violatedMinColDistOnes.Any())
                {
                    IssueAnnotation annotation = new IssueAnnotation();
                    violatedMinColDistOnes.ForEach(x => annotation.AddIssueSegment(x.GetIssueSegment(string.Format("纵向走道宽度 = {0} m", UnitUtils.Mm2MRound(x.GetLength(), 3)))));
                    double minColDist = violatedMinColDistOnes.Min(x => UnitUtils.Mm2MRound(x.GetLength(), 3));
                    Description des = new Description(string.Format("{0}普通教室内纵向走道宽度为{1}m，小于{2}m", sSubFunctionCategory, minColDist, dColDistLimit), false);
                    Component comp = room.GetComponent(des, _desks.Select(x => x as GraphicElement).ToList(), annotation);
                    issueDic.AddComponent(new IssueCaseInfo("0", colDistDes), comp);
                }
                // Angles are drawn from the segment end points plus the extra point, and are
                // registered under LegendId.Case04.
                if (violatedAngleOnes.Any())
                {
                    IssueAnnotation annotation = new IssueAnnotation();
                    violatedAngleOnes.ForEach(x => annotation.AddIssueAngle(IssueModelUtils.GetIssueAngle(x.Item2.StartPoint, x.Item2.EndPoint, x.Item3, x.Item1, string.Format("边座座椅与黑板远端的水平视角 = {0}°", x.Item1))));
                    double minAngle = violatedAngleOnes.Min(x => x.Item1);
                    Description des = new Description(string.Format("前排边座座椅与黑板远端的水平视角为{0}°，小于{1}°", minAngle, dAngleLimit), false);
                    Component comp = room.GetComponent(des, locElements, annotation);
                    issueDic.AddComponent(new IssueCaseInfo("0", angleDes, LegendId.Case04), comp);
                }
                #endregion
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Two boxes share a row when their centre offset projected on uDir (the board's V axis at
        /// the call site) is less than the sum of their VLength values. The projection uses the
        /// board axis but the desks' own lengths.
        /// </summary>
        private bool IsSameRow(MinBoundingBox2d box1, MinBoundingBox2d box2, Vector2d uDir)
        {
            Vector2d centerDist = new Vector2d(box1.Center, box2.Center);
            return Math.Abs(centerDist.Dot(uDir)).IsLess(box1.VLength + box2.VLength, 1e-6);
        }

        /// <summary>
        /// This mirrors IsSameRow. The offset on vDir (the board's U axis at the call site) is
        /// compared with the sum of the ULength values.
        /// </summary>
        private bool IsSameColumn(MinBoundingBox2d box1, MinBoundingBox2d box2, Vector2d vDir)
        {
            Vector2d centerDist = new Vector2d(box1.Center, box2.Center);
            return Math.Abs(centerDist.Dot(vDir)).IsLess(box1.ULength + box2.ULength, 1e-6);
        }

        /// <summary>
        /// 获取pt对于box的最小水平夹角
        /// </summary>
        private double GetMinAngle(MinBoundingBox2d box, Point2d pt, out Segment2d seg)
        {
            // Starting at double.MaxValue lets the first vertex always set the minimum and the
            // segment.
            double minDoubleValue = double.MaxValue;
            seg = null;
            foreach (Point2d p in box.GetVertices())
            {
                // This is the sight line from the seat point to one board corner.
                Vector2d v2 = new Vector2d(pt, p);
                double angle = v2.Angle(box.UAxis);
                // The angle is folded into [0, π/2] so that sight lines toward either end of the
                // board compare alike. Example: 2.2 rad becomes π − 2.2 ≈ 0.942 rad, which is
                // about 53.97°.
                if (angle > Math.PI * 0.5)
                    angle = Math.PI - angle;
                if (angle < minDoubleValue)
                {
                    minDoubleValue = angle;
                    seg = new Segment2d(pt, p);
                }
            }
            return minDoubleValue;
        }
    }
}
