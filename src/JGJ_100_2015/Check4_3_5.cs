/*
 * Checks circular traffic lanes on storeys whose largest vehicle is a small car against a 3.0 m
 * inner radius. Parking-space corners and the bottom vertices of walls and columns are gathered by
 * storey into one map of obstacle points. Each lane whose centerline is an arc sweeping more than
 * 120° with a radius of at least 3000 is then scanned. Every obstacle point on its storey that
 * lies between the arc and its center, more than 3010 mm from the center, is drawn as a segment
 * from the center to the point. Each lane with such points adds one component to a shared issue
 * case "0", attached to the default building info.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.3.5")]
    public class Check4_3_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //距离判定的偏差值（mm）
            const double radiusOffset = 10;

            IssueDic issueDic = new IssueDic();

            List<TrafficLane> trafficLaneList = _data.Get<TrafficLane>();
            if (!trafficLaneList.Any())
            {
                return null;
            }

            List<Parking> parkingList = _data.Get<Parking>();

            List<Wall> wallList = _data.Get<Wall>();
            List<Column> columnList = _data.Get<Column>();
            List<GraphicElement> barrierList = new List<GraphicElement>();
            barrierList.AddRange(wallList);
            barrierList.AddRange(columnList);

            Dictionary<long, List<Point2d>> barrierDictionary = new Dictionary<long, List<Point2d>>();

            //获取车位的四个顶点
            foreach (Parking parking in parkingList)
            {
                // Parkings without a storey are left out, since the map is keyed by storey id.
                if (parking.StoreyId.HasValue)
                {
                    //车位中心点
                    Point2d parkingCenter = JsonConverter.ToPoint2d(parking.Center).Value;
                    //车位方向向量
                    Vector2d parkingDir = JsonConverter.ToVector2d(parking.Direction).Value;
                    //车位宽度方向向量
                    Vector2d widthDir = parkingDir.Rotated(0.5 * Math.PI);
                    //车位宽度
                    double parkingWidth = parking.Width;
                    //车位长度
                    double parkingLength = parking.Length;
                    List<Point2d> points = new List<Point2d>();
                    //构造车位四个角的坐标
                    points.Add(parkingCenter.Translated(widthDir * parkingWidth / 2 + parkingDir * parkingLength / 2));
                    points.Add(parkingCenter.Translated(widthDir * parkingWidth / 2 - parkingDir * parkingLength / 2));
                    points.Add(parkingCenter.Translated(widthDir * (-parkingWidth) / 2 + parkingDir * parkingLength / 2));
                    points.Add(parkingCenter.Translated(widthDir * (-parkingWidth) / 2 - parkingDir * parkingLength / 2));
                    //将车位角点集添加至障碍物字典中
                    barrierDictionary.AddToDict(parking.StoreyId.Value, points);
                }
            }

            //将墙柱碰撞检测对象的顶点转换为字典对象
            //遍历所有障碍物信息集合
            foreach (GraphicElement barrier in barrierList)
            {
                if (barrier.StoreyId.HasValue)
                {
                    //创建几何图形封装对象
                    IDBGeometry barrierGeometry = new IDBGeometry(barrier);

                    if (barrierGeometry.IsVaild)
                    {
                        //获取障碍物底部面域的端点列表
                        List<Point2d> ptList = barrierGeometry.GetBottomSurface(1e-6).Select(x => x.StartPoint.To2d()).ToList();

                        //将所有障碍物按楼层添加到障碍物字典中
                        barrierDictionary.AddToDict(barrier.StoreyId.Value, ptList);
                    }
                }
            }

            //遍历所有通车道信息
            foreach (TrafficLane trafficLane in trafficLaneList)
            {
                //获取通车道所属的楼层数据信息
                Storey storey = StoreyUtils.GetStorey(trafficLane.StoreyId);
                // Lanes on an unknown storey are skipped; from here on StoreyId is known to have a
                // value.
                if (storey == null)
                {
                    continue;
                }

                //当障碍物字典包含通车道所属楼层时
                if (barrierDictionary.ContainsKey(trafficLane.StoreyId.Value))
                {
                    //获取障碍物顶点列表
                    List<Point2d> ptList = barrierDictionary[trafficLane.StoreyId.Value];

                    //判断障碍物顶点列表是否为空
                    if (ptList.Any())
                    {
                        //将通车道中心线反序列化为曲线对象
                        ICurve2d trafficCurve = JsonConverter.ConvertJTokenToCurve2d((JToken)JsonConvert.DeserializeObject(trafficLane.Centerline));

                        //当通车道为圆弧时
                        if (trafficCurve != null && trafficCurve is Arc2d && ParkingUtils.GetMaxVehicleSize(parkingList, trafficLane.StoreyId) <= VehicleSize.SmallCar)
                        {
                            Arc2d trafficArc = trafficCurve as Arc2d;

                            //圆弧的圆心角大于120°
                            if (trafficArc.GetCentralAngle() > 2.0943951023931953)
                            {
                                Point2d center = trafficArc.GetCenterPoint();
                                double radius = trafficArc.GetRadius();

                                // Arcs with a radius below 3000 are not examined here at all; only
                                // arcs of 3000 or more have their obstacle points scanned.
                                if (!(radius < 3000))
                                {
                                    List<Segment3d> issueSegment3d = new List<Segment3d>();

                                    double elevation = storey.Elevation;
                                    Extrema2dPoint2Curve calculation = new Extrema2dPoint2Curve(trafficCurve);

                                    // Starts at Double.MinValue, but it is only read after at
                                    // least one point has been recorded, so a real distance has
                                    // replaced it by then.
                                    double maxDisBarrierToCenter = Double.MinValue;
                                    foreach (Point2d barrierPoint in ptList)
                                    {
                                        calculation.Perform(barrierPoint);
                                        // With no extremum there is no distance to the curve, so
                                        // the point is ignored.
                                        if (calculation.NbExt() == 0)
                                        {
                                            continue;
                                        }

                                        //障碍物顶点距离圆心大于半径时跳过
                                        double dis = barrierPoint.Distance(center);
                                        if (dis > radius)
                                        {
                                            continue;
                                        }

                                        //障碍物顶点的距离 + 障碍物顶点到通车道的距离须等于半径
                                        if (Math.Abs((dis + calculation.Distance(0)) - radius) > 1e-6)
                                        {
                                            continue;
                                        }

                                        if (dis < 3000)
                                        {
                                            continue;
                                        }

                                        // Example: a point 3005 from the center is skipped as
                                        // within the offset, while one at 3500 is recorded.
                                        if (dis <= (3000 + radiusOffset))
                                        {
                                            continue;
                                        }

                                        maxDisBarrierToCenter = Math.Max(maxDisBarrierToCenter, dis);

                                        // Both ends are placed at the storey elevation so the
                                        // segment can be shown in 3D.
                                        issueSegment3d.Add(new Segment3d(center.To3d(elevation), barrierPoint.To3d(elevation)));
                                    }

                                    if (issueSegment3d.Any())
                                    {
                                        Description desc = new Description("微型车和小型车的环形通车道最小内半径小于3.0m");
                                        // The reported figure is the largest recorded center
                                        // distance, passed through UnitUtils.Mm2MRound with two
                                        // decimals.
                                        Description subdesc = new Description(string.Format("微型车和小型车的环形通车道存在障碍物，障碍物顶点至圆心的距离为{0}，导致转弯半径小于3m", UnitUtils.Mm2MRound(maxDisBarrierToCenter, 2)));
                                        IssueAnnotation annotation = new IssueAnnotation();
                                        //显示点与圆心的直线距离
                                        issueSegment3d.ForEach(x => annotation.AddIssueSegment(IssueModelUtils.GetIssueSegment(x, "构件顶点与圆心距离 = " + UnitUtils.Mm2MRoundString(x.GetLength(), 2) + " > 3.5m")));

                                        // The component is attached to the default building info
                                        // rather than to the lane, and the annotation segments
                                        // carry the location.
                                        Component c = IssueModelUtils.GetComponent(BuildingInfoUtils.GetDefaultBuildingInfo(_data), subdesc, annotation: annotation);

                                        issueDic.AddComponent(new IssueCaseInfo("0", desc), c);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
