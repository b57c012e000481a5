/*
 * Static helpers for code checks that read model elements from the shared `_data` store. They
 * cover four jobs: testing whether an element lies in a room, collecting exterior windows and
 * curtain walls, measuring railing clearance above slabs or roofs, and the 2D geometry behind
 * distance checks. For those checks, `GetMinDistanceInvalidCurveofSegment` and
 * `GetMinDistanceInvalidCurveofPoint` pass results through `UpdateDictionary`, `GetInvalidCurve`
 * and `GetMinDistanceSegmentofPoint`. The path segments they test against come from
 * `GetAllMinPaths`, and `RemoveRedundantPairs` merges the duplicate results afterwards.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 提供供规范检查使用的一些公共方法
    /// 该类方法及属性全为静态，可直接使用
    /// </summary>
    public partial class CheckUtils : GlobalDataFilter
    {
        #region 
        /// <summary>
        /// 判断图形元素是否属于功能房
        /// </summary>
        /// <param name="element"></param>
        /// <param name="unit">功能房间</param>
        /// <returns></returns>
        public static bool IsBelongUnit(GraphicElement element,Space unit)
        {
            // The stored location is only a fallback; a non-null bounding box replaces it with the
            // box centre, and with neither the element counts as outside.
            Point3d? center = JsonConverter.ToPoint3d(element.StrLocation);

            //使用包围盒计算中心点
            var box = IDBGeometryUtils.GetBoundingBox(element);
            if (box != null)
            {
                center = box.Center;
            }

            if (center == null)
            {
                return false;
            }

            // A room with no boundary loops can contain nothing, so it returns false before any
            // geometry work.
            var cells = JsonConverter.ConvertJsonToBoundaryLoops3d(unit.BoundaryLoops);

            if (!cells.Any())
            {
                return false;
            }

            // The segments of every loop are flattened into one list, and its start points form
            // the polygon tested below. Non-segment curves in a loop are dropped by `OfType`.
            var spaceSegs = cells.Select(x => x.OfType<Segment3d>().ToList()).ToList();
            List<Segment3d> targetLoop = new List<Segment3d>();
            spaceSegs.ForEach(x => targetLoop.AddRange(x));

            CurveUtils.GetOutsideLoop(spaceSegs);//将所有空间的线合并，求得一个大的洞口

            if (CurveUtils.IsPointInPolygon(center.Value, targetLoop.Select(x => x.StartPoint).ToList()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获得外窗数据（主要用来计算窗墙比）
        /// </summary>
        /// <param name="includeStaircase">是否包含楼梯外窗</param>
        /// <returns></returns>
        public static List<GraphicElement> GetOutsideWindowandCurtainWall( bool includeStaircase = false)
        {
            // A window that `IsOutside` accepts goes straight into the result. Every other window
            // and every curtain wall is instead matched against rooms on its storey, and kept or
            // dropped by the room filter at the end.
            List<GraphicElement> result = new List<GraphicElement>();

            var windows = _data.Get<Window>();
            var curtainWalls = _data.Get<CurtainWall>();
            var eles = new List<GraphicElement>();
            eles.AddRange(windows);
            eles.AddRange(curtainWalls);

            var allRooms = _data.GetRooms();

            // Maps an element id to the rooms whose 2D boundary lies within 300 of the element on
            // the same storey. The filter at the end reads only entries with exactly one such
            // room.
            Dictionary<long, List<Space>> elementDic = new Dictionary<long, List<Space>>();

            //按房间
            foreach (var ele in eles)
            {
                //判断外窗
                if (ele is Window window && IsOutside(window))
                {
                    result.Add(ele);
                    continue;
                }

                //判断是否为楼梯外窗
                {
                    elementDic[ele.Id] = new List<Space>();
                    foreach (var room in allRooms)
                    {
                        //同一楼层 
                        if (StoreyUtils.IsSameStorey(room, ele))
                        {
                            //构件中点为选取的边界内
                            var cells = JsonConverter.ConvertJsonToBoundaryLoops2d(room.BoundaryLoops);
                            if (cells.Any() && BesideBoundaryLoop2d(cells, ele, 300d))
                            {
                                elementDic[ele.Id].Add(room);
                            }
                        }
                    }
                }
            }

            // Keeps an element only when it borders a single room. The room must be an industry
            // storey, or its staircase status must equal `includeStaircase`. With the default
            // false, a lone non-staircase room passes and a lone staircase does not; with true,
            // only staircases or industry storeys pass.
            var shifts = eles.FindAll(x => elementDic.TryGetValue(x.Id, out var ret) &&
             ret.Count == 1 && (includeStaircase == ret[0].Is(SpaceCategory.Staircase) || ret[0].Is(SpaceCategory.IndustryStorey)));
            result.AddRange(shifts);

            return result;
        }

        /// <summary>
        /// 获得栏杆对应的扶手
        /// </summary>
        /// <param name="railing">栏杆</param>
        /// <param name="handrailList">扶手列表</param>
        /// <returns>栏杆对应的扶手</returns>
        public static Handrail GetHandrail(Railing railing, List<Handrail> handrailList)
        {
            // `Find` yields null when no handrail has this railing's id as `HostId`.
            if(handrailList == null) return null;
            return handrailList.Find(x => x.HostId == railing.Id);
        }
        /// <summary>
        /// 得到栏杆附近的参考（板、屋顶）
        /// </summary>
        public static List<GraphicElement> GetRailingReference()
        {
            List<Slab> allSlabs = _data.Get<Slab>();
            List<Roof> allRoofs = _data.Get<Roof>();
            // `Union` merges slabs and roofs into one element list and drops repeated entries.
            return allSlabs.Select(s => (GraphicElement)s).Union(allRoofs.Select(s => (GraphicElement)s)).ToList();
        }
        /// <summary>
        /// 计算栏杆的净高（栏杆杆件表面到屋面板或楼板上表面的垂直距离）
        /// </summary>
        /// <param name="railing">图元</param>
        /// <param name="railingReferenceList">栏杆参考图元列表（板、屋顶）</param>
        /// <param name="handrail">扶手</param>
        /// <returns>栏杆的净高（栏杆杆件表面到屋面板或楼板上表面的垂直距离）</returns>
        public static double GetRailingClearance(GraphicElement railing, List<GraphicElement> railingReferenceList, Handrail handrail =null)
        {
            double clearance = 0;
            // The top of the handrail, if one is given, serves as the top of the railing; without
            // a box for it the clearance is 0.
            var railBox = IDBGeometryUtils.GetBoundingBox(handrail ?? railing);
            if (railBox == null)
            {
                return clearance;
            }
            double railZmax = railBox.Max.Z;
            List<GraphicElement> railingReferenceListInSameStory = new List<GraphicElement>();//同楼层或在下方的屋面板或楼板图元
            var firstStorey = StoreyUtils.GetFirstStorey();
            foreach (var ele in railingReferenceList)
            {
                long? storyId = railing.StoreyId;
                // Off the first storey, a slab is matched against the storey below the railing. A
                // floor slab carries the storey beneath the railing's own storey, so it would fail
                // the same-storey test otherwise.
                if (ele is Slab && StoreyUtils.IsOnStorey(railing, firstStorey) == false)
                {
                    //楼板之上的栏杆参考图元需要加上楼板所在的层（楼板在楼层自己上，找不到自己所在的楼层）
                    //处理同层检测时认为楼板存在于上一层
                    var belowStorey = StoreyUtils.GetBelowStorey(railing);
                    if (belowStorey != null)
                    {
                        storyId = belowStorey.Id;
                    }
                }
                if (ele.StoreyId == storyId)
                {
                    railingReferenceListInSameStory.Add(ele);
                }
            }
            // Among nearby references (`DistanceRatio` below 1), this takes the highest box top
            // that does not rise above the railing top. References above it, or without a box,
            // count as 0. Example: railing top 4.1 with slab tops 3.0 and 5.0 gives 3.0, so the
            // clearance is 1.1.
            double min = railingReferenceListInSameStory.Where(x => IDBGeometryUtils.DistanceRatio(railing, x) < 1).Max(x =>
            {
                var matBox = IDBGeometryUtils.GetBoundingBox(x);
                if (matBox != null)
                {
                    double maxZ = matBox.Max.Z;
                    if (maxZ <= railZmax)
                    {
                        return maxZ;
                    }
                }
                return 0;
            });
            clearance = railZmax - min;
            return clearance;
        }

        /// <summary>
        /// 获取两个空间的共享边界
        /// </summary>
        /// <returns></returns>
        public static List<ICurve2d> GetSharedBoundaries(Space space1,Space space2)
        {
            List<ICurve2d> result = new List<ICurve2d>();
            // Spaces on different storeys share nothing, so an empty list comes back without any
            // boundary work.
            if (StoreyUtils.IsSameStorey(space1, space2) == false)
            {
                return result;
            }

            var surface = BoundarySurface2dUtils.GetSpaceBoundary(space1);
            var compare_surface = BoundarySurface2dUtils.GetSpaceBoundary(space2);
            var trimCurves = BoundarySurface2dUtils.GetBoundarySurface2dCurves(surface, true);
            var compareCurves = BoundarySurface2dUtils.GetBoundarySurface2dCurves(compare_surface, true);
            // Both spaces' trimmed boundary curves are compared; `CurveUtils` finds the pieces
            // they have in common.
            result = CurveUtils.GetSharedBoundaries(trimCurves, compareCurves);
            return result;
        }

        #endregion
        #region CheckErrorRus
        /// <summary>
        /// Casts up to three probe segments from `seg`: near its start, from its midpoint and near
        /// its end. Each uses `angle` and `distLimit`. It returns true only when some probe reaches
        /// an invalid curve and the shortest hit distance passes the `LessThan` check against
        /// `distLimit`.
        /// </summary>
        public static bool GetMinDistanceInvalidCurveofSegment(Segment2d seg,
            List<ICurve2d> allCurves, double angle, double distLimit, List<Segment2d> allPaths, out Tuple<ICurve2d, Segment2d> minCurve_Seg)
        {
            minCurve_Seg = null;

            // Keyed by hit distance, so two probes with an identical distance keep only the later
            // one.
            Dictionary<double, Tuple<ICurve2d, Segment2d>> distDic = new Dictionary<double, Tuple<ICurve2d, Segment2d>>();

            //查找一条线的3个点：起点、中点、终点
            //     ＊  ＊  ＊
            //   ＊
            //  ＊
            //*起始点
            //  *结束点
            //  ＊
            //   ＊
            // ＊   ＊   ＊

            double length = seg.GetLength();
            // Unit direction from start to end. The start and end probes shift along it by `Mm2M`
            // of the segment length, inward from each end.
            Vector2d dir = new Vector2d(seg.StartPoint, seg.EndPoint);
            dir.Normalize();
            //起点偏移
            var gap_seg = CurveUtils.GetSegmentFromCurve(seg, seg.StartPoint.Translated(dir * UnitUtils.Mm2M(length)), angle, distLimit);

            UpdateDictionary(gap_seg, allCurves, allPaths, distDic);

            //中点
            var mid_seg = CurveUtils.GetSegmentFromCurve(seg, seg.StartPoint.Mid(seg.EndPoint), angle, distLimit);

            UpdateDictionary(mid_seg, allCurves, allPaths, distDic);

            //终点前偏移
            var end_seg = CurveUtils.GetSegmentFromCurve(seg, seg.EndPoint.Translated(dir * -UnitUtils.Mm2M(length)), angle, distLimit);

            UpdateDictionary(end_seg, allCurves, allPaths, distDic);
            // With no hits, min stays 0 and `minCurve_Seg` stays null, so the method returns
            // false.
            double min = 0;
            if (distDic.Any())
            {
                min = distDic.Keys.Min();

                minCurve_Seg = distDic[min];
            }
            return (minCurve_Seg != null && CheckDimension(min, distLimit, RelationOption.LessThan, 3));
        }

        /// <summary>
        /// 更新字典
        /// </summary>
        public static void UpdateDictionary(
            Segment2d seg, List<ICurve2d> allCurves, List<Segment2d> allPaths, Dictionary<double, Tuple<ICurve2d, Segment2d>> distDic)
        {
            //检测线段和其他边界最小距离
            double minDist;
            // `minDist` is the distance from the probe start to the nearest crossing curve.
            var invalidCurve = GetInvalidCurve(seg, allCurves, out minDist);
            if (invalidCurve != null)
            {
                //检测投影点
                if (CurveUtils.CrossWithSegment2ds(seg, allPaths))
                {
                    // Cuts the probe back to the hit point. A probe of length 2 with `minDist` 0.5
                    // interpolates at 0.25, ending exactly at the crossing.
                    distDic[minDist] = new Tuple<ICurve2d, Segment2d>(invalidCurve,
                        new Segment2d(seg.StartPoint, seg.StartPoint.Interpolate(seg.EndPoint, minDist / seg.GetLength())));
                }

            }
        }

        ///<summary>
        ///查询对角线最小距离的边界
        /// </summary>
        /// <param name="pt">和对角线相交的点</param>
        /// <param name="allCurves">边界线集合</param>
        ///<param name="distLimit">距离阈值</param>
        /// <param name="allPaths">泛化路径集合</param>
        /// <param name="minCurve_pt">查询结果</param>
        public static bool GetMinDistanceInvalidCurveofPoint(Point2d pt,
            List<ICurve2d> allCurves, double distLimit, List<Segment2d> allPaths, out Tuple<ICurve2d, Segment2d> minCurve_pt)
        {
            minCurve_pt = null;

            Dictionary<double, Tuple<ICurve2d, Segment2d>> distDic = new Dictionary<double, Tuple<ICurve2d, Segment2d>>();
            // Each curve gets the segment from `pt` to its nearest point within the limit. It is
            // kept only if it crosses a path, and the shortest such segment wins.
            foreach (var curve in allCurves)
            {
                var dis_seg = GetMinDistanceSegmentofPoint(pt, curve, distLimit);
                if (dis_seg != null && CurveUtils.CrossWithSegment2ds(dis_seg, allPaths))
                {
                    var dis = dis_seg.GetLength();
                    distDic[dis] = new Tuple<ICurve2d, Segment2d>(curve, dis_seg);
                }
            }
            if (distDic.Any())
            {
                // Equal distances share one key, so the last curve stored at that length is the
                // one kept.
                minCurve_pt = distDic[distDic.Keys.Min()];
            }
            return minCurve_pt != null;
        }

        /// <summary>
        /// 查找点到线的最小距离
        /// </summary>
        public static Segment2d GetMinDistanceSegmentofPoint(Point2d pt, ICurve2d curve, double distLimit)
        {
            // Finds the nearest point on the curve to `pt`; a point lying on the curve within 1e-6
            // yields null.
            Extrema2dPoint2Curve minDistanceTool = new Extrema2dPoint2Curve(curve);
            minDistanceTool.Perform(pt);
            if (minDistanceTool.OnCurve(1e-6))//在线上
            {
                return null;
            }
            Point2d? inPoint;//最近点
            double dist;
            // If the tool finds no extremum, the closer of the two curve endpoints is used
            // instead.
            if (minDistanceTool.NbExt() > 0)
            {
                dist = minDistanceTool.Distance(0);
                inPoint = minDistanceTool.Point(0);
            }
            else
            {
                inPoint = curve.GetStartPoint();
                if (curve.GetEndPoint().Distance(pt) < inPoint.Value.Distance(pt))
                {
                    inPoint = curve.GetEndPoint();
                }
                dist = inPoint.Value.Distance(pt);
            }
            // A segment from `pt` to the nearest point is returned only when that distance passes
            // the `LessThan` check against `distLimit`.
            if (CheckDimension(dist, distLimit, RelationOption.LessThan, 3) && inPoint != null)
            {
                return new Segment2d(pt, inPoint.Value);
            }
            return null;

        }
        /// <summary>
        /// 获得端点受限的轮廓
        /// </summary>
        /// <param name="seg">端点受限的线</param>
        /// <param name="allCurves">所有轮廓</param>
        /// <param name="distance">轮廓距离</param>
        /// <returns></returns>
        public static ICurve2d GetInvalidCurve(Segment2d seg, List<ICurve2d> allCurves, out double distance)
        {
            // Stays `double.MaxValue` when no curve qualifies, and the method then returns null.
            distance = double.MaxValue;
            Geom2dIntCurve intTool = new Geom2dIntCurve();
            Dictionary<double, ICurve2d> distDic = new Dictionary<double, ICurve2d>();
            foreach (var oneCurve in allCurves)
            {
                //查找线的交点
                intTool.Perform(seg, oneCurve);
                // Curves that overlap the segment (`NbCurves` above 0) are skipped. So is the
                // first intersection point when it coincides with the segment start within 1e-6,
                // so a curve touching only at the start is not counted.
                if (intTool.NbCurves() <= 0)
                {
                    int nums = intTool.NbPoints();
                    if (nums != 0)
                    {
                        //起始点相交
                        var point = intTool.Point(0);
                        if (!Point2dUtils.IsAlmostEqualTo(point, seg.StartPoint, 1e-6))
                        {
                            var dis = point.Distance(seg.StartPoint);//交点到起始点的距离大于阈值
                            distDic[dis] = oneCurve;
                        }
                    }

                }
            }
            if (distDic.Any())
            {
                // The nearest crossing from the segment start wins; curves at equal distance
                // overwrite each other.
                distance = distDic.Keys.Min();

                return distDic[distance];
            }
            return null;
        }

        /// <summary>
        /// 移除相同的结果
        /// </summary>
        public static void RemoveRedundantPairs(List<InvalidPair> invalidPairs)
        {
            for (int i = 0; i < invalidPairs.Count; i++)
            {
                InvalidPair curPair = invalidPairs[i];
                //根据校验思路每个问题都有两次结果，两个结果中只取尺寸小的作为最终结果
                int j = 0;
                // Compares `curPair` with every other entry. On a match, the entry with the
                // shorter `DimensionSegment` goes to slot i and slot j is removed. j is not
                // advanced after a removal because the next entry shifts into j.
                while (j < invalidPairs.Count)
                {
                    if (i == j)//自身之间的比较跳过
                    {
                        j++;
                        continue;
                    }
                    InvalidPair comparePair = invalidPairs[j];
                    if (curPair.Equals(comparePair))
                    {
                        if (curPair.DimensionSegment.GetLength() > comparePair.DimensionSegment.GetLength())
                        {
                            // Only the stored entry changes here; `curPair` keeps the old
                            // reference for the remaining comparisons in this pass.
                            invalidPairs[i] = invalidPairs[j];
                        }
                        invalidPairs.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
            }

        }

        /// <summary>
        /// 根据顶点集获得路径
        /// </summary>
        /// <param name="surface">平面</param>
        /// <param name="relatedPoints">点集</param>
        /// <returns></returns>
        public static List<Segment2d> GetAllMinPaths(BoundarySurface2d surface, List<Point2d> relatedPoints)
        {
            List<Segment2d> result = new List<Segment2d>();
            Geom2dMinDistanceTool minDistanceTool = new Geom2dMinDistanceTool(surface, 1e-6);
            // Queries each unordered point pair once, so 4 points give 6 queries. Every path the
            // tool returns for a pair is added, and no deduplication is done.
            for (int i = 0; i < relatedPoints.Count - 1; i++)
            {
                for (int j = i + 1; j < relatedPoints.Count; j++)
                {
                    var fPoint = relatedPoints[i];
                    var oPoint = relatedPoints[j];
                    minDistanceTool.Perform(fPoint, oPoint);
                    if (minDistanceTool.NbPaths() != 0)
                    {
                        for (int k = 0; k < minDistanceTool.NbPaths(); k++)
                        {
                            result.Add(minDistanceTool.Path(k));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 按宿主ID对图元分组
        /// </summary>
        public static Dictionary<long, List<T>> GetObjectHostIdDictionary<T>(IEnumerable<T> objList)
            where T : GraphicElement
        {
            var idEntityDic = new Dictionary<long, List<T>>();

            foreach (var ent in objList)
            {
                // `HostId` is read by name, so any element type works; elements whose value is
                // null are skipped, and the others are grouped by the value converted to `long`.
                var val = ent.GetPropertyValue("HostId");
                if (val != null)
                {
                    long id = Convert.ToInt64(val);
                    idEntityDic.AddToDict(id, ent);
                }
            }
            return idEntityDic;
        }

        /// <summary>
        /// 计算建筑面积
        /// </summary>
        /// <returns></returns>
        public static double CalculateArchitectureArea(ArchiAreaOption opt)
        {
            List<Space> spaces = _data.GetSpaces(SpaceCategory.Architecture);
            List<Space> aimSpaces = spaces;
            // Any option other than `Overground` or `Underground` sums the area of every
            // architecture space.
            if (opt == ArchiAreaOption.Overground)
            {
                aimSpaces = spaces.FindAll(x => StoreyUtils.IsOvergroundStorey(x));
            }
            else if (opt == ArchiAreaOption.Underground)
            {
                aimSpaces = spaces.FindAll(x => StoreyUtils.IsUndergroundStorey(x));
            }

            return aimSpaces.Sum(x => x.Area);
        }

        /// <summary>
        /// 获得线段上存在的墙
        /// </summary>
        /// <param name="segment">直线段</param>
        /// <param name="storeyId">楼层ID</param>
        /// <param name="wallList">墙集合</param>
        /// <returns></returns>
        public static Wall GetWallAtLine(Segment3d segment, long storeyId, List<Wall> wallList)
        {
            // Only walls with a storey and a geometry are considered, and the first wall found is
            // returned.
            foreach (var wall in wallList.Where(x=>x.StoreyId.HasValue&&x.GeometryId.HasValue))
            {
                if (wall.StoreyId == storeyId)
                {
                    var boundingBox = IDBGeometryUtils.GetBoundingBox(wall);
                    if(boundingBox != null)
                    {
                        var center = boundingBox.Center;
                        //判断能不能在线段上找到墙体的点
                        var minTool = new Extrema2dPoint2Curve(new Segment2d(segment.StartPoint.To2d(),
                            segment.EndPoint.To2d()));
                        minTool.Perform(center.To2d());
                        // The wall's thickness is the tolerance for how far its box centre may sit
                        // from the segment in plan.
                        if (minTool.OnCurve(wall.Thickness))
                        {
                            var startVector = new Vector3d(center.X - segment.StartPoint.X, center.Y - segment.StartPoint.Y, 0);
                            var endVector = new Vector3d(center.X - segment.EndPoint.X, center.Y - segment.EndPoint.Y,0);
                            //内积小于0，角度为90°以上,说明点在线段中间
                            if (startVector.Dot(endVector) < 0)
                            {
                                return wall;
                            }
                        }
                    }

                    
                }
            }
            return null;
        }

        #endregion
    }
}
