/*
 * Checks ramp entrances against four rules, each in its own pass over the same ramp list: clear
 * width against walls and columns, maximum longitudinal slope, gentle slope segments at both ends
 * when the slope exceeds 10%, and the inner turning radius of curved ramps serving small vehicles.
 * Every pass finds the largest vehicle type among the parking spaces a ramp serves and gets the
 * matching limit from ParkingUtils. Each failure becomes a Component in one shared IssueDic, filed
 * under that rule's case description, and the dictionary is wrapped in an IssueModel at the end.
 * With no ramps, null is returned and nothing else is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// 4.2.10.
    /// </summary>
    [ClauseIndexAttribute(Number = "JGJ 100-2015-4.2.10")]
    public class Check4_2_10 : ClauseInspector
    {
        /// <inheritdoc />
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueData = new IssueDic();

            //// 获取所有的坡道式出入口（非车库出入口）
            List<RampEntrance> ramps = _data.Get<RampEntrance>();
            // With no ramp entrances none of the four checks can apply, so null is returned rather
            // than an empty model.
            if (ramps.Any() == false)
            {
                return null;
            }

            // Parking spaces are loaded once and reused by every pass to find the largest vehicle
            // type each ramp serves.
            List<Parking> spaces = _data.Get<Parking>();

            // 坡道式出入口最小净宽
            Description descMinWidth = new Description("坡道式出入口最小净宽不符合表4.2.10-1的规定", false);
            // Tolerance in millimetres: a clear width fails only when it is at most the limit
            // minus 20, e.g. with a limit of 4000 a width of 3985 passes and 3980 fails.
            double epsilon = 20; // 程序精度问题，要检查手动放入的坡道，应设置一个小的阈值

            List<Column> columns = _data.Get<Column>();
            List<Wall> walls = _data.Get<Wall>();
            // Columns and walls are merged into one list so each ramp is tested against every
            // vertical element in a single loop.
            List<GraphicElement> elements = new List<GraphicElement>();
            elements.AddRange(columns);
            elements.AddRange(walls);
            foreach (RampEntrance entrance in ramps)
            {
                // Ramps whose width cannot be obtained are left out of the width check.
                if (ParkingUtils.GetRampEntranceWidth(entrance, out double entranceWidth))
                {
                    // Collects the walls and columns that break the limit, so they can be attached
                    // to this ramp's component.
                    List<GraphicElement> invaildElements = new List<GraphicElement>();

                    // 比较与本次坡道内会停的车的最大车型
                    ParkingSpaceType maxVehicleSize = ParkingUtils.GetMaxVehicleSize(spaces, entrance);

                    // 所有向坡道方向的墙柱都需检查，故这里也应找到往坡道方向的坡道所有的类型
                    bool isOneWay = ParkingUtils.IsOneWayRampEntrance(entrance.EntranceType, maxVehicleSize, entranceWidth);

                    // 获取最大最小净宽
                    double minClearWidthLimit;
                    List<ICurve3d> curves = new List<ICurve3d>();
                    // Straight ramps use the straight-ramp limit and only their straight part;
                    // every other type uses the curved limit and joins any straight part with the
                    // curved splines broken into segments, giving one list of curves for the
                    // clearance test.
                    if (entrance.EntranceType == RampEntranceType.Straight)
                    {
                        minClearWidthLimit = ParkingUtils.GetMinClearWidthStraight(maxVehicleSize, isOneWay);
                        curves.AddRange(ParkingUtils.GetRampStraightPart(entrance));
                    }
                    else
                    {
                        minClearWidthLimit = ParkingUtils.GetMinClearWidthCurved(maxVehicleSize, isOneWay);
                        List<ICurve3d> crvs = ParkingUtils.GetRampStraightPart(entrance);
                        if (crvs.Any())
                        {
                            curves.AddRange(crvs);
                        }

                        List<HermiteSpline> hs = ParkingUtils.GetRampCurvedPart(entrance);
                        if (hs.Any())
                        {
                            curves.AddRange(ParkingUtils.BreakIntoSegments(hs));
                        }
                    }

                    // 过滤，从全部墙柱中过滤出与坡道相交的图件，添加净宽注释
                    IssueAnnotation widthIssue = new IssueAnnotation();
                    // rampWidth starts at the nominal width and drops to the smallest failing
                    // clear width, e.g. an entrance of 5000 with failures at 3900 and 3600 reports
                    // 3600.
                    double rampWidth = entranceWidth;
                    foreach (GraphicElement vertical in elements)
                    {
                        // A null segment means this element gave no clear-width measurement for
                        // the ramp; only non-null segments at or below the tolerated limit are
                        // annotated.
                        Segment3d seg = ParkingUtils.GetRampClearWidth(curves, entranceWidth, vertical, out double clearWidth);

                        // 与柱墙相交
                        if (seg != null && !(clearWidth > minClearWidthLimit - epsilon))
                        {
                            IssueSegment issue = IssueModelUtils.GetIssueSegment(seg, "坡道式出入口最小净宽 = " + UnitUtils.Mm2MRoundString(clearWidth));

                            widthIssue.AddIssueSegment(issue);
                            invaildElements.Add(vertical);

                            rampWidth = Math.Min(rampWidth, clearWidth);
                        }
                    }

                    // 如果问题注释存在，说明该出入口最小净宽不满足要求
                    if (widthIssue.IsVaild())
                    {
                        // The ramp type text depends on both the entrance type and one-way status,
                        // the same inputs used to choose the limit above.
                        string rampTypeStr = ParkingUtils.GetRampTypeString(entrance.EntranceType, isOneWay);

                        Description widthDesc = new Description(rampTypeStr + "坡道最小净宽为" + UnitUtils.Mm2MRoundString(rampWidth) + "，小于表4.2.10-1的规定" + UnitUtils.Mm2MString(minClearWidthLimit), false);

                        // The failing walls and columns go into the component together with the
                        // width annotation.
                        Component widthCompo = IssueModelUtils.GetComponent(entrance, widthDesc, invaildElements, widthIssue);
                        issueData.AddComponent(new IssueCaseInfo("0", descMinWidth), widthCompo);
                    }
                }
            }

            // 最大纵向坡度
            Description broken = new Description("坡道的最大纵向坡度不符合表4.2.10-2的规定", false);
            foreach (RampEntrance entrance in ramps)
            {
                // Ramps without a measurable width are also skipped in the slope pass.
                if (ParkingUtils.GetRampEntranceWidth(entrance, out double entranceWidth))
                {
                    // 所有向坡道方向的墙柱都需检查，故这里也应找到往坡道方向的坡道所有的类型
                    ParkingSpaceType maxVehicleSize = ParkingUtils.GetMaxVehicleSize(spaces, entrance);

                    // 最大纵坡限制
                    double slope = ParkingUtils.ComputeMaxSlope(entrance, out List<Point3d> compPts, out Point3d slopePoint, out Vector3d slopeDir);

                    // The limit depends on the ramp and the largest vehicle type; the test is
                    // strict, so a slope equal to the limit passes.
                    double slopeLimit = ParkingUtils.GetSlopeLimit(entrance, maxVehicleSize);

                    // 最大纵坡超限
                    if (slope > slopeLimit)
                    {
                        bool isOneWay = ParkingUtils.IsOneWayRampEntrance(entrance.EntranceType, maxVehicleSize, entranceWidth);

                        // 打断线位置偏移
                        if (entrance.EntranceType == RampEntranceType.Straight)
                        {
                            // For straight ramps all marker points are moved sideways by half the
                            // ramp width, perpendicular in plan to the line from the first to the
                            // last point; compPts must hold at least one point here, since First
                            // and Last throw on an empty list.
                            Vector3d dir = new Vector3d(compPts.First(), compPts.Last());
                            Vector3d offsetVec = dir.Crossed(-Vector3d.BasisZ);
                            offsetVec.Normalize();
                            for (int i = 0; i < compPts.Count; i++)
                            {
                                compPts[i] = compPts[i].Translated(offsetVec * entranceWidth / 2);
                            }

                            // The slope marker point gets the same offset so it stays in line with
                            // the moved points.
                            slopePoint.Translate(offsetVec * entranceWidth / 2);
                        }

                        string rampType = "曲线坡道";
                        if (entrance.EntranceType == RampEntranceType.Straight)
                        {
                            rampType = "直线坡道";
                        }

                        IssueAnnotation maxSlope = new IssueAnnotation();
                        maxSlope.AddIssueSlope(IssueModelUtils.GetIssueSlope(compPts, slopePoint, slopeDir, slope));

                        // The slope is rounded to four decimals only for the message; the
                        // comparison above used the unrounded value.
                        Description maxSlopeDesc = new Description(string.Format("{0}的最大纵向坡度为{1}，大于表4.2.10-2的规定{2}", rampType, UnitUtils.RoundAwayFromZero(slope, 4), slopeLimit), false);

                        // No elements are attached here, only the slope annotation.
                        Component maxSlopeCompo = IssueModelUtils.GetComponent(entrance, maxSlopeDesc, null, maxSlope);
                        issueData.AddComponent(new IssueCaseInfo("0", broken), maxSlopeCompo);
                    }
                }
            }

            // 上下端设缓坡
            foreach (RampEntrance entrance in ramps)
            {
                // dis is keyed by slope index; the values for a steep slope's two neighbours are
                // checked against 3600 below.
                List<double> slopeList = ParkingUtils.GetRampSlopeList(entrance, out Dictionary<int, double> dis);

                // Ramps with no slopes, or none above 10%, need no gentle end segments.
                if (slopeList .Any() == false || slopeList.Max() <= 0.1)
                {
                    continue;
                }

                int count = slopeList.Count;

                // Ramps with fewer than four slope values are skipped.
                if (count < 4)
                {
                    continue;
                }

                // 找到两端缓坡
                List<double> endList = ParkingUtils.FindEndSlope(slopeList);

                // The end check runs only when FindEndSlope returns exactly two values, used as
                // the first and last end slopes.
                if (endList.Count == 2)
                {
                    double first = endList.First();
                    double last = endList.Last();
                    Description break1 = new Description("当坡道纵向坡度大于10%时", true);
                    // Index 0 is never visited and the middle index count / 2 is skipped, e.g.
                    // with count 6 the indices checked are 1, 2, 4 and 5.
                    for (int i = 1; i < count; ++i)
                    {
                        if (i == count / 2)
                        {
                            continue;
                        }

                        // Slopes are rounded to four decimals before being compared; those below
                        // 10% are ignored.
                        double cur = UnitUtils.RoundAwayFromZero(slopeList[i], 4);
                        if (cur < 0.1)
                        {
                            continue;
                        }

                        double half = cur / 2;
                        int pre = i == 0 ? count - 1 : i - 1;
                        // At the last index the next neighbour wraps round to index 0.
                        int next = i == count - 1 ? 0 : i + 1;
                        Description break3 = new Description(string.Format("当坡道的纵向坡度为{0}时", cur), true);

                        // If the current slope equals an end slope, the ramp is reported as
                        // lacking gentle segments at both ends and the neighbour checks are
                        // skipped.
                        if (first == cur || last == cur)
                        {
                            break1.Append("上下端未均设置缓坡坡段");
                            break3.Append("上下端未均设置缓坡坡段");
                        }
                        else
                        {
                            double preDown = UnitUtils.RoundAwayFromZero(slopeList[pre], 4);
                            double nextUp = UnitUtils.RoundAwayFromZero(slopeList[next], 4);

                            // A steep slope is checked further only when at least one neighbour
                            // equals an end slope.
                            if (endList.Contains(preDown) == false && endList.Contains(nextUp) == false)
                            {
                                continue;
                            }

                            // Both end slopes must lie within 0.001 of half the current slope,
                            // e.g. a slope of 0.15 needs both ends between 0.074 and 0.076.
                            if (Math.Abs(first - half) > 0.001 || Math.Abs(last - half) > 0.001)
                            {
                                break1.Append("缓坡坡度未设置成坡道坡度的1/2");
                                break3.Append(string.Format("缓坡坡度分别为{0}、{1}，坡道坡度的1/2为{2}，不符合规范要求", first, last, half));
                            }

                            // 过渡弧线长度
                            double dis1 = UnitUtils.RoundAwayFromZero(dis[pre], 0);
                            double dis2 = UnitUtils.RoundAwayFromZero(dis[next], 0);
                            // Both neighbouring lengths, rounded to whole millimetres, must be at
                            // least 3600.
                            if (dis1 < 3600 || dis2 < 3600)
                            {
                                break1.Append("直线缓坡段的水平长度小于3．6m");
                                break3.Append("直线缓坡段的水平长度分别为" + UnitUtils.Mm2MString(dis1) + "、" + UnitUtils.Mm2MString(dis2) + "，小于3.6m");
                            }
                        }

                        // Only the first failing slope of a ramp is reported; break ends the scan
                        // once its component is added.
                        if (break3.IsValid())
                        {
                            Component compo = IssueModelUtils.GetComponent(entrance, break3);
                            issueData.AddComponent(new IssueCaseInfo("0", break1), compo);
                            break;
                        }
                    }
                }
            }

            // 转弯内半径
            Description circle = new Description("微型车和小型车的坡道转弯处的最小环形车道内半径（r0）小于表4．2．10-3 的规定", false);
            foreach (RampEntrance entrance in ramps)
            {
                // Ramps without a curved part are skipped.
                List<HermiteSpline> spls = ParkingUtils.GetRampCurvedPart(entrance);

                if (spls.Any() == false)
                {
                    continue;
                }
                ParkingSpaceType maxVehicleSize = ParkingUtils.GetMaxVehicleSize(spaces, entrance);

                // Vehicle types are compared by enum order; any type ordered after 小型车 skips the
                // radius check.
                if (maxVehicleSize > ParkingSpaceType.小型车)
                {
                    continue;
                }

                // 如果为首尾合并而成，需要查两段弯道
                int i = 0;
                // Splines are paired from both ends inward, first with last, second with
                // second-to-last; with an odd count the middle spline is never paired, and a
                // single spline gives no pair.
                int j = spls.Count - 1;
                double pos = 0.5;
                Description descR = new Description("微型车和小型车的坡道", true);

                while (i < j)
                {
                    HermiteSpline spl1 = spls[i++];
                    HermiteSpline spl2 = spls[j--];

                    spl1.ComputeSlope(pos);
                    spl2.ComputeSlope(pos);

                    HermiteSpline hs1 = spl1;
                    HermiteSpline hs2 = spl2;

                    // 计算转角
                    double angle1 = hs1.ComputeTurningAngle();
                    double angle2 = hs2.ComputeTurningAngle();

                    // 半径限制
                    double lenR = ParkingUtils.GetMinRadiusOfRamp(angle1);

                    // 通过规范转化平均半径
                    double lenA = hs1.ComputeLength2d() / angle1;
                    double lenB = hs2.ComputeLength2d() / angle2;
                    // Each radius estimate is the plan length divided by the turning angle in
                    // radians; the larger gets weight 0.25 and the smaller 0.75, e.g. 8000 and
                    // 6000 give 6500 mm, reported as 6.5 m.
                    double averageR = UnitUtils.Mm2MRound(Math.Max(lenA, lenB) * 0.25 + Math.Min(lenA, lenB) * 0.75, 1);

                    // The limit comes from angle1 alone and is compared in metres; the first
                    // failing pair ends the loop.
                    if (averageR < UnitUtils.Mm2M(lenR))
                    {
                        double angle = UnitUtils.RoundAwayFromZero(angle1 / Math.PI * 180, 1);
                        descR.Append(string.Format("转角为{0}°，转弯处的最小环形车道内半径（r0）为{1}，小于表4.2.10-3的规定{2}", angle, UnitUtils.ToMString(averageR), UnitUtils.Mm2MString(lenR)));
                        break;
                    }
                }

                if (descR.IsValid())
                {
                    Component compo = IssueModelUtils.GetComponent(entrance, descR);
                    // Unlike the other cases, this one carries a double legend and the ramp design
                    // view.
                    issueData.AddComponent(new IssueCaseInfo("0", circle, LegendId.LegendDouble, ViewType.RampDesign), compo);
                }
            }

            // An IssueModel is returned even when no component was added.
            return new IssueModel(issueData);
        }
    }
}
