/*
 * Checks, for each core-tube region and parking room, that every room inside it has at least one
 * point smoke detector, and that the detectors' protection circles cover the room outline. Inspect
 * builds the room list by name filtering and groups detectors into rooms with
 * CheckFireSensorsInSpaceList. It rates each detector with GetFireSensorUnderRoofSlope and
 * GetFireSensorProtectAreaAndRadius, then hands the rated circles to
 * CheckFireSensorsProtectAreaInSpace. With more than two circles, that method runs
 * GetCirclesIntersectPts and CheckCirclesIntersectPtsSafety, then greedily merges circles with the
 * recursive GetAllIntSurface2dOuterSurface. Findings go into one IssueDic, returned as an
 * IssueModel; model lengths are handled in millimetres, while the rating table works in metres and
 * square metres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using Newtonsoft.Json.Linq;


namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.2.2")]
    public class Check6_2_2 : ClauseInspector
    {
        /// <summary>
        /// 第6.2.2条：探测区域内的每个房间应至少设置1只火灾探测器。
        /// </summary>
        /// <param name="_data">标注对象对应的数据</param>
        /// <param name="_rule">自定义输入参数</param>
        /// <returns>标注内容</returns>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issues = new IssueDic();
            // Only point-type sensors whose detection type is smoke-optical or smoke-ionic are
            // kept, and every later step, including the coverage check, works on this filtered
            // list.
            List<FireSensor> fireSensorList = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.Point && (o.SensorDetectionType == SensorDetectionType.SmokeOptical || o.SensorDetectionType == SensorDetectionType.SmokeIonic));
            List<Roof> roofList = _data.Get<Roof>();
            string[] addFalg = { "电井", "电梯厅", "电梯机房", "楼梯间" };
            string[] removeFalg = { "井", "槽", "梯", "空房间", "架空", "烟道", "平台" };
            List<Space> allRooms = _data.GetRooms();
            List<Space> rightCheckCloseInRooms = new List<Space>();
            rightCheckCloseInRooms.AddRange(allRooms);
            // These rooms are collected before the removal below, so that rooms with exactly these
            // names can be put back after the substring filter.
            List<Space> elevatorInRooms = allRooms.FindAll(o => addFalg.Any(c => o.Name.Equals(c)));
            // Rooms whose name contains any removeFalg substring are dropped. Each exact name in
            // addFalg also contains one of those substrings, so such rooms are removed here and
            // appended exactly once by the next line.
            rightCheckCloseInRooms.RemoveAll(o => removeFalg.Any(c => o.Name.Contains(c)));
            rightCheckCloseInRooms.AddRange(elevatorInRooms);
            List<Space> checkRoomList = new List<Space>();
            // Regions to inspect are core-tube spaces whose name contains the given text, plus
            // every parking room; a room lying in two regions is checked once per region.
            checkRoomList.AddRange(_data.GetSpaces(SpaceCategory.CoreTubeTemp).Where(c => c.Name.Contains("核心筒")));
            checkRoomList.AddRange(_data.GetSpaces(SpaceCategory.ParkingRoom));
            Description description1 = new Description("探测区域内的每个房间应至少设置一只火灾探测器", false);
            Description description2 = new Description("目标探测区域内布置的点型火灾探测器的保护区域不能完全覆盖该探测区域", false);
            foreach (Space region in checkRoomList)
            {
                // 获取检查目标区域内通道吊顶区域
                List<Space> roomList = rightCheckCloseInRooms.FindAll(x => SpaceUtils.IsInSpace(x, region, true));
                // Only rooms with at least one detector become keys, so rooms with none, including
                // rooms whose boundary could not be parsed, fall into the list built on the next
                // line.
                Dictionary<long, List<FireSensor>> roomFiresensorDic = CheckFireSensorsInSpaceList(roomList, fireSensorList);
                List<Space> noFireSensorSpaceList = roomList.FindAll(o => !roomFiresensorDic.Keys.Contains(o.Id));
                foreach (Space noSensorSpace in noFireSensorSpaceList)
                {
                    // One issue is added per room without a detector, grouped under description1.
                    Description description3 = new Description(noSensorSpace.Name + "未设置火灾探测器", false);
                    Component component = IssueModelUtils.GetComponent(noSensorSpace, description3, null, null);
                    issues.AddComponent(new IssueCaseInfo("2", description1, LegendId.AtmosphericLamp, ViewType.Plan), component);
                }

                foreach (KeyValuePair<long, List<FireSensor>> roomFiresensorPair in roomFiresensorDic)
                {
                    // The key was produced from roomList, so this lookup finds the room.
                    Space checkRoom = roomList.Find(o => o.Id == roomFiresensorPair.Key);
                    BoundingBox3d checkRoomBboxBox3d = IDBGeometryUtils.GetBoundingBox(checkRoom);
                    Dictionary<long, Tuple<double, double>> fireSensorProtectAreaAndRadiusDic = new Dictionary<long, Tuple<double, double>>();
                    List<Tuple<Point3d, double>> fireSensorLocAndProtectRadiusTupleList = new List<Tuple<Point3d, double>>();
                    foreach (FireSensor fireSensor in roomFiresensorPair.Value)
                    {
                        Point3d fireSensorLoc = JsonConverter.ToPoint3d(fireSensor.StrLocation).Value;
                        // The slope stays 0 when there are no roofs or no roof lies over the
                        // detector, which places the detector in the lowest slope band (up to 15
                        // degrees).
                        double firesensorUnderRoofSlope = 0;
                        double? _firesensorUnderRoofSlope;
                        // 仅处理天顶面在探测器上方（1500，可设置表头参数）的情况
                        if (roofList.Count != 0 && GetFireSensorUnderRoofSlope(fireSensor, roofList, out _firesensorUnderRoofSlope))
                        {
                            firesensorUnderRoofSlope = _firesensorUnderRoofSlope.Value;
                        }
                        // 获取房间面积、建筑高度（底部至楼板）
                        double checkRoomArea = checkRoom.Area;
                        // Height is measured in millimetres from the bottom of the room's bounding
                        // box up to the detector; a detector at Z 3200 over a room bottom at 200
                        // gives 3000, i.e. 3 m after conversion.
                        double checkRoomHeight = fireSensorLoc.Z - checkRoomBboxBox3d.Min.Z;
                        // 面积（单位：m2） 高度（单位：m） 天顶面斜角30度以上
                        Tuple<double, double> fireSensorProtectAreaAndRadius;
                        // Detectors that match no band get no entry in either collection, so they
                        // draw no circle and take no part in the coverage check.
                        if (GetFireSensorProtectAreaAndRadius(fireSensor.SensorDetectionType, checkRoomArea, checkRoomHeight, firesensorUnderRoofSlope, out fireSensorProtectAreaAndRadius))
                        {
                            fireSensorProtectAreaAndRadiusDic.Add(fireSensor.Id, fireSensorProtectAreaAndRadius);
                            fireSensorLocAndProtectRadiusTupleList.Add(new Tuple<Point3d, double>(fireSensorLoc, fireSensorProtectAreaAndRadius.Item2));
                        }
                    }
                    // 房间中存在未保护区域
                    List<long> errorFireSensorIds;
                    // The whole filtered detector list is passed, but the callee looks detectors
                    // up by the dictionary's Ids, so only this room's rated detectors are used.
                    if (!CheckFireSensorsProtectAreaInSpace(checkRoom, fireSensorList, fireSensorProtectAreaAndRadiusDic, out errorFireSensorIds))
                    {
                        // Only the detectors returned as failing are attached to the issue for
                        // highlighting.
                        List<GraphicElement> errorFireSensorObjs = fireSensorList.FindAll(o => errorFireSensorIds.Contains(o.Id)).ConvertAll(o => o as GraphicElement);
                        IssueAnnotation annotation = new IssueAnnotation();
                        fireSensorLocAndProtectRadiusTupleList.ForEach(o =>
                        {
                            // Each rated detector is drawn as a green circle, with its radius
                            // converted from metres to millimetres to match plan coordinates.
                            annotation.AddIssueCircle(IssueModelUtils.GetIssueCircle(
                                o.Item1,
                                UnitUtils.M2Mm(o.Item2),
                                CircleType.Others,
                                AnnotationColor.Green, 5, null));
                        });
                        Description description3 = new Description(checkRoom.Name + "内布置的点型火灾探测器的保护区域不能完全覆盖该探测区域", false);
                        Component component = IssueModelUtils.GetComponent(checkRoom, description3, errorFireSensorObjs, annotation);
                        issues.AddComponent(new IssueCaseInfo("2", description2, LegendId.AtmosphericLamp, ViewType.Plan), component);
                    }
                }
            }

            return new IssueModel(issues);
        }




        /// <summary>
        /// Finds the slope, in degrees, of a roof above the detector and returns true when one was
        /// found. A roof counts only when the detector's Z lies between the roof's bounding-box top
        /// and its bottom minus heightTolerance, and the detector's position falls inside the first
        /// sorted loop of the roof's bottom surface. When several roofs match, the last one's slope
        /// is kept.
        /// </summary>
        public static bool GetFireSensorUnderRoofSlope(FireSensor fireSensor, List<Roof> roofList, out double? firesensorUnderRoofSlope, double heightTolerance = 1500)
        {
            Point3d fireSensorLoc = JsonConverter.ToPoint3d(fireSensor.StrLocation).Value;
            firesensorUnderRoofSlope = null;
            foreach (Roof roof in roofList)
            {
                BoundingBox3d roofBoundingBox3d = IDBGeometryUtils.GetBoundingBox(roof);
                if (fireSensorLoc.Z > roofBoundingBox3d.Max.Z || fireSensorLoc.Z < roofBoundingBox3d.Min.Z - heightTolerance)
                {
                    continue;
                }
                List<List<Segment3d>> curvesPt3dsDoubleList = CurveUtils.SortSegment3d(new IDBGeometry(roof).GetBottomSurface());
                if (!curvesPt3dsDoubleList.Any())
                {
                    // An empty sorted outline ends the search at once with false, even if an
                    // earlier roof already produced a slope.
                    return false;
                }

                // The start points of the first loop's segments serve as the polygon vertices.
                List<Point3d> roofPolygonPts3d = curvesPt3dsDoubleList.First().Select(x => x.StartPoint).ToList();
                if (CurveUtils.IsPointInPolygon(fireSensorLoc, roofPolygonPts3d))
                {
                    // The slope is taken between the highest and the lowest vertex: the arcsine of
                    // their height difference over their straight-line distance, converted to
                    // degrees. A rise of 3000 over a distance of 6000 gives asin(0.5) = 30
                    // degrees.
                    roofPolygonPts3d = roofPolygonPts3d.OrderByDescending(o => o.Z).ToList();
                    Point3d roofHighestPt = roofPolygonPts3d[0];
                    Point3d roofLastPt = roofPolygonPts3d[roofPolygonPts3d.Count - 1];
                    double distance = roofHighestPt.Distance(roofLastPt);
                    // 天顶面与探测器的夹角
                    firesensorUnderRoofSlope = (Math.Asin((roofHighestPt.Z - roofLastPt.Z) / distance) / Math.PI) * 180d;
                }
            }
            return firesensorUnderRoofSlope.HasValue;
        }



        /// <summary>
        /// Looks up the protection area (m²) and horizontal radius (m) of one sensor from room
        /// area, height and roof slope. Returns false when no band matches, for example a
        /// smoke-optical or ionic sensor in a room over 12 m high, or any other
        /// sensor type.
        /// </summary>
        public static bool GetFireSensorProtectAreaAndRadius(SensorDetectionType fireSensorDetectionType, double spaceArea, double spaceHeight, double roofSlopeAngle, out Tuple<double, double> fireSensorProtectAreaAndRadius)
        {
            fireSensorProtectAreaAndRadius = null;
            // Height arrives in millimetres and is compared in metres; area is compared as given.
            spaceHeight = UnitUtils.Mm2M(spaceHeight);
            switch (fireSensorDetectionType)
            {
                case SensorDetectionType.SmokeOptical:
                    // The upper bounds are inclusive, so an area of exactly 80 at exactly 12 m
                    // still falls in this band. For example, area 50, height 3 m and slope 0 give
                    // (80, 6.7).
                    if (spaceArea <= 80 && spaceHeight <= 12)
                    {
                        // Each area/height band splits by slope into three ranges: up to 15
                        // degrees, over 30 degrees, and the range in between, so exactly 30 takes
                        // the middle value.
                        if (roofSlopeAngle <= 15)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(80, 6.7);
                        }
                        else if (roofSlopeAngle > 30)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(80, 8.0);
                        }
                        else
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(80, 7.2);
                        }
                    }
                    else if (spaceArea > 80 && spaceHeight <= 6)
                    {
                        if (roofSlopeAngle <= 15)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(60, 5.8);
                        }
                        else if (roofSlopeAngle > 30)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(100, 9.0);
                        }
                        else
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(80, 7.2);
                        }
                    }
                    else if (spaceArea > 80 && spaceHeight > 6 && spaceHeight <= 12)
                    {
                        if (roofSlopeAngle <= 15)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(80, 6.7);
                        }
                        else if (roofSlopeAngle > 30)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(120, 9.9);
                        }
                        else
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(100, 8.0);
                        }
                    }
                    // Any height above 12 m, whatever the area, matches no band, so the out value
                    // stays null.
                    break;
                case SensorDetectionType.SmokeIonic:
                    // Ionic sensors jump to the optical case, so both smoke types share the same
                    // bands.
                    goto case SensorDetectionType.SmokeOptical;
                    if (spaceArea <= 30 && spaceHeight <= 8)
                    {
                        if (roofSlopeAngle <= 15)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(30, 4.4);
                        }
                        else if (roofSlopeAngle > 30)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(30, 5.5);
                        }
                        else
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(30, 4.9); ;
                        }
                    }
                    else if (spaceArea > 30 && spaceHeight <= 8)
                    {
                        if (roofSlopeAngle <= 15)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(20, 3.6); ;
                        }
                        else if (roofSlopeAngle > 30)
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(40, 6.3);
                        }
                        else
                        {
                            fireSensorProtectAreaAndRadius = new Tuple<double, double>(30, 4.9);
                        }
                    }
                    break;
                // Any other detection type leaves the result null, so the method returns false.
                default:
                    break;
            }
            return fireSensorProtectAreaAndRadius != null;
        }

        /// <summary>
        /// 火灾探测器感烟部分
        /// </summary>
        /// <param name="checkRoom">待判定空间</param>
        /// <param name="fireSensors">待判定空间中的火灾探测器列表</param>
        /// <param name="fireSensorProtectAreaAndRadiusDic">探测器及其保护面积和半径的字典，第一个是面积，第二个是半径，单位均米</param>
        /// <param name="errorFireSensorIds">未保护易失火房间的探测器Id</param>
        /// <returns></returns>
        public static bool CheckFireSensorsProtectAreaInSpace(Space checkRoom, List<FireSensor> fireSensors, Dictionary<long, Tuple<double, double>> fireSensorProtectAreaAndRadiusDic, out List<long> errorFireSensorIds)
        {
            errorFireSensorIds = new List<long>();
            // 获取待判定空间的边界面
            BoundarySurface2d spaceBoundarySurface2d = BoundarySurface2dUtils.GetSpaceBoundary(checkRoom);
            // The boundary curves are cast to Segment2d and lifted to the storey elevation; this
            // 3D copy is used only by CheckCirclesIntersectPtsSafety.
            List<ICurve2d> spaceBoundCurve2ds = BoundarySurface2dUtils.GetBoundarySurface2dCurves(spaceBoundarySurface2d, false);
            Storey spaceStorey = StoreyUtils.GetStorey(checkRoom);
            List<Segment3d> spaceBoundarySegment3ds = spaceBoundCurve2ds.Select(x => x as Segment2d).Select(x => LineUtils.To3d(x, spaceStorey.Elevation)).ToList();
            // 存放生成的火灾探测器保护范围图元及其探测器
            List<Tuple<long, Point2d, BoundarySurface2d>> fireSensorProtectCircleSurface2dsDic = new List<Tuple<long, Point2d, BoundarySurface2d>>();
            foreach (KeyValuePair<long, Tuple<double, double>> fireSensorProtectPair in fireSensorProtectAreaAndRadiusDic)
            {
                FireSensor fireSensor = fireSensors.Find(o => o.Id == fireSensorProtectPair.Key);
                Point2d fireSensorLoc = JsonConverter.ToPoint2d(fireSensor.StrLocation).Value;
                // 默认并不考虑探测器标高，因此直接取参数Item2值作为保护水平半径
                double fireSensorProtectRadius = fireSensorProtectPair.Value.Item2 * 1000;

                // The circle is turned into a segment-bounded surface so it can be combined and
                // containment-tested like the room surface. Circles failing IsValid are dropped
                // and are neither counted nor reported.
                BoundarySurface2d fireSensorProtectCircleBsurfce2d = IDBGeometryUtils.ConvertCircleIntoSegment2ds(BoundarySurface2dUtils.GetCircle(fireSensorLoc, fireSensorProtectRadius));
                if (BoundarySurface2dUtils.IsValid(fireSensorProtectCircleBsurfce2d))
                {
                    fireSensorProtectCircleSurface2dsDic.Add(new Tuple<long, Point2d, BoundarySurface2d>(fireSensorProtectPair.Key, fireSensorLoc, fireSensorProtectCircleBsurfce2d));
                }
            }
            // With no valid circles none of the branches below runs, the error list stays empty,
            // and the method returns true.
            if (fireSensorProtectCircleSurface2dsDic.Count == 1)
            {
                // 一个探测器的情况
                if (fireSensorProtectCircleSurface2dsDic[0].Item3.Contains(spaceBoundarySurface2d))
                {
                    return true;
                }
                else
                {
                    errorFireSensorIds.Add(fireSensorProtectCircleSurface2dsDic[0].Item1);
                    return false;
                }
            }
            else if (fireSensorProtectCircleSurface2dsDic.Count == 2)
            {
                // 两个探测器的情况
                BoundarySurface2d intOutSurface2d;
                // If GetIntSurface2dOuterSurface cannot combine the two circles, both detectors
                // are reported.
                if (!IDBGeometryUtils.GetIntSurface2dOuterSurface(fireSensorProtectCircleSurface2dsDic[0].Item3, fireSensorProtectCircleSurface2dsDic[1].Item3, out intOutSurface2d))
                {
                    // 有一个非圆形区域的情况
                    errorFireSensorIds.Add(fireSensorProtectCircleSurface2dsDic[0].Item1);
                    errorFireSensorIds.Add(fireSensorProtectCircleSurface2dsDic[1].Item1);
                    return false;
                }
                if (intOutSurface2d.Contains(spaceBoundarySurface2d))
                {
                    // 两个都是圆形区域，且能够包含原始空间的情况
                    return true;
                }
                // The combined surface does not contain the room, so both detectors are reported.
                errorFireSensorIds.Add(fireSensorProtectCircleSurface2dsDic[0].Item1);
                errorFireSensorIds.Add(fireSensorProtectCircleSurface2dsDic[1].Item1);
                return false;
            }
            else if (fireSensorProtectCircleSurface2dsDic.Count > 2)
            {
                // 大于两个探测器的情况
                List<BoundarySurface2d> allFiresensorProtectCircles = new List<BoundarySurface2d>();
                fireSensorProtectCircleSurface2dsDic.ForEach(o => allFiresensorProtectCircles.Add(o.Item3));
                // 补充：判断是否 存在保护圆均不相交的情况
                //      或 存在保护圆相互相交的交点处，存在交点与对应边界面属于同一圆形区域，且交点在圆外的情况
                Dictionary<long, BoundarySurface2d> nonIntCircleIdList;
                List<Tuple<long, long, List<Point2d>>> intCirclePts2dTupleList;
                // The pairwise check runs only when GetCirclesIntersectPts recorded at least one
                // meeting pair or isolated circle. Any detector it flags ends the check here with
                // its list as the result.
                if (GetCirclesIntersectPts(fireSensorProtectCircleSurface2dsDic, out nonIntCircleIdList, out intCirclePts2dTupleList))
                {
                    if (!CheckCirclesIntersectPtsSafety(intCirclePts2dTupleList, nonIntCircleIdList, allFiresensorProtectCircles, spaceBoundarySegment3ds, out errorFireSensorIds))
                    {
                        // 只要有一个不满足，即为错误
                        return false;
                    }
                }
                List<long> mergedIds = new List<long>();
                // 更长的递归函数执行次数
                int loopCount = fireSensorProtectCircleSurface2dsDic.Count;
                List<Tuple<int, BoundarySurface2d, List<long>>> allIntOutSurface2dIdDic = new List<Tuple<int, BoundarySurface2d, List<long>>>();
                if (!GetAllIntSurface2dOuterSurface(fireSensorProtectCircleSurface2dsDic, ref loopCount, ref allIntOutSurface2dIdDic, ref mergedIds))
                {
                    // On failure, the detectors of the first merged group are reported.
                    errorFireSensorIds = allIntOutSurface2dIdDic[0].Item3;
                    // 无法一次性求交，则默认第一个为主要区域
                    return false;
                }
                else
                {
                    // 一次就能够完全求交一次性求交，则只要判断第一个相交区域是否包含待判定空间区域即可
                    if (allIntOutSurface2dIdDic.Count == 1)
                    {
                        if (allIntOutSurface2dIdDic[0].Item2.Contains(spaceBoundarySurface2d))
                        {
                            return true;
                        }
                        else
                        {
                            errorFireSensorIds = allIntOutSurface2dIdDic[0].Item3;
                        }
                    }
                    else
                    {
                        List<long> allRireSensorProtectCircleIds = new List<long>();
                        fireSensorProtectCircleSurface2dsDic.ForEach(o => allRireSensorProtectCircleIds.Add(o.Item1));
                        // With several groups, every detector outside the first group is reported,
                        // so any detector left out of the first group makes the result false.
                        errorFireSensorIds = allRireSensorProtectCircleIds.FindAll(o => !allIntOutSurface2dIdDic[0].Item3.Contains(o));
                    }
                }
            }
            return !errorFireSensorIds.Any();
        }

        /// <summary>
        /// Compares each pair of circles once (i &lt; j) by intersecting their boundary curves. A
        /// meeting pair is stored with its intersection points. A circle that meets neither a later
        /// nor an earlier circle goes into nonIntCircleIdList with its surface. Returns true when
        /// either list received anything.
        /// </summary>
        public static bool GetCirclesIntersectPts(List<Tuple<long, Point2d, BoundarySurface2d>> fireSensorProtectCircleSurface2dsDic, out Dictionary<long, BoundarySurface2d> nonIntCircleIdList, out List<Tuple<long, long, List<Point2d>>> intCirclePts2dTupleList)
        {
            intCirclePts2dTupleList = new List<Tuple<long, long, List<Point2d>>>();
            // 不需要考虑标高对安全距离的影响，因此无需统一标高后再检查
            List<long> fireSensorIdsList = new List<long>();
            fireSensorProtectCircleSurface2dsDic.ForEach(o => fireSensorIdsList.Add(o.Item1));
            List<BoundarySurface2d> allCircleBSurface2dList = new List<BoundarySurface2d>();
            fireSensorProtectCircleSurface2dsDic.ForEach(o => allCircleBSurface2dList.Add(o.Item3));

            nonIntCircleIdList = new Dictionary<long, BoundarySurface2d>();
            List<long> intCircleIdList = new List<long>();

            for (int i = 0; i < fireSensorProtectCircleSurface2dsDic.Count - 1; ++i)
            {
                int failCount = 0;
                List<ICurve2d> curves = BoundarySurface2dUtils.GetBoundarySurface2dCurves(allCircleBSurface2dList[i], false);
                for (int j = i + 1; j < fireSensorProtectCircleSurface2dsDic.Count; ++j)
                {
                    List<ICurve2d> curves1 = BoundarySurface2dUtils.GetBoundarySurface2dCurves(allCircleBSurface2dList[j], false);
                    List<Point2d> intPts2d;
                    if (!CurveUtils.GetCurve2dsIntersetPt2ds(curves, curves1, out intPts2d))
                    {
                        // 如果探测器i与其他探测器保护区均不相交
                        failCount++;

                        // 不存在一个相交的检索中途，探测器i没有与任何探测器相交
                        if ((failCount == fireSensorProtectCircleSurface2dsDic.Count - 1 - i) && !intCircleIdList.Contains(fireSensorIdsList[i]))
                        {
                            nonIntCircleIdList.Add(fireSensorIdsList[i], allCircleBSurface2dList[i]);
                        }

                        // The last circle is never the outer index, so it is added here once all
                        // the others are isolated. With three mutually separate circles, circles 0
                        // and 1 are added by the check above and circle 2 by this line.
                        if (nonIntCircleIdList.Count == (fireSensorProtectCircleSurface2dsDic.Count - 1))
                        {
                            nonIntCircleIdList.Add(fireSensorIdsList[fireSensorProtectCircleSurface2dsDic.Count - 1], allCircleBSurface2dList[fireSensorProtectCircleSurface2dsDic.Count - 1]);
                        }
                        continue;
                    }

                    // Both Ids are marked as intersecting so later outer iterations do not
                    // classify them as isolated.
                    if (!intCircleIdList.Contains(fireSensorIdsList[i]))
                    {
                        intCircleIdList.Add(fireSensorIdsList[i]);
                    }
                    if (!intCircleIdList.Contains(fireSensorIdsList[j]))
                    {
                        intCircleIdList.Add(fireSensorIdsList[j]);
                    }
                    intCirclePts2dTupleList.Add(new Tuple<long, long, List<Point2d>>(fireSensorIdsList[i], fireSensorIdsList[j], intPts2d));
                }
            }
            return nonIntCircleIdList.Count + intCirclePts2dTupleList.Count > 0;
        }

        /// <summary>
        /// Flags detectors whose circles leave gaps: non-intersecting circles are tested against
        /// the room surface, and intersection points are checked for coverage. Returns true when no
        /// detector was flagged.
        /// </summary>
        public static bool CheckCirclesIntersectPtsSafety(List<Tuple<long, long, List<Point2d>>> intCirclePts2dTupleList, Dictionary<long, BoundarySurface2d> nonIntCircleIdList, List<BoundarySurface2d> circleBSurface2dList, List<Segment3d> spaceBoundary, out List<long> errorFireSensorIds)
        {
            errorFireSensorIds = new List<long>();
            if (nonIntCircleIdList.Any())
            {
                // 没有与任何探测器相交的判断，判断是否在待判定空间内
                // 将待判定空间的边界转换为边界面
                BoundarySurface2d spaceBoundSurface2d = new BoundarySurface2d();
                // The 2D room surface is rebuilt from the 3D boundary segments' start and end
                // points.
                spaceBoundary.ForEach(x => spaceBoundSurface2d.AppendBoundary(new Segment2d(Point3dUtils.To2d(x.StartPoint), Point3dUtils.To2d(x.EndPoint))));
                // 如果该探测器与其他探测器均不相交，则需要判断非相交探测器是否包含在了区域内，如果不在则就是错的
                foreach (KeyValuePair<long, BoundarySurface2d> nonIntCiecleIdPair in nonIntCircleIdList)
                {
                    if (spaceBoundSurface2d.Contains(nonIntCiecleIdPair.Value))
                    {
                        errorFireSensorIds.Add(nonIntCiecleIdPair.Key);
                    }
                }
            }
            if (intCirclePts2dTupleList.Any())
            {
                List<Point2d> intCirclePts2dList = new List<Point2d>();
                // Points from all pairs are pooled, so a point shared by several pairs appears
                // more than once.
                intCirclePts2dTupleList.ForEach(o => intCirclePts2dList.AddRange(o.Item3));
                // 先检查所有交点的安全性
                List<Point2d> safetyIntCirclePt2d;
                // Points not returned in safetyIntCirclePt2d are treated as unsafe, and only those
                // are examined further.
                IDBGeometryUtils.CheckPtsInCircles(intCirclePts2dList, circleBSurface2dList, out safetyIntCirclePt2d);
                // 如果存在不安全点
                List<Point2d> notInSafetyIntCircleObj = intCirclePts2dList.FindAll(o => !safetyIntCirclePt2d.Contains(o));
                if (notInSafetyIntCircleObj.Count > 0)
                {
                    // 转变形状
                    List<Point2d> spaceBoundPoints = spaceBoundary.ConvertAll(x => Point3dUtils.To2d(x.StartPoint));
                    foreach (Point2d notInSafetyIntCirclePt2d in notInSafetyIntCircleObj)
                    {
                        // 依次判断每一个交点是否在房间中存在
                        if (CurveUtils.IsPointInPolygon2d(notInSafetyIntCirclePt2d, spaceBoundPoints))
                        {
                            // 依次检查该点所在每一个保护圆
                            foreach (Tuple<long, long, List<Point2d>> intCirclesIdTuple in intCirclePts2dTupleList.FindAll(o => o.Item3.Any(x => Point2dUtils.IsAlmostEqualTo(x, notInSafetyIntCirclePt2d, 1e-6))))
                            {
                                if (!errorFireSensorIds.Contains(intCirclesIdTuple.Item1))
                                {
                                    errorFireSensorIds.Add(intCirclesIdTuple.Item1);
                                }
                                if (!errorFireSensorIds.Contains(intCirclesIdTuple.Item2))
                                {
                                    errorFireSensorIds.Add(intCirclesIdTuple.Item2);
                                }
                            }
                        }
                    }
                }
            }
            return !errorFireSensorIds.Any();
        }

        /// <summary>
        /// Greedily merges circles around the first one in the list. The others are sorted by
        /// centre distance to it and merged in that order, each success growing the running
        /// surface. The group (loopCount, surface, merged Ids) is appended to
        /// allIntOutSurface2dIdDic. Circles that could not be merged are passed to a recursive
        /// call, where the first of them becomes the new anchor.
        /// </summary>
        public static bool GetAllIntSurface2dOuterSurface(List<Tuple<long, Point2d, BoundarySurface2d>> fireSensorProtectCirclesTupleList, ref int loopCount, ref List<Tuple<int, BoundarySurface2d, List<long>>> allIntOutSurface2dIdDic, ref List<long> mergedIds)
        {
            loopCount--;    // 先减一次，后面图元合并完成后，拿到的边界面是第一个减一次合并后的结果
            // 构造以第一个探测器为中心，距离顺序的图元交并列表，并将Id和边界面放入列表，方便后面递归使用
            List<KeyValuePair<double, long>> orderFiresensorDic = new List<KeyValuePair<double, long>>();
            // Index 0 is the anchor, so distances are taken only from index 1 onward.
            for (int i = 1; i < fireSensorProtectCirclesTupleList.Count; ++i)
            {
                double distance = fireSensorProtectCirclesTupleList[i].Item2.Distance(fireSensorProtectCirclesTupleList[0].Item2);
                orderFiresensorDic.Add(new KeyValuePair<double, long>(distance, fireSensorProtectCirclesTupleList[i].Item1));
            }
            List<KeyValuePair<double, long>> tmpOrderFiresensorDic = orderFiresensorDic.OrderBy(o => o.Key).ToList();
            List<long> tmpMergeFireSensorIds = new List<long>();
            BoundarySurface2d tmpIntOutSurface2d = fireSensorProtectCirclesTupleList[0].Item3;
            mergedIds.Add(fireSensorProtectCirclesTupleList[0].Item1);
            tmpMergeFireSensorIds.Add(fireSensorProtectCirclesTupleList[0].Item1);
            List<Tuple<long, Point2d, BoundarySurface2d>> failedProtectCircles = new List<Tuple<long, Point2d, BoundarySurface2d>>();
            // Example: anchor A with B at 3 m, C at 5 m and D at 9 m. If B and C merge and D does
            // not, the group [A, B, C] is stored and the single failure ends the call with true.
            foreach (long orderFireSensorId in tmpOrderFiresensorDic.Select(o => o.Value))
            {
                Tuple<long, Point2d, BoundarySurface2d> orderProtectCircleTuple = fireSensorProtectCirclesTupleList.Find(o => o.Item1 == orderFireSensorId);
                BoundarySurface2d orderProtectCircleBoundarySurface2d = orderProtectCircleTuple.Item3;
                BoundarySurface2d newIntersectedSurface2d;
                // A failed merge leaves the running surface unchanged, so later, farther circles
                // are still tried against it.
                if (!IDBGeometryUtils.GetIntSurface2dOuterSurface(tmpIntOutSurface2d, orderProtectCircleBoundarySurface2d, out newIntersectedSurface2d))
                {
                    // 无法求交的情况，存储
                    failedProtectCircles.Add(orderProtectCircleTuple);
                    continue;
                }
                else
                {
                    tmpIntOutSurface2d = newIntersectedSurface2d;
                    mergedIds.Add(orderFireSensorId);
                    tmpMergeFireSensorIds.Add(orderFireSensorId);
                }
            }
            // 添加结果
            allIntOutSurface2dIdDic.Add(new Tuple<int, BoundarySurface2d, List<long>>(loopCount, tmpIntOutSurface2d, tmpMergeFireSensorIds));

            // With at most one failure, no further call is made, and a single leftover circle is
            // placed in no group.
            if (failedProtectCircles.Count <= 1)
            {
                // 表示一次性求交完成
                return true;
            }
            // The call also ends with true when every other circle failed on the pass where
            // loopCount reached 0.
            if (failedProtectCircles.Count == orderFiresensorDic.Count && loopCount == 0)
            {
                return true;
            }
            else if (GetAllIntSurface2dOuterSurface(failedProtectCircles, ref loopCount, ref allIntOutSurface2dIdDic, ref mergedIds))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns detectors to rooms by a point-in-polygon test on the room outline plus equal
        /// StoreyId, and returns only rooms with at least one detector, keyed by room Id. A
        /// detector inside overlapping outlines is listed under each of those rooms.
        /// </summary>
        public static Dictionary<long, List<FireSensor>> CheckFireSensorsInSpaceList(List<Space> checkRoomList, List<FireSensor> fireSensorList)
        {
            Dictionary<long, List<FireSensor>> roomFiresensorDic = new Dictionary<long, List<FireSensor>>();
            foreach (Space checkRoom in checkRoomList)
            {
                List<Segment3d> checkroomSeg3ds;
                List<Point3d> checkroomloopPts;
                List<List<ICurve3d>> checkroomBoundary = JsonConverter.ConvertJsonToBoundaryLoops3d(checkRoom.BoundaryLoops);
                List<List<Segment3d>> checkRoomBoundaryLoop = new List<List<Segment3d>>();
                // Rooms whose boundary loops cannot be parsed are skipped, so the caller treats
                // them as having no detector.
                if (!CurveUtils.ParseBoundLine(checkroomBoundary, out checkRoomBoundaryLoop))
                {
                    continue;
                }
                checkroomSeg3ds = new List<Segment3d>();
                checkRoomBoundaryLoop.ForEach(o => checkroomSeg3ds.AddRange(o));
                checkroomloopPts = new List<Point3d>();
                // The start points of the segments of all loops are joined into one vertex list
                // that serves as the polygon.
                checkroomSeg3ds.ForEach(o => checkroomloopPts.Add(o.StartPoint));
                List<FireSensor> fireSensorInCheckRoom = new List<FireSensor>();
                foreach (FireSensor fireSensor in fireSensorList)
                {
                    // The storey check keeps out detectors from other floors that share the same
                    // plan position.
                    if (CurveUtils.IsPointInPolygon(JsonConverter.ToPoint3d(fireSensor.StrLocation).Value, checkroomloopPts) && fireSensor.StoreyId == checkRoom.StoreyId)
                    {
                        fireSensorInCheckRoom.Add(fireSensor);
                    }
                }
                if (fireSensorInCheckRoom.Any())
                {
                    roomFiresensorDic.Add(checkRoom.Id, fireSensorInCheckRoom);
                }
            }
            return roomFiresensorDic;
        }
    }
}
