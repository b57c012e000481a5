/*
 * Checks mechanical pressurised-supply fans and their outer-wall air terminals against a
 * smoke-control clause, and returns the findings wrapped in an IssueModel. Inspect picks exhaust
 * and supply systems by a substring of UserLabel, then filters ventilators, ducts and terminals by
 * system id or system type. GetATOnWall keeps only the terminals whose plan point lies inside an
 * outer wall's footprint. The checks run in three passes: fan type for each supply ventilator, the
 * height of each supply terminal against its system's ducts, and every pairing of a supply
 * terminal with an exhaust terminal, using IsOnSameSurface, GetHorizontalDistance and
 * SupplyAirIsBelowSmoke. Distances are in millimetres and are converted to metres only for message
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    /// <summary> 《防排烟系统设计标准》3.3.5 设计条文。
    /// </summary>
    [ClauseIndex(Number = "GB 51251-2017-3.3.5")]
    public class Check3_3_5 : ClauseInspector
    {
        /// <summary>
        /// Each check adds one Component under an IssueCaseInfo keyed by its clause description,
        /// and all results collect in one IssueDic that is wrapped at the end.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //3.3.5
            IssueDic checkResult = new IssueDic();
            //3.3.5 条文1
            var description1 = new Description("机械加压送风风机宜采用轴流风机或中、低压离心风机");
            //3.3.5 条文2
            var description2 = new Description("机械加压送风风机的进风口宜设在机械加压送风系统的下部");
            //3.3.5 条文3
            var description3 = new Description("机械加压送风风机的进风口不应与排烟风机的出风口设在同一面上。");
            //3.3.5 条文4
            var description4 = new Description("在同一面上时，送风风机的进风口与排烟风机的出风口应分开布置，且竖向布置时，送风机的进风口应设置在排烟出口的下方，其两者边缘最小垂直距离不应小于6．0m。");
            //3.3.5 条文5
            var description5 = new Description("在同一面上时，送风风机的进风口与排烟风机的出风口应分开布置，水平布置时，其两者边缘最小垂直距离不应小于20．0m。");
            // Only outer walls are passed on, so terminals on interior walls never reach the
            // height or pairing checks.
            List<Wall> outerWalls = WallUtils.GetOuterWall(
                _data.Get<Wall>());
            List<AirDuct> airDucts = _data.Get<AirDuct>();
            List<AirTerminal> airTerminals = _data.Get<AirTerminal>();
            // Systems are matched by substring, so a system whose label contains both terms falls
            // into both the exhaust list and the supply list.
            List<MepSystem> smokeExhaustSystem =
                _data.Get<MepSystem>().FindAll(
                    system => system.UserLabel.Contains("排烟"));
            List<MepSystem> supplyAirSystem =
                _data.Get<MepSystem>().FindAll(
                    system => system.UserLabel.Contains("机械加压送风"));
            List<Ventilator> smokeExhausts = _data.Get<Ventilator>().FindAll(
                f => smokeExhaustSystem.Exists(
                    s => s.Id == f.MepSystemId));
            List<Ventilator> supplyAirs = _data.Get<Ventilator>().FindAll(
                f => supplyAirSystem.Exists(
                    s => s.Id == f.MepSystemId));
            List<AirDuct> supplyAirDucts = airDucts.FindAll(
                d => supplyAirSystem.Exists(
                    s => s.Id == d.MepSystemId));
            // Supply terminals are selected by MepSystemType rather than by the ids of the
            // label-matched systems, so they need not belong to supplyAirSystem, whereas exhaust
            // terminals are matched by id.
            List<AirTerminal> supplyAirATs = airTerminals.FindAll(
                a => a.MepSystemType == MEPSystemType.机械加压送风系统);
            List<AirTerminal> smokeATs = airTerminals.FindAll(
                d => smokeExhaustSystem.Exists(
                    s => s.Id == d.MepSystemId));
            // Both terminal sets are narrowed to those lying on outer walls before the height pass
            // and the pairing pass use them.
            List<AirTerminal> outerSupplyAts = GetATOnWall(supplyAirATs, outerWalls);
            List<AirTerminal> outerSmokeAts = GetATOnWall(smokeATs, outerWalls);
            // One result per supply ventilator: only axial, low-pressure centrifugal or
            // medium-pressure centrifugal types comply.
            foreach (Ventilator sa in supplyAirs)
            {
                var ventilatorType = sa.VentilatorType;
                var isTrue = ventilatorType == VentilatorType.轴流风机
                    || ventilatorType == VentilatorType.低压离心风机
                    || ventilatorType == VentilatorType.中压离心风机;
                var descriptions = new Description("机械加压送风风机");
                descriptions.Append(isTrue ? "采用了" : "未采用", "");
                // When the fan complies, the message names its actual type, and a null description
                // becomes an empty string. When it does not comply, the message names the required
                // types.
                descriptions.Append(isTrue ? ventilatorType.ToDescription() ?? "" : "轴流风机或中、低压离心风机", "");
                Component component1 = IssueModelUtils.GetComponent(isTrue
                    ? ComponentResult.符合规范
                    : ComponentResult.不符合规范,
                    sa,
                    descriptions);
                checkResult.AddComponent(new IssueCaseInfo(
                        "2", description1,
                        LegendId.NONE, ViewType.FloorPlan),
                    component1);
            }
            // A supply terminal fails if its Z exceeds, beyond the 0.01 tolerance, either end Z of
            // any duct in its own system. Example: a terminal at Z 3000 and a duct running from
            // 2800 to 3500 fails. If the system has no ducts, isAbove stays true and the terminal
            // complies.
            foreach (AirTerminal supplyAirAT in outerSupplyAts)
            {
                Point3d orient = supplyAirAT.StrLocation.ToPoint3d().Value;
                List<AirDuct> relatedAirDucts = supplyAirDucts.FindAll(
                    d => d.MepSystemId == supplyAirAT.MepSystemId);
                bool isAbove = true;
                foreach (AirDuct ad in relatedAirDucts)
                {
                    Segment3d segment3D = ad.StrLocation.ToSegment3d();
                    double location = orient.Z;
                    double start = segment3D.GetStartPoint().Z;
                    double end = segment3D.GetEndPoint().Z;
                    if (location.IsGreater(start, 0.01) || location.IsGreater(end, 0.01))
                    {
                        isAbove = false;
                        break;
                    }
                }
                var descriptions = new Description("机械加压送风风机送风口");
                descriptions.Append(isAbove ? "设置在了" : "未设置在", "");
                descriptions.Append("机械加压送风系统的下部", "");
                Component component2 = IssueModelUtils.GetComponent(isAbove
                            ? ComponentResult.符合规范
                            : ComponentResult.不符合规范,
                            supplyAirAT,
                            descriptions,
                            relatedAirDucts);
                checkResult.AddComponent(
                    new IssueCaseInfo(
                        "2", description2,
                        LegendId.NONE, ViewType.FloorPlan),
                    component2);
            }
            // Every supply terminal is paired with every exhaust terminal, so n supply and m
            // exhaust terminals yield n×m results, each attached to the exhaust terminal.
            foreach (AirTerminal supplyAt in outerSupplyAts)
            {
                foreach (AirTerminal smokeAt in outerSmokeAts)
                {
                    // The limits are in millimetres: 6000 is 6.0 m and 20000 is 20.0 m, matching
                    // the message text.
                    double verticalMeterLimit = 6000;
                    double horizontalDistanceLimit = 20000;
                    bool isSameSurface = IsOnSameSurface(supplyAt, smokeAt);
                    if (isSameSurface)
                    {
                        double horizontalDistance = GetHorizontalDistance(supplyAt, smokeAt);
                        // A horizontal separation of at least 20000 passes at once with no
                        // vertical check. Anything smaller is judged as a vertical arrangement.
                        // Example: 15000 goes to the else branch.
                        if (horizontalDistance >= horizontalDistanceLimit)
                        {
                            var descriptions = new Description(
                                "两者水平布置且边缘最小垂直距离为"
                                + UnitUtils.Mm2MRound(horizontalDistance, 1, MidpointRounding.AwayFromZero).ToMString()
                                + "，不小于规范要求的20．0m");
                            Component component3 = IssueModelUtils.GetComponent(
                            ComponentResult.符合规范, smokeAt, descriptions);
                            checkResult.AddComponent(
                                new IssueCaseInfo(
                                    "0", description5,
                                    LegendId.NONE, ViewType.FloorPlan),
                                component3);
                        }
                        else
                        {
                            // If the supply terminal is not below, verticalMeter stays 0. The
                            // message then reports 0.0 m and the pair fails.
                            bool isSupplyAirBelowSmokeAirExhaust = SupplyAirIsBelowSmoke(supplyAt, smokeAt, out double verticalMeter);
                            // Both conditions must hold to comply. Example: a 6500 gap with the
                            // supply terminal below passes, while a 5000 gap fails even when it is
                            // below.
                            bool isVerticalMeterLimit = verticalMeter >= verticalMeterLimit;
                            var descriptions = new Description("两者垂直布置,送风风机的风口");
                            descriptions.Append(isSupplyAirBelowSmokeAirExhaust ? "位于" : "没有位于", "");
                            descriptions.Append("排烟风机的出风口下方，", "");
                            descriptions.Append(
                                "两者边缘最小垂直距离为" + UnitUtils.Mm2MRound(verticalMeter, 1, MidpointRounding.AwayFromZero).ToMString(), "");
                            descriptions.Append(isVerticalMeterLimit ? "不小于" : "小于", "");
                            descriptions.Append("规范要求的6．0m", "");
                            Component component4 = IssueModelUtils.GetComponent(isSupplyAirBelowSmokeAirExhaust && isVerticalMeterLimit
                            ? ComponentResult.符合规范
                            : ComponentResult.不符合规范,
                            smokeAt, descriptions);
                            checkResult.AddComponent(
                                new IssueCaseInfo(
                                    "0", description4,
                                    LegendId.NONE, ViewType.FloorPlan),
                                component4);
                        }
                    }
                    else
                    {
                        // Terminals judged not to be on the same face comply with no distance
                        // check.
                        Component component5 = IssueModelUtils.GetComponent(
                            ComponentResult.符合规范, smokeAt,
                            new Description("机械加压送风风机的进风口与排烟风机的出风口没有设在同一面上"));
                        checkResult.AddComponent(
                            new IssueCaseInfo(
                                "0", description3,
                                LegendId.NONE, ViewType.FloorPlan),
                            component5);
                    }
                }
            }
            return new IssueModel(checkResult);
        }

        /// <summary>
        /// 获取墙对象上的风口
        /// </summary>
        /// <param name="airTerminals"></param>
        /// <param name="outWalls"></param>
        /// <returns></returns>
        private List<AirTerminal> GetATOnWall(List<AirTerminal> airTerminals, List<Wall> outWalls)
        {
            // Each terminal's plan point is tested against every outer wall region. There is no
            // break after a match, so a terminal is added once for each wall region that contains
            // it.
            List<AirTerminal> types = new List<AirTerminal>();
            foreach (var d in airTerminals)
            {
                Point2d point2D = d.StrLocation.ToPoint2d().Value;
                foreach (Wall s in outWalls)
                {
                    List<List<ICurve2d>> wall_curves = s.BoundaryLoops.ConvertJsonToBoundaryLoops2d();
                    // Walls without boundary loops cannot contain a point and are skipped.
                    if (!wall_curves.Any())
                    {
                        continue;
                    }
                    // The first loop is taken as the wall's outer contour, with collinear pieces
                    // merged before the surface is built.
                    List<ICurve2d> outerContours = wall_curves.First().MergeCollinearSegments().ToList();
                    BoundarySurface2d surface = new BoundarySurface2d();
                    outerContours.ForEach(c =>
                    {
                        surface.AppendBoundary(c);
                    });
                    // Loops after the first become holes, so a point inside a hole is not counted
                    // as on the wall.
                    for (int i = 1; i < wall_curves.Count; ++i)
                    {
                        var contour = wall_curves[i].MergeCollinearSegments();
                        var hole = new BoundarySurface2d();
                        contour.ForEach(c =>
                        {
                            hole.AppendBoundary(c);
                        });
                        surface.AddHole(hole);
                    }
                    if (point2D.IsPointInsideSurface(surface))
                    {
                        types.Add(d);
                    }
                }
            }
            return types;
        }
        /// <summary>
        /// 是否在同一面上
        /// </summary>
        /// <param name="supplyAirAT"></param>
        /// <param name="smokeAirAT"></param>
        /// <returns></returns>
        private bool IsOnSameSurface(AirTerminal supplyAirAT, AirTerminal smokeAirAT)
        {
            // Two terminals share a face only if their facing vectors match within 1e-6 in every
            // component and their plane offsets differ by at most 100. Opposite facings, such as
            // (1,0,0) and (-1,0,0), never count.
            bool isCoplanarity = false;
            bool isContain = false;
            Point3d normalSupply = supplyAirAT.FacingOrientation.ToPoint3d().Value;
            Point3d normalSmoke = smokeAirAT.FacingOrientation.ToPoint3d().Value;
            Point3d originSupply = supplyAirAT.StrLocation.ToPoint3d().Value;
            Point3d originSmoke = smokeAirAT.StrLocation.ToPoint3d().Value;
            if (normalSupply.X.IsEqual(normalSmoke.X, 1e-6)
                && normalSupply.Y.IsEqual(normalSmoke.Y, 1e-6)
                && normalSupply.Z.IsEqual(normalSmoke.Z, 1e-6))
            {
                isCoplanarity = true;
                // The offset is the dot product of location and facing in X and Y only, and Z is
                // ignored. Example: both terminals face (1,0,0), with the supply at X 5000 and the
                // exhaust at X 5080; then d = 80 ≤ 100, so they share a face.
                double ds = originSupply.X * normalSupply.X + originSupply.Y * normalSupply.Y;
                double dm = originSmoke.X * normalSmoke.X + originSmoke.Y * normalSmoke.Y;
                double d = Math.Abs(ds - dm);
                double l = 100;
                if (d <= l)
                {
                    isContain = true;
                }
            }
            return isCoplanarity && isContain;
        }
        /// <summary>
        /// 供风口是否在排烟口下方
        /// </summary>
        /// <param name="supplyAirAT"></param>
        /// <param name="smokeAirAT"></param>
        /// <param name="minVerticalDistance"></param>
        /// <returns></returns>
        private bool SupplyAirIsBelowSmoke(AirTerminal supplyAirAT, AirTerminal smokeAirAT, out double minVerticalDistance)
        {
            // The comparison uses only the Z extents of the minimum bounding boxes. The supply
            // terminal counts as below only if its top is lower than the exhaust's bottom, and the
            // reported distance is that gap.
            minVerticalDistance = 0;
            bool isBelow = false;
            MinBoundaryBoxItem supplyBoundaryBox = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItem<AirTerminal>(supplyAirAT);
            MinBoundaryBoxItem smokeBoundaryBox = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItem<AirTerminal>(smokeAirAT);
            double supplyBoundaryBoxBottomZ = supplyBoundaryBox.BottomZ;
            double supplyBoundaryBoxTopZ = supplyBoundaryBox.TopZ;
            double smokeBoundaryBoxBottomZ = smokeBoundaryBox.BottomZ;
            double smokeBoundaryBoxTopZ = smokeBoundaryBox.TopZ;
            // Example: supply top 2000 and exhaust bottom 9000 give below = true and a distance of
            // 7000. Overlapping or higher boxes return false with a distance of 0.
            if (supplyBoundaryBoxTopZ.IsLess(smokeBoundaryBoxBottomZ, 1e-6))
            {
                isBelow = true;
                minVerticalDistance = smokeBoundaryBoxBottomZ - supplyBoundaryBoxTopZ;
            }
            return isBelow;
        }

        /// <summary>
        /// 计算两对象水平距离
        /// </summary>
        /// <param name="supplyAirAT"></param>
        /// <param name="smokeAirAT"></param>
        /// <returns></returns>
        double GetHorizontalDistance(AirTerminal supplyAirAT, AirTerminal smokeAirAT)
        {
            // Only the supply terminal's facing decides which box edges are compared, and the
            // exhaust terminal's facing is not read here.
            Point3d normalOrient = supplyAirAT.FacingOrientation.ToPoint3d().Value;
            double distance = 0;
            MinBoundaryBoxItem supplyBoundaryBox = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItem<AirTerminal>(supplyAirAT);
            MinBoundaryBoxItem smokeBoundaryBox = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItem<AirTerminal>(smokeAirAT);
            List<Segment2d> suppliesSegment2d = supplyBoundaryBox.Boundaries;
            List<Segment2d> smokesSegment2d = smokeBoundaryBox.Boundaries;
            // Boxes that IsBoxInserted reports as intersecting return 0, which sends the pair to
            // the vertical branch in Inspect.
            if (MinBoundaryBoxItemUtils.IsBoxInserted(supplyBoundaryBox, smokeBoundaryBox))
            {
                return distance;
            }
            // For a facing along ±X, the kept edges are those with constant Y. These lie parallel
            // to the facing, so the distances between them measure separation along the wall.
            if (normalOrient.X.IsEqual(1, 1e-6)
                || normalOrient.X.IsEqual(-1, 1e-6))
            {
                List<Segment2d> supplySegment2ds = suppliesSegment2d.FindAll(
                    b => b.StartPoint.Y.IsEqual(b.EndPoint.Y, 1e-6));
                List<Segment2d> smokeSegment2ds = smokesSegment2d.FindAll(
                    b => b.StartPoint.Y.IsEqual(b.EndPoint.Y, 1e-6));
                // If either filtered edge list is empty, the value stays double.MaxValue, and
                // Inspect then treats the pair as at least 20 m apart.
                double minDistance = double.MaxValue;
                foreach (Segment2d aBoundary in supplySegment2ds)
                {
                    foreach (Segment2d bBoundary in smokeSegment2ds)
                    {
                        // CurveUtils.GetDistance returns a segment between the two edges, and its
                        // length is taken as their distance. The smallest length over all edge
                        // pairs is kept.
                        Segment2d distanceSeg = CurveUtils.GetDistance(aBoundary, bBoundary);
                        if (distanceSeg.GetLength() < minDistance)
                        {
                            minDistance = distanceSeg.GetLength();
                        }
                    }
                }
                return minDistance;
            }
            // For a facing along ±Y, edges with constant X play the same role as the constant-Y
            // edges in the ±X case.
            if (normalOrient.Y.IsEqual(1, 1e-6)
                || normalOrient.Y.IsEqual(-1, 1e-6))
            {
                List<Segment2d> supplySegment2ds = suppliesSegment2d.FindAll(
                    b => b.StartPoint.X.IsEqual(b.EndPoint.X, 1e-6));
                List<Segment2d> smokeSegment2ds = smokesSegment2d.FindAll(
                    b => b.StartPoint.X.IsEqual(b.EndPoint.X, 1e-6));
                double minDistance = double.MaxValue;
                foreach (Segment2d aBoundary in supplySegment2ds)
                {
                    foreach (Segment2d bBoundary in smokeSegment2ds)
                    {
                        Segment2d distanceSeg = CurveUtils.GetDistance(aBoundary, bBoundary);
                        if (distanceSeg.GetLength() < minDistance)
                        {
                            minDistance = distanceSeg.GetLength();
                        }
                    }
                }
                return minDistance;
            }
            // A facing that is not aligned with the X or Y axis returns 0, so such pairs are
            // always judged by the vertical rule.
            return distance;
        }
    }
}
