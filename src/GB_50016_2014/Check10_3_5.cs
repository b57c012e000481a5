/*
 * Checks evacuation corridors for illuminated evacuation signs and returns an IssueModel of
 * passing and failing components. Inspect splits the model's lighting into sign lights and exit
 * lights, flags safety doors with no exit light above them, then for each evacuation corridor
 * checks each sign's height above ground, the walking distance between consecutive signs and
 * doors, and the distance from each corner to the nearest sign. Walking distances come from
 * matrices that GetGraphicElementsDistPathMatInSpaceGraph builds once per corridor, indexed by the
 * order of the list passed in. CalculateSafetyDoorToEvacuationSign and
 * GetEvacuationSignPathInSpaceGraph must look elements up in that same list, and
 * OutputReviewResults adds each measured pair to the shared IssueDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 10.3.5	疏散走道应设置灯光疏散指示标志，并应符合下列规定：
    /// 1	灯光疏散指示标志应设置在疏散走道及其转角处距地面高度1.0m以下的墙面上或地面上；灯光疏散标志的间距不应大于20.0m；对于袋形走道，不应大于10.0m；在走道转角区，不应大于1.0m；
    /// 2	公共建筑、建筑高度大于54m的住宅建筑、高层厂房（库房）和甲、乙、丙类单、多层厂房，应设置能保持视觉连续的灯光疏散指示标志。
    /// 3	灯光疏散指示标志，在其正面1m处的照度不应低于1lx，且可视距离不应大于20m，如照度保证措施时不受20m的限制。
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-10.3.5")]
    public class Check10_3_5 : ClauseInspector
    {
        /// <summary>
        /// Limits are in metres and are compared with graph distances that have already been
        /// converted from millimetres by Mm2MRound.
        /// </summary>
        public const double distLimitNormal = 20.0;
        public const double distLimitInPocket = 10.0;
        /// <summary>
        /// Corner limit, compared with the straight distance from a corridor corner vertex to the
        /// nearest sign whose snapped point lies on the same boundary segment.
        /// </summary>
        public const double distLimitInEck = 1.0;

        /// <summary>
        /// Returns null for a skipped building; otherwise it always returns an IssueModel, even
        /// when no component was added.
        /// </summary>
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // A building is skipped only when it is residential, not public and no taller than 54
            // m. A 30 m non-public residence returns null, while a 60 m residence, or any building
            // flagged public, is checked.
            FENBEVO.IDBModel.DataDefinition.BuildingInformation info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            //非5、6、7（72）
            if (BuildingInfoUtils.GetBuildingHeight(info) <= 54.0 && BuildingInfoUtils.IsResidence(info) && !BuildingInfoUtils.IsPublic(info))
            { return null; }

            // Every component in this method is filed here under case "2", keyed by a description.
            IssueDic issueDic = new IssueDic();
            //---------
            List<Lighting> wholeLightingList = _data.Get<Lighting>();
            // Sign lights feed the height, spacing and corner checks; exit-indicator lights are
            // used only for the above-door check.
            List<Lighting> evacLightingList = wholeLightingList.FindAll(o => o.LightingType == LightingType.疏散标志灯);
            List<Lighting> evacExitLightingList = wholeLightingList.FindAll(o => o.LightingType == LightingType.疏散口指示灯);
            // The combined list only tests whether either kind exists. If neither does, one
            // building-level issue is raised and no door or corridor checks run.
            List<Lighting> lightingBucket = new List<Lighting>();
            lightingBucket.AddRange(evacLightingList);
            lightingBucket.AddRange(evacExitLightingList);
            if (!lightingBucket.Any())
            {
                // 首先判断是否存在“光疏散应灯标志指示灯”，若不存在则出发问题案例一。
                Description des_1 = new Description("公共建筑、建筑高度大于54m的住宅建筑、高层厂房（库房）和甲、乙、丙类单、多层厂房，应设置灯光疏散指示标志");   //公共建筑、建筑高度大于54m的住宅建筑、高层厂房（库房）和甲、乙、丙类单、多层厂房应设置能保持视觉连续的灯光疏散指示标志。
                Description des_2 = new Description("该建筑未设置疏散指示灯");
                // The missing-lights issue is attached to the building information rather than to
                // any element.
                Component component = IssueModelUtils.GetComponent(info,des_2);
                issueDic.AddComponent(new IssueCaseInfo("2", des_1), component);
            }
            else
            {
                // 所有出口指示灯的存在性判断
                Description des_exit = new Description("出口指示灯未设置在安全出口和人员密集的场所的疏散门的正上方");
                Description error_exit = new Description("出口指示灯未设置在疏散门的正上方");

                // Only safety exits that are Doors are kept; any other element type returned here
                // takes no part in the later checks.
                List<GraphicElement> safetyExits = CheckUtils.GetSafetyExits();
                List<Door> safetyDoors = new List<Door>();
                foreach (GraphicElement safetyExit in safetyExits)
                {
                    if (safetyExit is Door safetyDoor)
                    {
                        safetyDoors.Add(safetyDoor);
                    }
                }

                foreach (Door safetyDoor in safetyDoors)
                {
                    // A safety door passes only if DoorUtils reports at least one exit light above
                    // it; each failing door gets its own component.
                    if (!evacExitLightingList.Any() || !evacExitLightingList.Any(x => DoorUtils.IsDoorHasUpperGraphicElement(safetyDoor, x)))//找不到就报错
                    {
                        Component component = null;

                        component = IssueModelUtils.GetComponent(safetyDoor, error_exit);
                        issueDic.AddComponent(new IssueCaseInfo("2", des_exit), component);
                    }
                }

                List<Space> allRoom = _data.GetRooms();
                List<Door> allDoor = _data.Get<Door>();
                List<Wall> allWall = _data.Get<Wall>();
                // Corridors are the spaces of the evacuation-corridor category; each is checked on
                // its own, but all results go into the same issueDic.
                List<Space> aislesList = _data.GetSpaces(SpaceCategory.疏散走道);
                // 获取楼层上所有构件标高对象，包括梁、贴墙设置的门窗、洞口及其顶部标高、板顶标高、墙洞顶标高、墙顶标高
                List<GraphicElement> allHorizontalObjs = CheckUtils.GetAllHorizontalObjs();

                foreach (FENBEVO.IDBModel.DataDefinition.Space aisle in aislesList)
                {
                    // 图
                    SpaceGraph graph = ModelGraph.GetSpaceGraph(aisle);
                    Storey storey = aisle.GetStorey();

                    // The polygon vertices are reused later as corner candidates, and its segments
                    // as the sides on which signs are matched.
                    BoundarySurface2d boundary = graph.VerticesBoundary;
                    List<Point2d> vertices = boundary.GetVertices(false);

                    // Safety doors connected to this corridor act as start points for the spacing
                    // chains and as extra nodes in the distance matrix.
                    List<Door> doorList_adj = safetyDoors.FindAll(x => x.ConnectToSpace(aisle));


                    //获取走道内的灯光疏散指示标志
                    List<Tuple<long, Point2d, GraphicElement>> aisleEvacLightsLocationTuple = new List<Tuple<long, Point2d, GraphicElement>>();
                    // Each sign light inside the corridor is stored with its Id and its location
                    // snapped to the nearest boundary point. The snapped point later decides
                    // pocket membership and which side of a corner the sign is on.
                    foreach (var light in evacLightingList)
                    {
                        if (light.IsInSpace(aisle, true))
                        {
                            Point3d? location = JsonConverter.ToPoint3d(light.StrLocation);
                            var tempPoint3D = BoundarySurface2dUtils.GetClosestPoint(location.Value.To2d(), boundary, out var lightDist);
                            aisleEvacLightsLocationTuple.Add(new Tuple<long, Point2d, GraphicElement>(light.Id, tempPoint3D.Value, light));
                        }
                    }

                    /*以下为疏散指示标志内容*/
                    //异常信息
                    Description error_height = new Description("灯光疏散指示标志应设置在疏散走道及其转角处距地面高度1.0m以下的墙面或地面上");
                    //获取疏散指示标志
                    if (IDBGeometryUtils.GetSpaceBoundarySegment3ds(aisle, out var segsZ))
                    {
                        // When this elevation check fails, the corridor is skipped with continue,
                        // so it gets no height, spacing or corner results.
                        if (!CheckUtils.CheckObjsElevationInSpace(segsZ.First().StartPoint.Z, 0, 0, allHorizontalObjs, out var betweenElems, 1500, true))
                        {
                            continue;
                        }

                        if (CheckUtils.GetElevationObjsInSpace(segsZ, betweenElems, out var elevationObjs))
                        {
                            List<GraphicElement> aisleEvacLights = new List<GraphicElement>();

                            foreach (var data in aisleEvacLightsLocationTuple)
                            {
                                // aisleEvacLights keeps the same order as the tuple list, and that
                                // order fixes the matrix indices built below.
                                aisleEvacLights.Add(data.Item3);
                                bool success;
                                double height = 1;
                                // The pass/fail test uses the returned distance, while the shown
                                // height label uses the length of bottomSegment.
                                double dist = CheckUtils.GetDistanceofElementToGround(data.Item3, aisle, allHorizontalObjs, out Segment3d bottomSegment, out GraphicElement upperObject, false);
                                // A sign passes only when IsLess reports its distance below the 1
                                // m height. Either way a component is recorded, green-result or
                                // red-result, with the sign as main object.
                                success = dist.IsLess(height);
                                string part = UnitUtils.Mm2MRoundString(bottomSegment.GetLength());
                                IssueSegment issueSegment = IssueModelUtils.GetIssueSegment(bottomSegment, "灯光疏散指示标志的底边距地面高度 = " + part);
                                IssueAnnotation issueAnnotation = new IssueAnnotation();
                                issueAnnotation.AddIssueSegment(issueSegment);
                                Description des_height = new Description($"疏散指示灯设置在疏散走道及其转角处距地面高度为{part}，");
                                des_height.Append(success ? "满足" : "大于", "");
                                des_height.Append("规范的小于" + height.ToMString() + "的规定", "");
                                Component component = IssueModelUtils.GetComponent(success ? ComponentResult.符合 : ComponentResult.不符合, data.Item3, des_height, new List<GraphicElement> { upperObject }, issueAnnotation);
                                issueDic.AddComponent(new IssueCaseInfo("2", error_height), component);
                            }
                            
                            new Description("灯光疏散指示标志的间距不得大于规范规定值");

                            // Order matters: lights first, then adjacent doors. Row and column i
                            // of both matrices refer to element i of this list.
                            List<GraphicElement> allEvacLightsAndSafetyDoorsInAisle = new List<GraphicElement>();
                            allEvacLightsAndSafetyDoorsInAisle.AddRange(aisleEvacLights);
                            allEvacLightsAndSafetyDoorsInAisle.AddRange(doorList_adj);
                            GetGraphicElementsDistPathMatInSpaceGraph(storey, allEvacLightsAndSafetyDoorsInAisle, 0, out var distMatGraEle, out var pathMatGraEle);

                            // 袋型走道(通常为此种情况)
                            EvacuationAisle evacuationAisle = new EvacuationAisle(graph, doorList_adj);
                            // Pocket corridors come back as polygons; each is checked separately
                            // with the 10 m limit.
                            var aislePockets = evacuationAisle.GetPocketAisles();
                            //袋型走道内的疏散照明和安全门
                            List<GraphicElement> allEvacLightsAndSafetyDoorsInPocket = new List<GraphicElement>();

                            //袋型走道
                            List<Door> doorsInPocket = new List<Door>();
                            foreach (var pocketAisle in aislePockets)
                            {
                                // A light belongs to a pocket when its snapped boundary point,
                                // found again by Id, lies inside the pocket polygon.
                                var evacLightInPocket = aisleEvacLights.FindAll(o => CurveUtils.IsPointInPolygon2d(aisleEvacLightsLocationTuple.Find(x => x.Item1 == o.Id).Item2, pocketAisle));
                                List<Door> tempSafetyDoorList = new List<Door>();
                                // Only the first adjacent door found on the pocket outline is
                                // taken because of the break. It is recorded both for this pocket
                                // and in doorsInPocket.
                                foreach (var door in doorList_adj)
                                {
                                    var location = graph.GetDoorLocation(door);
                                    if (location != null && CurveUtils.IsPointOnPolygon(pocketAisle, location.Value, true))
                                    {
                                        tempSafetyDoorList.Add(door);
                                        doorsInPocket.Add(door);
                                        break;
                                    }
                                }
                                // A pocket with no safety door on its outline gets no spacing
                                // check.
                                if (tempSafetyDoorList.Count != 0)
                                {
                                    List<GraphicElement> allEvacLightsAndSafetyDoorsInEckAisle = new List<GraphicElement>();
                                    allEvacLightsAndSafetyDoorsInEckAisle.AddRange(evacLightInPocket);
                                    allEvacLightsAndSafetyDoorsInEckAisle.AddRange(tempSafetyDoorList);

                                    // Pocket members are collected so the later non-pocket check
                                    // can leave them out.
                                    allEvacLightsAndSafetyDoorsInPocket.AddRange(allEvacLightsAndSafetyDoorsInEckAisle);
                                    //符合实际情况改为从袋型走道门出发
                                    var startSafetyDoorAndDistList = CalculateSafetyDoorToEvacuationSign(allEvacLightsAndSafetyDoorsInEckAisle, tempSafetyDoorList.First(), allEvacLightsAndSafetyDoorsInAisle, distMatGraEle);
                                    
                                    // 袋形走道距离从近到远检查
                                    bool isCloseToSafetyDoor = true;
                                    // Members are sorted by matrix distance from the pocket door,
                                    // so the door (distance 0) comes first. Consecutive pairs are
                                    // then measured: for door 0, A 4 m and B 12 m, the pairs
                                    // checked are door–A and A–B. Passing true as the pocket flag
                                    // makes every pair here use the 10 m limit.
                                    for (int i = 0; i < startSafetyDoorAndDistList.Count() - 1; i++)
                                    {
                                        var firstGraphicElementInPocket = startSafetyDoorAndDistList[i].Key;
                                        var secondGraphicElementInPocket = startSafetyDoorAndDistList[i + 1].Key;
                                        bool isClosestToSafetyDoor = false;
                                        double? distance = GetEvacuationSignPathInSpaceGraph(firstGraphicElementInPocket, secondGraphicElementInPocket, allEvacLightsAndSafetyDoorsInAisle, distMatGraEle, pathMatGraEle, out var path, out isClosestToSafetyDoor);
                                        // A pair with no path gives null and is skipped. A zero
                                        // distance is also skipped, and pairs without a graph path
                                        // read 0 from the matrix.
                                        if (distance != null && distance != 0)
                                        {
                                            OutputReviewResults(storey, aisle, firstGraphicElementInPocket, secondGraphicElementInPocket, path, distance.Value, isClosestToSafetyDoor, isCloseToSafetyDoor, ref issueDic);
                                        }
                                    }
                                }
                            }

                            // I区检查袋型走道外且距离检查
                            List<GraphicElement> restEvacLightsAndSafetyDoorsInAisle = allEvacLightsAndSafetyDoorsInAisle.FindAll(x => !allEvacLightsAndSafetyDoorsInPocket.Contains(x));
                            // Pocket doors are added back so the remaining chain can start from
                            // them.
                            restEvacLightsAndSafetyDoorsInAisle.AddRange(doorsInPocket);

                            //无袋型走道
                            if (aislePockets.Count == 0)
                            {
                                // With no pockets, all adjacent doors become the candidate start
                                // doors. The two names now refer to the same list.
                                doorsInPocket = doorList_adj;
                            }

                            //当疏散灯个数大于袋型走道门时，开始检查
                            if (restEvacLightsAndSafetyDoorsInAisle.Count > doorList_adj.Count && doorsInPocket.Count >= 2)
                            {
                                // This chain runs only when the remaining elements outnumber the
                                // adjacent doors and at least two doors are available. For
                                // example, 2 doors plus 3 remaining lights gives 5 > 2, so the
                                // chain is checked from the first door.
                                var safetyDoorAndDistList = CalculateSafetyDoorToEvacuationSign(restEvacLightsAndSafetyDoorsInAisle, doorsInPocket.First(), allEvacLightsAndSafetyDoorsInAisle, distMatGraEle);
                                bool isClosestToSafetyDoor = false;
                                for (int i = 0; i < safetyDoorAndDistList.Count() - 1; i++)
                                {
                                    var firstGraphicElement = safetyDoorAndDistList[i].Key;
                                    var secondGraphicElement = safetyDoorAndDistList[i + 1].Key;
                                    // Here the door flag from the lookup becomes
                                    // OutputReviewResults' door argument and false becomes its
                                    // pocket flag. A pair that includes a door is judged against
                                    // 10 m, and a pair of two lights against 20 m.
                                    double? distance = GetEvacuationSignPathInSpaceGraph(firstGraphicElement, secondGraphicElement, allEvacLightsAndSafetyDoorsInAisle, distMatGraEle, pathMatGraEle, out var path, out var isCloseToSafetyDoor);
                                    if (distance != null && distance != 0)
                                    {
                                        OutputReviewResults(storey, aisle, firstGraphicElement, secondGraphicElement, path, distance.Value, isCloseToSafetyDoor, isClosestToSafetyDoor, ref issueDic);
                                    }
                                }
                            }

                            // II区检查边界拐角
                            var endCurves = evacuationAisle.GetAisleEndCurves();
                            // Corner candidates are boundary vertices that lie on none of the
                            // corridor's end curves (tolerance 1e-6).
                            List<Point2d> aisleVerticesInSpaceWithoutEndCurves = new List<Point2d>();
                            foreach (var contourPoint in vertices) 
                            {
                                if (!endCurves.Any(x => contourPoint.IsPointOnSegment(x, 1e-6)))
                                {
                                    aisleVerticesInSpaceWithoutEndCurves.Add(contourPoint);
                                }
                            }

                            // Corner checks need at least two remaining vertices.
                            if (aisleVerticesInSpaceWithoutEndCurves.Count >= 2)
                            {
                                foreach (var contourPoint in aisleVerticesInSpaceWithoutEndCurves)
                                {
                                    // Every boundary segment passing through the vertex, normally
                                    // the two sides meeting there, gives a separate component, so
                                    // one corner can give two results.
                                    foreach (var curve in boundary.GetBoundarySurface2dCurves(false))
                                    {
                                        if (contourPoint.IsPointOnSegment(curve, 1e-6))
                                        {
                                            Tuple<GraphicElement, List<Point2d>, double> closestEvacLightAndPath = null;
                                            IssuePolyline issuePolyline = null;
                                            ComponentResult result = ComponentResult.不符合;
                                            AnnotationColor annotationColor = AnnotationColor.红色;
                                            Description des = new Description($"位于{storey.StoreyName}层{aisle.Name}内的转角区");
                                            string des_dist;

                                            // Only signs whose snapped point lies on this side are
                                            // compared with the corner.
                                            List<Tuple<long, Point2d, GraphicElement>> curentSegLightAndPads = aisleEvacLightsLocationTuple.FindAll(x => x.Item2.IsPointOnSegment(curve, 1e-6));
                                            if (curentSegLightAndPads.Count > 0)
                                            {
                                                foreach (var lightAndPad in curentSegLightAndPads)
                                                {
                                                    var edgePoint = lightAndPad.Item2;
                                                    List<Point2d> tempTwoPointsList = new List<Point2d> { contourPoint, edgePoint };
                                                    double tempDist = UnitUtils.Mm2MRound(IDBGeometryUtils.CalculateDistance(tempTwoPointsList));
                                                    // The nearest sign is kept by straight-line
                                                    // distance, rounded to metres.
                                                    if (closestEvacLightAndPath == null || tempDist < closestEvacLightAndPath.Item3)
                                                    {
                                                        closestEvacLightAndPath = Tuple.Create(lightAndPad.Item3, tempTwoPointsList, tempDist);
                                                    }
                                                }
                                                des_dist = string.Format("未设置灯光疏散指示标志或与转角的距离大于{0}m", distLimitInEck);
                                                // The corner passes only when the nearest sign is
                                                // within 1 m. For example, 0.8 m passes with a green
                                                // polyline, while 1.3 m fails and keeps the red
                                                // default with no polyline.
                                                if (closestEvacLightAndPath.Item3 <= distLimitInEck && closestEvacLightAndPath.Item2.Count > 0)
                                                {
                                                    result = ComponentResult.符合;
                                                    annotationColor = AnnotationColor.绿色;
                                                    des_dist = string.Format("设置灯光疏散指示标志与转角的距离={0}m，不大于规范规定的{1}", closestEvacLightAndPath.Item3, distLimitInEck.ToMString());
                                                    issuePolyline = IssueModelUtils.GetIssuePolyline(closestEvacLightAndPath.Item2.Select(x => x.To3d(storey.Elevation)).ToList(), string.Format("该侧距离走道转角最近的灯光疏散指示标志距离 = {0}m", closestEvacLightAndPath.Item3), PolylineType.距离, annotationColor);
                                                }
                                            }
                                            else
                                            {
                                                // A side with no sign on it fails.
                                                des_dist = "未设置灯光疏散指示标志";
                                            }
                                            des.Append(des_dist, Separator.Comma);

                                            IssueAnnotation issueAnnotation = new IssueAnnotation();
                                            // For failing corners issuePolyline is still null when
                                            // it is added here.
                                            issueAnnotation.AddIssuePolyline(issuePolyline);
                                            // Corner results are attached to the corridor space,
                                            // not to a light.
                                            Component component = IssueModelUtils.GetComponent(result, aisle, des, null, issueAnnotation);
                                            issueDic.AddComponent(new IssueCaseInfo("2", des), component);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Results from the missing-lights, door, height, spacing and corner checks all end up
            // in this single model.
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 计算安全门到疏散指示标志的距离并从小到大排序
        /// </summary>
        public static List<KeyValuePair<GraphicElement, double>> CalculateSafetyDoorToEvacuationSign(List<GraphicElement> evacLightAndSafetyDoor, Door startsafetyDoor, List<GraphicElement> storeyAllGraphicElementList, double[,] distMatGraEle)
        {
            // Keyed by element, so an element listed twice is kept once with its last distance.
            Dictionary<GraphicElement, double> safetyDoorAndDist = new Dictionary<GraphicElement, double>();
            // Indices must come from the same list that ordered the matrix. If the start door is
            // not in it, the result is empty.
            int safetyDoorIndex = storeyAllGraphicElementList.FindIndex(x => x == startsafetyDoor);
            if (safetyDoorIndex != -1)
            {
                foreach (var evacLightsNotInPocketAisle in evacLightAndSafetyDoor)
                {
                    int evacLightIndex = storeyAllGraphicElementList.FindIndex(x => x == evacLightsNotInPocketAisle);
                    // Elements absent from the matrix list are left out rather than given a
                    // distance.
                    if (evacLightIndex != -1)
                    {
                        double safetyDoorToEvacLightDist = distMatGraEle[safetyDoorIndex, evacLightIndex];
                        safetyDoorAndDist[evacLightsNotInPocketAisle] = safetyDoorToEvacLightDist;
                    }
                }
            }
            // The list is sorted ascending by distance; OrderBy is stable, so ties keep dictionary
            // enumeration order.
            return safetyDoorAndDist.OrderBy(x => x.Value).ToList();
        }

        /// <summary>
        /// 获取空间图中两个构件的道路结果
        /// </summary>
        public static double? GetEvacuationSignPathInSpaceGraph(GraphicElement graphicElement1, GraphicElement graphicElement2, List<GraphicElement> allEvacLightsAndSafetyDoorsInAisle, double[,] distMatGraEle, List<Point2d>[,] pathMatGraEle, out List<Point2d> path, out bool isClosestToSafetyDoor)
        {
            double? distance = null;
            path = null;
            // The flag is true only when at least one element is a Door; two lights, or any other
            // pair of types, leave it false.
            isClosestToSafetyDoor = false;
            // 判断那个点接近安全出口
            if (graphicElement1 is Lighting && graphicElement2 is Lighting)
            {
                isClosestToSafetyDoor = false;
            }
            else if (graphicElement1 is Door || graphicElement2 is Door)
            {
                isClosestToSafetyDoor = true;
            }

            // Positions are looked up in the list that ordered the matrices, so they index
            // distMatGraEle and pathMatGraEle directly.
            int element1Index = allEvacLightsAndSafetyDoorsInAisle.FindIndex(x => x == graphicElement1);
            int element2Index = allEvacLightsAndSafetyDoorsInAisle.FindIndex(x => x == graphicElement2);

            if (element1Index != -1 || element2Index != -1)
            {
                // Distance and path are read straight from the matrices; a pair the graph could
                // not connect reads 0 and a null path.
                distance = distMatGraEle[element1Index, element2Index];
                path = pathMatGraEle[element1Index, element2Index];
            }
            return distance;
        }

        /// <summary>
        /// 输出评审结果
        /// </summary>
        public static void OutputReviewResults(Storey storey, Space space, GraphicElement graphElement1, GraphicElement graphElement2, List<Point2d> path, double distance, bool isClosestToSafetyDoor, bool isPocketArea, ref IssueDic issueDic)
        {
            // The limit is 10 m when either flag is true and 20 m otherwise. A door–light pair at
            // 12 m fails, while two lights 15 m apart outside a pocket pass.
            double distlimmit = isClosestToSafetyDoor ? distLimitInPocket : (isPocketArea ? distLimitInPocket : distLimitNormal);
            string des_pocketArea = isPocketArea ? "袋形走道内" : string.Empty;
            string des_closestToDoor = isClosestToSafetyDoor ? "距离安全出口" : "之间";
            Description des = new Description($"位于{storey.StoreyName}层{space.Name}内{des_pocketArea}的灯光疏散指示标志{des_closestToDoor}的距离为{distance}m");
            ComponentResult result;
            AnnotationColor annotationColor = AnnotationColor.红色;
            // A distance exactly equal to the limit passes.
            if (distance > distlimmit)
            {
                result = ComponentResult.不符合;
                des.Append($"大于规范规定的{distlimmit.ToMString()}", Separator.Comma);
            }
            else
            {
                result = ComponentResult.符合;
                annotationColor = AnnotationColor.绿色;
                des.Append($"不大于规范规定的{distlimmit.ToMString()}", Separator.Comma);
            }
            var mainObjs = graphElement1;
            List<GraphicElement> relatedObjs = new List<GraphicElement> { graphElement2 };
            // When the first element is a door, the second one becomes the main object and the
            // door becomes the related one.
            if (graphElement1 is Door)
            {
                mainObjs = graphElement2;
                relatedObjs = new List<GraphicElement> { graphElement1 };
            }
            // The path is drawn at the storey elevation so the 2D route appears on the right
            // level.
            IssuePolyline issuePolyline = IssueModelUtils.GetIssuePolyline(path.Select(x => x.To3d(storey.Elevation)).ToList(), $"灯光疏散指示标志{des_closestToDoor}的距离 = {distance}m", PolylineType.距离, annotationColor);
            IssueAnnotation issueAnnotation = new IssueAnnotation();
            issueAnnotation.AddIssuePolyline(issuePolyline);
            Component component = IssueModelUtils.GetComponent(result, mainObjs, des, relatedObjs, issueAnnotation);
            issueDic.AddComponent(new IssueCaseInfo("2", des), component);
        }
        /// <summary>
        /// Fills symmetric distance and path matrices for every pair of elements, routed through
        /// the storey graph rather than the corridor's own graph.
        /// </summary>
        private static void GetGraphicElementsDistPathMatInSpaceGraph(Storey storey, List<GraphicElement> graEleList, double offset, out double[,] distMat, out List<Point2d>[,] pathMat)
        {
            // Element locations and routes both come from the storey graph; an element with no
            // location there gets no entries.
            StoreyGraph graph = ModelGraph.GetStoreyGraph(storey);

            //轮廓和构件的距离
            List<Point2d?> points = graEleList.Select(x => graph.GetGraphicElementLocation(x)).ToList();
            // The matrices are square in the element count. The diagonal stays 0, and the path
            // stays null there and for any pair without a graph path or without a location.
            int count = graEleList.Count;
            distMat = new double[count, count];
            pathMat = new List<Point2d>[count, count];
            // Only the upper triangle is computed and mirrored: for three elements the pairs are
            // (0,1), (0,2) and (1,2).
            for (int i = 0; i < count - 1; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    var startPoint = points[i];
                    var endPoint = points[j];
                    if (startPoint.HasValue && endPoint.HasValue && graph.Evaluate(startPoint.Value, endPoint.Value, out var path))
                    {
                        // The route length is converted from millimetres and rounded to metres,
                        // matching the units of the limit constants.
                        double dist = UnitUtils.Mm2MRound(IDBGeometryUtils.CalculateDistance(path));

                        //矩阵赋值
                        distMat[i, j] = dist;
                        distMat[j, i] = dist;
                        pathMat[i, j] = path;
                        pathMat[j, i] = path;
                    }
                }
            }
        }
    }
}
