/*
 * Checks the fire detectors in interior corridors: every NORMAL space whose width passes
 * CheckUtils.CheckAisleWidth has its heat detectors and its smoke detectors checked as two
 * separate groups. For each group, the path distance through the space graph from each detector to
 * its nearest neighbours is compared with a limit of 15 m for heat detectors and 10 m for smoke
 * detectors. The most frequent of those distances then sets the end-wall limit, at half its value.
 * The wall checks also flag detectors whose distances to a pair of walls differ. Spacing must be
 * checked before the wall checks because they need that frequent distance. All findings go into
 * one IssueDic, passed by ref and returned wrapped in an IssueModel.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 内走道火灾探测器布置
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.2.4")]
    public class Check6_2_4 : ClauseInspector
    {
        /// <summary>
        /// Returns null when there are no NORMAL spaces or no FIRE_SENSOR devices. Otherwise it
        /// returns an IssueModel, even when nothing was flagged.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // 获取内走道
            List<Space> aisleList = _data.GetSpaces(SpaceCategory.NORMAL);
            if (!aisleList.Any())
            {
                return null;
            }
            // 获取火灾探测器
            List<FireSensor> fireSensorList = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.FIRE_SENSOR);
            if (!fireSensorList.Any())
            {
                return null;
            }
            // 感温探测器
            List<FireSensor> tempList = fireSensorList.FindAll(o => o.SensorDetectionType == SensorDetectionType.TEMPERATURE);
            // 感烟探测器
            List<FireSensor> smokeList = fireSensorList.FindAll(o => o.SensorDetectionType == SensorDetectionType.SMOKE);
            // Doors are used only by the width check, and walls only by the wall-distance checks.
            List<Door> doorList = _data.Get<Door>();
            List<Wall> wallList = _data.Get<Wall>();
            // Maps a space Id to the Ids of its walls. It is indexed directly with each checked
            // space's Id, so that Id must be present as a key.
            Dictionary<long, List<long>> stowDic = CheckUtils.GetSpaceToWallDic();
            // 内走道宽度限值(mm)
            int aisleWidthLimit = 3000;
            // 感温探测器间距限值(m)
            int tempDistLimit = 15;
            // 感烟探测器间距限值(m)
            int smokeDistLimit = 10;
            // 提示信息
            var issueDic = new IssueDic();
            // Only spaces for which CheckAisleWidth returns true are checked. The width it outputs
            // is in mm and is converted to metres for the messages.
            foreach (var item in aisleList)
            {
                // 获取空间构件图
                SpaceGraph spaceGraph = ModelGraph.GetSpaceGraph(item);
                if (CheckUtils.CheckAisleWidth(spaceGraph, aisleWidthLimit, doorList, out var aisleWidth, out var issue))
                {
                    // 转成 M
                    double checkWidth = UnitUtils.Mm2M(aisleWidth);
                    // 获取内走道内的墙(在图内)
                    var intraAisleWallList = wallList.FindAll(o => stowDic[item.Id].Contains(o.Id));
                    // 检查感温火灾探测器
                    CheckFireSensors(tempList, intraAisleWallList, spaceGraph, item, tempDistLimit, aisleWidthLimit, checkWidth, ref issueDic);
                    // 检查感烟火灾探测器
                    CheckFireSensors(smokeList, intraAisleWallList, spaceGraph, item, smokeDistLimit, aisleWidthLimit, checkWidth, ref issueDic);
                }
            }
            // The model is built even when issueDic received no components.
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// The 3000 mm width limit arrives here as aisleWidthLimit and is passed on as the distance
        /// argument of the wall-distance check. averageDist comes out as 0 when fewer than two
        /// detectors lie in the corridor, and a value of 0 turns off the end-wall check.
        /// </summary>
        private void CheckFireSensors(List<FireSensor> fireSensors, List<Wall> walls, SpaceGraph spaceGraph, Space aisle, double distLimit, double aisleWidthLimit, double aisleWidth, ref IssueDic issueDic)
        {
            // 在内走道内的火灾探测器
            List<FireSensor> intraAisleFS = fireSensors.FindAll(o => o.IsInSpace(aisle));
            // With no detector inside the corridor, nothing is reported for this group.
            if (intraAisleFS.Any())
            {
                // 获取探测器之间的路径
                GetGraphicElementsDistPathTupleInSpaceGraph(intraAisleFS.ConvertAll(o => o as GraphicElement), spaceGraph, out var distPathTuples);
                // 检查探测器彼此间距以及最近间距
                CheckGraphicElementClosestPathInSpaceGraph(distPathTuples, distLimit, aisleWidth, intraAisleFS, out var averageDist, ref issueDic);
                // Without walls for the corridor, only the spacing between detectors is checked.
                if (walls.Any())
                {
                    // 到达两边的距离不超过彼此间距平均的一半
                    CheckFireSensorDistToSideWall(intraAisleFS, walls, aisleWidthLimit, averageDist, aisleWidth, ref issueDic);
                }
            }
        }

        /// <summary>
        /// 获取载入的图元与Space产生的可视化的数据中心点路径的集合(tuple_item_1: graEleEntityId; tuple_item_2: graEleEntityId, tuple_item_3: dist(m); tuple_item_4:List<Point2d>)
        /// </summary>
        /// <param name="graEleList">载入的图元集合</param>
        /// <param name="spaceGraph">空间构件图</param>
        /// <param name="distPathTuples">载入的图元与空间构件图的数据中心的路径集合</param>
        private static void GetGraphicElementsDistPathTupleInSpaceGraph(List<GraphicElement> graEleList, SpaceGraph spaceGraph, out List<Tuple<long, long, double, List<Point2d>>> distPathTuples)
        {
            // Each unordered pair appears at most once. Item1 is the element that comes first in
            // graEleList, and Item3 is the path length in metres.
            distPathTuples = new List<Tuple<long, long, double, List<Point2d>>>();
            // 中心点数据集合
            List<Point2d?> centerPointList = graEleList.Select<GraphicElement, Point2d?>(x =>
            {
                // An element with no bounding box gets a null centre. Keeping it in place keeps
                // centerPointList aligned index by index with graEleList.
                BoundingBox3d boundingBox = x.GetBoundingBox();
                if (boundingBox == null)
                {
                    return null;
                }
                return boundingBox.Center.To2d();
            }).ToList();
            int count = graEleList.Count;
            // Visits each unordered pair once. For 3 detectors that is (0,1), (0,2) and (1,2).
            for (int m = 0; m < count - 1; m++)
            {
                for (int n = m + 1; n < count; n++)
                {
                    // Pairs where either element has no centre are skipped, so those elements get
                    // no distances.
                    if (!centerPointList[m].HasValue || !centerPointList[n].HasValue)
                    {
                        continue;
                    }
                    Point2d checkStartPoint = centerPointList[m].Value;
                    Point2d checkEndPoint = centerPointList[n].Value;
                    // When Evaluate finds no path through the space graph, the pair gets no tuple,
                    // and neither detector is measured against the other.
                    if (spaceGraph.Evaluate(checkStartPoint, checkEndPoint, out var calculatedPointList))
                    {
                        // m
                        double calculatedDist = Math.Round(UnitUtils.Mm2M(IDBGeometryUtils.CalculateDistance(calculatedPointList)), 4);
                        // The path length is converted from mm and rounded to 4 decimals. For
                        // example, 12345.67 mm becomes 12.3457 m.
                        distPathTuples.Add(new Tuple<long, long, double, List<Point2d>>(graEleList[m].Id, graEleList[n].Id, calculatedDist, calculatedPointList));
                    }
                }
            }
        }

        /// <summary>
        /// 检查探测器彼此间距以及最近间距
        /// </summary>
        /// <param name="distPathTuples">带有距离+路径的的跟火灾探测器</param>
        /// <param name="distLimit">限定的最大值</param>
        /// <param name="aisleWidth">内走道宽度</param>
        /// <param name="fireSensorList">火灾探测器列表</param>
        /// <param name="averageDist">平均距离</param>
        /// <param name="issueDic">输出数据</param>
        private static void CheckGraphicElementClosestPathInSpaceGraph(List<Tuple<long, long, double, List<Point2d>>> distPathTuples, double distLimit, double aisleWidth, List<FireSensor> fireSensorList, out double averageDist, ref IssueDic issueDic)
        {
            // averageDist stays 0 when there are fewer than two detectors or no distance was
            // gathered.
            averageDist = 0;
            int count = fireSensorList.Count;
            if (count < 2)
            {
                return;
            }
            List<Tuple<long, long>> errorTupleList = new List<Tuple<long, long>>();
            List<double> distList = new List<double>();
            for (int i = 0; i < count; i++)
            {
                FireSensor checkFS = fireSensorList[i];
                // The tuples involving this detector, sorted shortest first. Entry [0] is its
                // nearest neighbour and entry [1] the next nearest.
                List<Tuple<long, long, double, List<Point2d>>> weatherDistPathTuples = distPathTuples.FindAll(o => o.Item1 == checkFS.Id || o.Item2 == checkFS.Id).OrderBy(o => o.Item3).ToList();
                if (!weatherDistPathTuples.Any())
                {
                    continue;
                }
                // The second-nearest neighbour is also checked only when the two paths leave the
                // detector in directions more than 90° apart, that is, when the neighbours lie on
                // opposite sides of it along the corridor.
                bool isTwoSide = weatherDistPathTuples.Count > 1;
                // 检查探测器与墙体应在对面墙体之间空间的情况
                if (isTwoSide && !CheckDistPathInDifferentSide(fireSensorList[i].Id, weatherDistPathTuples[0], weatherDistPathTuples[1]))
                {
                    isTwoSide = false;
                }
                // errorTupleList is shared across all detectors. A pair already flagged from one
                // end is not flagged again from the other end.
                CheckClosestPathDistInSpaceGraph(weatherDistPathTuples[0], distLimit, aisleWidth, fireSensorList, ref errorTupleList, ref issueDic);
                // The same pair's distance can be added twice, once from each end, which gives it
                // more weight in the mode below.
                distList.Add(weatherDistPathTuples[0].Item3);
                if (isTwoSide)
                {
                    CheckClosestPathDistInSpaceGraph(weatherDistPathTuples[1], distLimit, aisleWidth, fireSensorList, ref errorTupleList, ref issueDic);
                    distList.Add(weatherDistPathTuples[1].Item3);
                }
            }
            // With no distances, averageDist stays 0. Otherwise the next line takes the most
            // frequent value, breaking ties by the smaller one. For example, [10, 10, 12, 12, 8]
            // gives 10.
            if (!distList.Any())
            {
                return;
            }
            // 取出现次数最多的间距作为平均间距
            averageDist = distList.GroupBy(i => i).OrderByDescending(i => i.Count()).ThenBy(i => i.Key).First().Key;
        }

        /// <summary>
        /// 检查路径所指向的探测器是否分居不同侧
        /// </summary>
        /// <param name="targetId"></param>
        /// <param name="distPathTuple1"></param>
        /// <param name="distPathTuple2"></param>
        /// <returns></returns>
        private static bool CheckDistPathInDifferentSide(long targetId, Tuple<long, long, double, List<Point2d>> distPathTuple1, Tuple<long, long, double, List<Point2d>> distPathTuple2)
        {
            // 路径1
            Vector2d distPath1Vector = GetPathVector(targetId, distPathTuple1);
            // 路径2
            Vector2d distPath2Vector = GetPathVector(targetId, distPathTuple2);
            // 计算两个向量夹角cos值，利用反余弦求角度值
            return Math.Acos(distPath1Vector.Dot(distPath2Vector)) / Math.PI * 180 > 90;
        }

        /// <summary>
        /// 获取最短间距所包含的向量
        /// </summary>
        /// <param name="targetId"></param>
        /// <param name="distPathTuple"></param>
        /// <returns></returns>
        private static Vector2d GetPathVector(long targetId, Tuple<long, long, double, List<Point2d>> distPathTuple)
        {
            // Needs at least two points on the path, since a second point is read from either end.
            Vector2d outVector = default(Vector2d);
            List<Point2d> pointList = distPathTuple.Item4;
            // The path's first point is taken to be at Item1. When the target is Item1, the
            // direction runs from the first point to the second. Otherwise it runs from the last
            // point to the one before it. Either way the vector points away from the target along
            // the path.
            if (distPathTuple.Item1 == targetId)
            {
                outVector = new Vector2d(pointList.First(), pointList[1]);
            }
            else
            {
                outVector = new Vector2d(pointList.Last(), pointList[pointList.Count - 2]);
            }
            // Unit length makes the Dot product a cosine, which the caller feeds to Acos.
            outVector.Normalize();
            return outVector;
        }

        /// <summary>
        /// 检查最近探测器距离
        /// </summary>
        /// <param name="checkDistPathTuple">检测的路径</param>
        /// <param name="distLimit">限定的最大值</param>
        /// <param name="aisleWidth">内走道宽度</param>
        /// <param name="fireSensorList">火灾探测器列表</param>
        /// <param name="errorTupleList">之前检查出的列表</param>
        /// <param name="issueDic">输出数据</param>
        /// <returns></returns>
        private static bool CheckClosestPathDistInSpaceGraph(Tuple<long, long, double, List<Point2d>> checkDistPathTuple, double distLimit, double aisleWidth, List<FireSensor> fireSensorList, ref List<Tuple<long, long>> errorTupleList, ref IssueDic issueDic)
        {
            // Rounded to 3 decimals before comparing. For example, 10.0004 m becomes 10.0 and
            // passes the 10 m smoke limit.
            double checkDist = Math.Round(checkDistPathTuple.Item3, 3);
            // 小于等于限定值，没有问题
            if (checkDist.IsNotGreater(distLimit))
            {
                return false;
            }
            // Both ends of the pair must be in this detector group, or nothing is reported.
            FireSensor fireSensor1 = fireSensorList.Find(o => o.Id == checkDistPathTuple.Item1);
            FireSensor fireSensor2 = fireSensorList.Find(o => o.Id == checkDistPathTuple.Item2);
            if (fireSensor1 == null || fireSensor2 == null)
            {
                return false;
            }
            // The check covers both orders, because the pair may have been stored as (a,b) or
            // (b,a).
            if (errorTupleList.Contains(new Tuple<long, long>(fireSensor1.Id, fireSensor2.Id)) || errorTupleList.Contains(new Tuple<long, long>(fireSensor2.Id, fireSensor1.Id)))
            {
                return false;
            }
            errorTupleList.Add(new Tuple<long, long>(fireSensor1.Id, fireSensor2.Id));
            // 路径
            List<Point2d> calculatedPointList = checkDistPathTuple.Item4;
            // 探测器类型
            string fsType = fireSensor1.SensorDetectionType.ToDescription();
            // The guide text states the fixed 3 m width. The issue text shows the measured width,
            // the detection type, the distance and the limit.
            Description guideRule = new Description(string.Format("在宽度小于3m的内走道内的{0}火灾探测器的间距不应大于{1}m", fsType, distLimit));
            Description issueRule = new Description(string.Format("在宽度为{0}m的内走道内的{1}火灾探测器的间距为{2}m，大于规范规定的{3}m", aisleWidth, fsType, checkDist, distLimit));
            // 关联构件
            List<GraphicElement> graEleList = new List<GraphicElement>() { fireSensor2 };
            // Z
            double fSensorZ = JsonConverter.ToPoint3d(fireSensor1.StrLocation).Value.Z;
            // The 2D path is raised to the Z of the first detector, read from its StrLocation, so
            // the polyline is drawn at detector height.
            var calculatedPointList3d = calculatedPointList.Select(x => x.To3d(fSensorZ)).ToList();
            IssuePolyline issuePolyline = IssueModelUtils.GetIssuePolyline(calculatedPointList3d);
            issuePolyline.Description = string.Format("距离最近的{0}火灾探测器的的距离 = {1}m", fsType, checkDist);
            IssueAnnotation issueAnnotation = new IssueAnnotation();
            issueAnnotation.AddIssuePolyline(issuePolyline);
            Component component = IssueModelUtils.GetComponent(fireSensor1, issueRule, graEleList, issueAnnotation);
            // Spacing issues and end-wall issues both use case "2".
            issueDic.AddComponent(new IssueCaseInfo("2", guideRule, LegendId.Redline), component);
            return true;
        }

        /// <summary>
        /// 检查火灾探测器到最近端墙的距离是否符合要求
        /// </summary>
        /// <param name="fireSensorList"></param>
        /// <param name="wallList"></param>
        /// <param name="distLimit"></param>
        /// <param name="averageDist"></param>
        /// <param name="aisleWidth"></param>
        /// <param name="issueDic"></param>
        private static void CheckFireSensorDistToSideWall(List<FireSensor> fireSensorList, List<Wall> wallList, double distLimit, double averageDist, double aisleWidth, ref IssueDic issueDic)
        {
            // CheckFireSensorSafetyRange fills errorTupleList with pairs of a wall and a segment.
            // The segment lengths are read as detector-to-wall distances in mm.
            foreach (var fs in fireSensorList)
            {
                // 获取探测器到墙体的距离
                if (CheckUtils.CheckFireSensorSafetyRange(fs, wallList.ConvertAll(o => o as GraphicElement), distLimit, out var errorTupleList, 500))
                {
                    // Without at least one pair of near-parallel walls, neither the centring check
                    // nor the end-wall check runs for this detector.
                    if (GetSideWalls(errorTupleList.ConvertAll(o => o.Item1 as Wall), out var sideWallTuples))
                    {
                        // 居中布置-偏移
                        CheckDistValueInMitte(fs, errorTupleList, sideWallTuples, aisleWidth, ref issueDic);
                        // 距离平均值大于0
                        if (averageDist.IsGreater(0))
                        {
                            // 端点处 
                            CheckDistValueToSideWall(fs, errorTupleList, sideWallTuples, averageDist * 0.5, aisleWidth, ref issueDic);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取两侧的相同图元元组
        /// </summary>
        /// <param name="wallList"></param>
        /// <param name="sideWallTuples"></param>
        /// <returns></returns>
        private static bool GetSideWalls(List<Wall> wallList, out List<Tuple<long, long>> sideWallTuples)
        {
            // For each wall m, only the first later wall n whose direction is within 30° is
            // paired, and then the search moves on to the next m. So each wall starts at most one
            // pair, though it may appear as the second member of several pairs.
            sideWallTuples = new List<Tuple<long, long>>();
            int count = wallList.Count;
            for (int m = 0; m < count - 1; m++)
            {
                Segment2d startSeg2d = JsonConverter.ToSegment2d(wallList[m].StrLocation);
                // The direction follows the order of the segment's points. Two walls drawn in
                // opposite directions are about 180° apart and are not paired.
                Vector2d startVec = new Vector2d(startSeg2d.StartPoint, startSeg2d.EndPoint);
                startVec.Normalize();
                for (int n = m + 1; n < count; n++)
                {
                    Segment2d endSeg2d = JsonConverter.ToSegment2d(wallList[n].StrLocation);
                    Vector2d endVec = new Vector2d(endSeg2d.StartPoint, endSeg2d.EndPoint);
                    endVec.Normalize();
                    double cosValue = Math.Acos(startVec.Dot(endVec)) / Math.PI * 180;
                    if (cosValue < 30)
                    {
                        sideWallTuples.Add(new Tuple<long, long>(wallList[m].Id, wallList[n].Id));
                        break;
                    }
                }
            }
            // True when at least one pair was found.
            return sideWallTuples.Any();
        }

        /// <summary>
        /// 检查距离值【宜居中】
        /// </summary>
        /// <param name="fireSensor"></param>
        /// <param name="errorWallsDis"></param>
        /// <param name="sideWallTuples"></param>
        /// <param name="aisleWidth"></param>
        /// <param name="issueDic"></param>
        private static void CheckDistValueInMitte(FireSensor fireSensor, List<Tuple<GraphicElement, Segment3d>> errorWallsDis, List<Tuple<long, long>> sideWallTuples, double aisleWidth, ref IssueDic issueDic)
        {
            // 探测器类型
            string sensorType = fireSensor.SensorDeviceType.ToDescription();
            // The text here uses SensorDeviceType, while the spacing messages use
            // SensorDetectionType.
            Description guideRule = new Description($"在宽度小于3m的内走道内的{sensorType}火灾探测器宜居中布置");
            Description issueRule = new Description($"在宽度为{aisleWidth}m的内走道内的{sensorType}火灾探测器未居中布置");
            // 两侧
            foreach (var wallTuple in sideWallTuples)
            {
                // A pair is compared only when both of its walls have a measured distance.
                Tuple<GraphicElement, Segment3d> wallDis1 = errorWallsDis.Find(o => o.Item1.Id == wallTuple.Item1);
                Tuple<GraphicElement, Segment3d> wallDis2 = errorWallsDis.Find(o => o.Item1.Id == wallTuple.Item2);
                if (wallDis1 == null || wallDis2 == null)
                {
                    continue;
                }
                // 距离
                double distM1 = Math.Round(wallDis1.Item2.GetLength() * 0.001, 3);
                // Both distances go from mm to m at 3 decimals. For example, 1.200 and 1.500 are
                // unequal, so the detector is flagged as not centred under case "3" and both
                // segments are drawn.
                double distM2 = Math.Round(wallDis2.Item2.GetLength() * 0.001, 3);
                // 两侧距离不相等，未居中
                if (!distM1.IsEqual(distM2))
                {
                    // 获取关联构件
                    List<GraphicElement> graEleList = new List<GraphicElement>() { wallDis1.Item1, wallDis2.Item1 };
                    IssueSegment issueSegment1 = IssueModelUtils.GetIssueSegment(wallDis1.Item2, $"{sensorType}火灾探测器距墙距离 = {distM1}m");
                    IssueSegment issueSegment2 = IssueModelUtils.GetIssueSegment(wallDis2.Item2, $"{sensorType}火灾探测器距墙距离 = {distM2}m");
                    IssueAnnotation issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssueSegment(issueSegment1);
                    issueAnnotation.AddIssueSegment(issueSegment2);
                    // The detector is the main element, and both walls are attached as related
                    // elements.
                    Component component = IssueModelUtils.GetComponent(fireSensor, issueRule, graEleList, issueAnnotation);
                    issueDic.AddComponent(new IssueCaseInfo("3", guideRule, LegendId.Redline), component);
                }
            }
        }

        /// <summary>
        /// 检查距离值【探测器端点处与墙体的距离】
        /// </summary>
        /// <param name="errorWallsDis"></param>
        /// <param name="sideWallTuples"></param>
        /// <param name="distLimit"></param>
        /// <param name="issueDic"></param>
        private static void CheckDistValueToSideWall(FireSensor fireSensor, List<Tuple<GraphicElement, Segment3d>> errorWallsDis, List<Tuple<long, long>> sideWallTuples, double distLimit, double aisleWidth, ref IssueDic issueDic)
        {
            // 探测器类型
            string sensorType = fireSensor.SensorDeviceType.ToDescription();
            // distLimit here is half of averageDist. For example, a spacing of 8 m gives a 4 m
            // limit.
            Description guideRule = new Description($"在宽度小于3m的内走道内的{sensorType}火灾探测器至端墙的距离，不应大于探测器安装间距的1/2");
            foreach (var errorTuple in errorWallsDis)
            {
                // Only walls that belong to some wall pair are measured.
                if (!sideWallTuples.Any(o => o.Item1 == errorTuple.Item1.Id || o.Item2 == errorTuple.Item1.Id))
                {
                    continue;
                }
                // mm to m, rounded to 3 decimals with midpoint values rounded away from zero.
                double dist = UnitUtils.Mm2MRound(errorTuple.Item2.GetLength(), 3, MidpointRounding.AwayFromZero);
                // Distances at or below the limit pass. For example, 4.2 m against a 4 m limit is
                // reported.
                if (dist.IsNotGreater(distLimit))
                {
                    continue;
                }
                Description issueRule = new Description($"在宽度为{UnitUtils.ToMString(aisleWidth)}的内走道内的{sensorType}火灾探测器至端墙的距离为{UnitUtils.ToMString(dist)}" + $"，大于探测器安装间距的1/2即{UnitUtils.ToMString(distLimit)}");
                List<GraphicElement> graEleList = new List<GraphicElement>() { errorTuple.Item1 };
                IssueSegment issueSegment = IssueModelUtils.GetIssueSegment(errorTuple.Item2, $"{sensorType}火灾探测器距端墙距离 = {UnitUtils.ToMString(dist)}");
                IssueAnnotation issueAnnotation = new IssueAnnotation();
                issueAnnotation.AddIssueSegment(issueSegment);
                Component component = IssueModelUtils.GetComponent(fireSensor, issueRule, graEleList, issueAnnotation);
                // Each wall beyond the limit adds its own component, with only that wall attached.
                issueDic.AddComponent(new IssueCaseInfo("2", guideRule, LegendId.Redline), component);
            }
        }
    }
}
