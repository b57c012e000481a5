/*
 * Checks two clearances around the pump foundations in every water-supply room that has a fire
 * control room or fire pump room on the same storey. The side-passage check measures, for each
 * foundation, the nearest other foundation or wall on both sides along one room axis. An issue is
 * raised when both sides are too narrow. The main-passage check casts rays from every foundation
 * corner along the other room axis to the room boundary. The shortest ray across all foundations
 * is compared once per room against 1.2 m. Foundation bounding boxes are computed once up front
 * and shared by both checks and both helpers.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;
using SpaceCategory = FENBEVO.IDBModel.DataDefinition.SpaceCategory;
using System;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-5.5.2")]
    public class Check5_5_2 : ClauseInspector
    {
        /// <summary>
        /// Slack added to the side-passage threshold and to the reach of the wall-probing rays in
        /// CheckWallSpacing.
        /// </summary>
        private const double offset = 500;//传入的构建边界偏移

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            const double minMainPassageWidth = 1.2;//主要通道宽度宽度
            var issues = new IssueDic();
            #region  检测前准备工作
            //所有水泵基础的信息
            var foundationInfos = _data.Get<PumpFoundation>();
            // Missing foundations, fire rooms or water-supply rooms each make the whole inspection
            // return null instead of an empty issue model.
            if (!foundationInfos.Any()) return null;
            //消防泵房和消防控制室
            var fireControlRooms = new List<Space>();
            fireControlRooms.AddRange(_data.GetSpaces(SpaceCategory.FireControlRoom, SpaceCategory.FirePumpRoom));
            if (!fireControlRooms.Any()) return null;
            //给排水间的房间
            var waterSupplyRooms = _data.GetSpaces(SpaceCategory.WaterSupply);
            if (!waterSupplyRooms.Any()) return null;
            //存储数据间的包含关系
            var spaceToWallMap = CheckUtils.GetSpaceToWallDic();
            //墙体信息
            var wallInfos = _data.Get<Wall>().ToDictionary(x => x.Id, x => x);
            //泵基础信息字段，基础编号和对应的外接包围框的信息，避免重复计算
            var detailFoundation = foundationInfos.ToDictionary(x => x.Id, x => x.GetOMBB());
            //问题部位一
            var descWallSpacing = new Description("水泵机组一侧的通道宽度不满足要求");
            //问题部位二
            var descFireWaterWallSpacing = new Description("消防水泵房的主要通道宽度小于1.2m");
            #endregion

            #region 检测每一个给排水间
            foreach (var room in waterSupplyRooms)
            {
                //如果此给排水房间不存在水泵机组，则不进行下一步计算
                if (!spaceToWallMap.ContainsKey(room.Id)) continue;
                //获取此给排水间同一层的消防泵房或消防控制室
                var fireControlRoom = fireControlRooms.FirstOrDefault(x => StoreyUtils.IsSameStorey(x, room));
                if (fireControlRoom == null) continue;
                //获取此给排水间中的基础信息，没有则不进行下一步计算
                var subFoundations = foundationInfos.FindAll(x => x.IsInSpace(room,true));
                if (!subFoundations.Any()) continue;
                //获取给排水间的边界
                var polyline = room.GetSpaceBoundary();
                var boundary = polyline.GetVertices().ComputeOMBB();
                var firePolyline = fireControlRoom.GetSpaceBoundary();
                var fireBoundary = firePolyline.GetVertices().ComputeOMBB();
                // subDir joins the centers of the fire room's box and this room's box. The room
                // axis with the larger absolute projection onto it becomes normalIndex, the
                // direction facing the fire room. The other axis becomes guidelineUVAxis, along
                // which side passages are measured. For example, with the fire room due west and U
                // along x, U is the normal and V the side direction.
                var subDir = new Vector2d(fireBoundary.Center,boundary.Center);
                var normalIndex = Math.Abs(subDir.Dot(boundary.UAxis)) > Math.Abs(subDir.Dot(boundary.VAxis)) ? boundary.UAxis:boundary.VAxis;
                //单位化泵与水泵房的处于房间的UVAxis方向
                normalIndex.Normalize();
                var guidelineUVAxis = Math.Abs(subDir.Dot(boundary.UAxis)) > Math.Abs(subDir.Dot(boundary.VAxis)) ? boundary.VAxis : boundary.UAxis;
                guidelineUVAxis.Normalize();
                //获取房间中的所有墙的信息
                var subWallInfos =
                    spaceToWallMap[room.Id].Select(x => wallInfos[x])
                        .ToList();
                //墙体底面信息
                var wallDetailInfos = subWallInfos.ToDictionary(x => x.Id, x => new IDBGeometry(x).GetBottomSurface());
                //房间z坐标
                var roomZ = room.StrLocation.ToPoint3d().Value.Z;
                //层信息
                var storey = room.GetStorey();
                var wallAndFoundations = new List<GraphicElement>();
                wallAndFoundations.AddRange(subWallInfos);
                wallAndFoundations.AddRange(subFoundations);
                var minDistance = double.MaxValue;
                //消防水泵房主要通道的最小宽度对应的线段
                Segment3d smallestGuideline = null;
                foreach (var foundation in subFoundations)
                {
                    #region 水泵机组一侧的通道
                    //此基础对应的包围框
                    var box1 = detailFoundation[foundation.Id];
                    // Side-passage threshold is twice the foundation box's VLength, rounded. For
                    // example, VLength 800 gives 1600, so the test below flags when both sides
                    // measure under 2100.
                    double distanceX = UnitUtils.RoundAwayFromZero(box1.VLength * 2, 0);
                    // k1 holds the nearest clearance on the +guidelineUVAxis side and k2 on the −
                    // side. Both helpers lower the same pair, so the result is the minimum over
                    // other foundations and walls. A side with no hit keeps double.MaxValue.
                    double k1 = double.MaxValue;
                    double k2 = double.MaxValue;
                    Segment3d seg1 = null, seg2 = null;
                    //基础与基础的间距
                    CheckFoundationSpacing(detailFoundation, subFoundations, guidelineUVAxis, roomZ, foundation,
                        box1, ref k1, ref seg1, ref k2, ref seg2);
                    //基础与墙体的间距
                    CheckWallSpacing(guidelineUVAxis, subWallInfos, wallDetailInfos, roomZ, box1, distanceX, ref k1, ref seg1, ref k2, ref seg2);
                    double value1 = UnitUtils.RoundAwayFromZero(k1, 0);
                    double value2 = UnitUtils.RoundAwayFromZero(k2, 0);
                    // Both sides must be narrow to raise an issue. In that case each value came
                    // from a found segment, so seg1 and seg2 are set.
                    if (value1 < distanceX + offset && value2 < distanceX + offset)
                    {
                        var issue = new IssueAnnotation();
                        issue.AddIssueSegment(IssueModelUtils.GetIssueSegment(seg1, string.Format("水泵一侧通道宽度 = {0}", UnitUtils.Mm2MString(value1))));
                        issue.AddIssueSegment(IssueModelUtils.GetIssueSegment(seg2, string.Format("水泵一侧通道宽度 = {0}", UnitUtils.Mm2MString(value2))));
                        var hintContext = new Description(string.Format("位于{0}层的{1}水泵机组一侧的通道不满足宽度要求", storey.StoreyName, room.Name));
                        var component = IssueModelUtils.GetComponent(foundation, hintContext, wallAndFoundations, issue);
                        issues.AddComponent(new IssueCaseInfo("2", descWallSpacing), component);
                    }
                    #endregion

                    #region 消防水泵房的主要通道

                    //此基础采用外接多边形的边框对象，将不规则多边形的计算问题转换为计算两个边的最小距离的问题
                    var boxInfo = box1.GetVertices().ToList(); //包围框的四个顶点坐标
                    //检测线沿法向的平移量
                    var translatedMatrix = normalIndex * -boundary.ULength * 2;
                    //求交工具
                    var intCurve = new Geom2dIntCurve();
                    foreach (var point in boxInfo)
                    {
                        var translatedPoint = point.Translated(translatedMatrix);
                        Segment2d envelope =new Segment2d(translatedPoint, point.Translated(normalIndex * boundary.ULength * 2));
                        for (int i = 0; i < polyline.NbCurves(); i++)
                        {
                            var curve = polyline.Curve(i);
                            intCurve.Perform(curve, envelope);
                            // Only the first intersection point per boundary curve is used.
                            if (intCurve.NbPoints() == 0) continue;
                            var intPoint = intCurve.Point(0);
                            var guideline1 = new Vector2d(intPoint, point);
                            var guideline2 = new Vector2d(intPoint, fireBoundary.Center);
                            // Keeps only crossings where the corner and the fire room's center lie
                            // in the same direction along the normal, i.e. the boundary edge
                            // facing away from the fire room. Worked example: the fire center is
                            // at x = -10, the room spans 0..10 and the corner is at 5. At the
                            // crossing at 0 the product is (+5)(-10) < 0, so it is rejected. At
                            // the crossing at 10 it is (-5)(-20) > 0, so it is kept, giving
                            // distance 5.
                            if(guideline1.Dot(normalIndex) * guideline2.Dot(normalIndex) >0)
                            {
                                var dis = intPoint.Distance(point);
                                // minDistance and smallestGuideline span all foundations in the
                                // room, giving a single main-passage result per room.
                                if (dis< minDistance)
                                {
                                    minDistance = dis;
                                    smallestGuideline = new Segment2d(intPoint, point).To3d(roomZ);
                                }
                            }
                        }
                    }
                    
                    #endregion

                }

                // Converts to metres with 3 decimals. For example, 1196 becomes 1.196 < 1.2, and
                // an issue is drawn along smallestGuideline. When no crossing was found,
                // minDistance remains double.MaxValue.
                var smallestValue = UnitUtils.Mm2MRound(minDistance, 3);
                if (smallestValue < minMainPassageWidth)
                {
                    var issue = new IssueAnnotation();
                    issue.AddIssueSegment(IssueModelUtils.GetIssueSegment(smallestGuideline, string.Format("消防水泵房的主要通道宽度 = {0}",UnitUtils.ToMString(smallestValue))));
                    var hintContext = new Description(string.Format("位于{0}层的{1}的主要通道宽度为{2}，小于1.2m",storey.StoreyName,room.Name,UnitUtils.ToMString(smallestValue)));
                    var component = IssueModelUtils.GetComponent(room, hintContext, wallAndFoundations, issue);
                    issues.AddComponent(new IssueCaseInfo("2", descFireWaterWallSpacing, LegendId.Legend2), component);
                }
            }
            #endregion
            return new IssueModel(issues);
        }

        #region private method   

        /// <summary>
        /// 检测和墙体之间的间距
        /// </summary>
        private static void CheckWallSpacing(Vector2d subDir, List<Wall> walls,
            Dictionary<long, List<Segment3d>> wallInfo,
            double z, MinBoundingBox2d box1, double width, ref double d1, ref Segment3d seg1, ref double d2, ref Segment3d seg2)
        {
            // For each wall, two rays are cast from every corner of the foundation box, along
            // +subDir and −subDir, each of length width + offset. They are intersected with every
            // edge of the wall's bottom outline. A nearer hit lowers d1 for the + ray or d2 for
            // the − ray, together with its segment at height z. Walls beyond the rays' reach leave
            // the minima unchanged.
            Geom2dIntCurve geom2DIntCurve = new Geom2dIntCurve();
            foreach (var wall in walls)
            {
                //墙体底面轮廓线
                var geo = wallInfo[wall.Id];
                foreach (var point in box1.GetVertices())
                {
                    var guideline1 = new Segment2d(point, point.Translated(subDir * (width + offset))); //法线垂线与基础的一侧的变
                    var guideline2 = new Segment2d(point, point.Translated(subDir * -(width + offset))); //法线垂线与基础的另一侧的变
                    foreach (var item2 in geo)
                    {
                        geom2DIntCurve.Perform(guideline1, item2.To2d());
                        if (geom2DIntCurve.NbPoints() > 0)
                        {
                            //有交点
                            var intPoint = geom2DIntCurve.Point(0);
                            var dis = intPoint.Distance(point); //求交点的长度
                            if (dis < d1)
                            {
                                d1 = dis;
                                seg1 = new Segment2d(point, intPoint).To3d(z);
                            }
                        }
                        geom2DIntCurve.Perform(guideline2, item2.To2d());
                        if (geom2DIntCurve.NbPoints() > 0)
                        {
                            //有交点
                            var intPoint = geom2DIntCurve.Point(0);
                            var dis = intPoint.Distance(point); //求交点的长度
                            if (dis < d2)
                            {
                                d2 = dis;
                                seg2 = new Segment2d(point, intPoint).To3d(z);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 检测和其他水泵机组的间距
        /// </summary>
        private static void CheckFoundationSpacing(Dictionary<long, MinBoundingBox2d> foundationInfo,
            List<PumpFoundation> foundations, Vector2d subDir, double z, PumpFoundation f1, MinBoundingBox2d box1, ref double d1,ref Segment3d seg1, ref double d2, ref Segment3d seg2)
        {
            // For each other foundation, the side is chosen per corner by the sign of the
            // projection of corner→other center onto subDir. Positive updates d1, zero or negative
            // updates d2, matching the ray directions in CheckWallSpacing. The distance is the
            // segment box2.GetMinSeg returns for that corner and direction; a null result is
            // skipped.
            foreach (var f2 in foundations)
            {
                // Skips the foundation itself so it is never measured against its own box.
                if (f1.Id == f2.Id) continue;
                //单独的水泵信息
                var box2 = foundationInfo[f2.Id];
                foreach (var point in box1.GetVertices())
                {
                    var dir = new Vector2d(point, box2.Center);
                    //相对方向
                    var relativeDir = dir.Dot(subDir);
                    //计算点到多边形的距离
                    var resSeg = box2.GetMinSeg(point, subDir);
                    if (resSeg == null) continue;
                    if (relativeDir > 0)
                    {
                        if (resSeg.GetLength() < d1)
                        {
                            seg1 = resSeg.To3d(z);
                            d1 = resSeg.GetLength();
                        }
                    }
                    else
                    {
                        if (resSeg.GetLength() < d2)
                        {
                            seg2 = resSeg.To3d(z);
                            d2 = resSeg.GetLength();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
