/*
 * Checks staircases and front rooms against evacuation-stair rules and a gas-pipe rule, and
 * collects pass or NG components per rule description into an IssueDic that is returned as an
 * IssueModel. Inspect loads the model elements and then runs per-room checks in order: opening
 * distances, shutters, outer-wall daylighting, forbidden rooms, and obstacles. The last two run
 * only when a Stair lies inside the room, and corridor rooms stop after the shutter check.
 * CheckStairObstacles builds semicircular helper curves from a railing, groups them by level, and
 * tests doors, windows and walls against them. A second loop over the same rooms then checks gas
 * pipes and valves.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// Registered under the clause index in the attribute. Inspect is the entry point, and the
    /// other members are helpers that only it calls.
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-6.4.1")]
    public class Check6_4_1 : ClauseInspector
    {
        /// <summary>
        /// Selects whether GetInvalidObjsString lists element names or type names.
        /// </summary>
        private enum StringType
        {
            Name,
            TypeName
        }
        /// <summary>
        /// Builds every component in one call. Each rule description is created once, and
        /// components are filed against it under a case number, so all rooms' results for one rule
        /// share a group.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issues = new IssueDic();
            //检查条文
            #region 疏散楼梯间的采光
            var stCases = _data.Get<Stair>();
            List<Door> doors = _data.Get<Door>();
            List<Window> windows = _data.Get<Window>();
            var railings = _data.Get<Railing>();
            var outsideWindows = CheckUtils.GetOutsideWindow();
            var outsideDoors = CheckUtils.GetOutsideDoor();
            // Open spaces are dropped here. These rooms feed outer-wall detection and the
            // forbidden-room search, but the list of rooms checked comes from the staircase and
            // front-room lists.
            var rooms = _data.GetRooms().FindAll(o => !o.Is(SpaceCategory.Open));
            var walls = _data.Get<Wall>();
            var outerWalls = WallUtils.GetOuterWalls(_data.Get<Storey>(), walls, rooms);
            var stCaseWallsDic = CheckUtils.GetSpaceToWallDic();
            var stCaseRooms = StaircaseUtils.GetStaircase();
            var fronRooms = FrontRoomUtils.GetFrontRoom();

            // Staircases come first and front rooms after. Both the evacuation section and the
            // gas-pipe section iterate this same list.
            List<Space> checkRooms = new List<Space>();
            checkRooms.AddRange(stCaseRooms);
            checkRooms.AddRange(fronRooms);

            Description descNaturalLightingAndVentilation =
                new Description("疏散楼梯间应能天然采光和自然通风，并宜靠外墙设置", false);
            Description descDistanceNotLessThanOne = new Description(
                "楼梯间、前室及合用前室外墙上的窗口与两侧门、窗、洞口最近边缘的水平距离不应小于1.0m", false);
            Description descNotContain = new Description($"楼梯间内不应设置烧水间、可燃材料储藏室、垃圾道",
                false);
            Description decObstacle = new Description("楼梯间内不应有影响疏散的凸出物或其他障碍物", false);
            Description desc1 = new Description("封闭楼梯间、防烟楼梯间及其前室，不应设置卷帘", false);
            foreach (var ckRoom in checkRooms)
            {
                // The dictionary indexer throws KeyNotFoundException when a room has no entry, so
                // the map must cover every staircase and front room.
                var stCaseWallIds = stCaseWallsDic[ckRoom.Id];
                var outWallInStCase =
                    outerWalls.FindAll(o => stCaseWallIds.Contains(o.Id));
                // Openings on this room's outer walls are split by whether they connect to the
                // room. Connected ones are the room's own openings, and the rest are the
                // neighbouring openings they are measured against.
                var outWindows = outsideWindows.FindAll(o =>
                    WallUtils.HostWall(o, outWallInStCase) != null &&
                    o.ConnectToSpace(ckRoom));
                var outDoors = outsideDoors.FindAll(o => WallUtils.HostWall(o, outWallInStCase) != null
                                                          && o.ConnectToSpace(ckRoom));
                List<GraphicElement> qcs = new List<GraphicElement>();
                qcs.AddRange(outWindows);
                qcs.AddRange(outDoors);
                var outInterWindows = outsideWindows.FindAll(o =>
                    WallUtils.HostWall(o, outWallInStCase) != null && !o.ConnectToSpace(ckRoom));
                var outInterDoors = outsideDoors.FindAll(o => WallUtils.HostWall(o, outWallInStCase) != null
                                                               && !o.ConnectToSpace(ckRoom));
                List<GraphicElement> iQcs = new List<GraphicElement>();
                iQcs.AddRange(outInterWindows);
                iQcs.AddRange(outInterDoors);
                // Millimetres, as the Mm2MRoundString calls show it in metres, matching the 1.0m
                // distance in the rule text.
                double minDistance = 1000;
                // precheck and desc belong to the room, not to one opening. After one opening
                // fails, precheck stays NG, and every later failing opening appends to the same
                // desc.
                ComponentResult precheck = ComponentResult.Pass;
                Description desc = new Description(ckRoom.Name ?? "", true);
                foreach (var qc in qcs)
                {
                    double canCheckRange = double.MaxValue;
                    List<GraphicElement> iElements = new List<GraphicElement>();
                    GraphicElement canCheckedEle = null;
                    foreach (var iQc in iQcs)
                    {
                        // A null segment means no distance was obtained for the pair, so that
                        // neighbour is ignored entirely.
                        Segment2d distanceSeg = DistanceUtils.GetGraphicElementsDistance(qc, iQc);
                        if (distanceSeg == null)
                        {
                            continue;
                        }

                        double dis = distanceSeg.GetLength();
                        // iElements gathers every neighbour under the limit, while canCheckedEle
                        // tracks the single nearest one. Example: neighbours at 600 and 1400 give
                        // iElements holding the 600 one and canCheckRange 600, so the opening
                        // fails and the text reports the 600 distance in metres.
                        if (DoubleExtend.IsLess(dis, minDistance))
                        {
                            iElements.Add(iQc);
                        }
                        if (DoubleExtend.IsLess(dis, canCheckRange))
                        {
                            canCheckRange = dis;
                            canCheckedEle = iQc;
                        }
                    }

                    if (DoubleExtend.IsLess(canCheckRange, minDistance))
                    {
                        precheck = ComponentResult.NG;
                        desc.Append(
                            $"内的{qc.TypeName}与{canCheckedEle.TypeName}的水平距离为{UnitUtils.Mm2MRoundString(canCheckRange)}" +
                            $"大于{UnitUtils.Mm2MRoundString(minDistance)}的要求");

                        var component = IssueModelUtils.GetComponent(precheck, qc, desc, iElements);
                        issues.AddComponent(new IssueCaseInfo("0", descDistanceNotLessThanOne), component);
                    }
                }

                // The single pass component is emitted only when the room has its own openings and
                // none failed. A room without openings gets no component for this rule.
                if (qcs.Any() && precheck == ComponentResult.Pass)
                {
                    desc.Append($"内的窗口与两侧门、窗、洞口最近边缘的水平距离满足大于{UnitUtils.Mm2MRoundString(minDistance)}的要求");
                    var component = IssueModelUtils.GetComponent(precheck, ckRoom, desc);
                    issues.AddComponent(new IssueCaseInfo("0", descDistanceNotLessThanOne), component);
                }

                // Only shutter doors that connect to this room count.
                var doors1 = doors.FindAll(o => o.DoorCategory == DoorCategory.Shutter)
                    .FindAll(o => o.ConnectToSpace(ckRoom));
                var check = ComponentResult.Pass;
                Description doorDesc = new Description(ckRoom.Name + "内", true);
                if (doors1.Any())
                {
                    check = ComponentResult.NG;
                    var typeStr = GetInvalidObjsString(doors1.ConvertAll(o => (GraphicElement)o),
                        StringType.TypeName);
                    doorDesc.Append($"设置了{typeStr}，不满足要求");
                }
                else
                {
                    doorDesc.Append("没有设置卷帘，满足要求");
                }



                // A component is filed for every room either way. The offending shutters are its
                // related objects, an empty list when the room passes.
                var doorComp = IssueModelUtils.GetComponent(check, ckRoom, doorDesc, doors1);
                issues.AddComponent(new IssueCaseInfo("0", desc1), doorComp);

                // Corridor-category rooms end here and get no outer-wall, forbidden-room or
                // obstacle result.
                if (ckRoom.Is(SpaceCategory.Corridor))
                {
                    continue;
                }

                #region 与外墙的关系
                Description outWallRelDesc = new Description(ckRoom.Name ?? "", true);
                // The two failure messages are appended independently, so a room can report both
                // missing outer walls and missing openings.
                if (!outWallInStCase.Any())
                {
                    outWallRelDesc.Append("未靠外墙设置");
                }

                if (!qcs.Any())
                {
                    outWallRelDesc.Append("未设置能天然采光和自然通风的外窗", outWallRelDesc.IsValid() ? Separator.Comma : Separator.Space);
                }

                // Pass is chosen only when the description still reports not valid after the two
                // conditional appends above. The same test chose the comma separator when the
                // first message was already present.
                var outWallRelCheck = ComponentResult.NG;
                if (!outWallRelDesc.IsValid())
                {
                    outWallRelCheck = ComponentResult.Pass;
                    outWallRelDesc.Append("靠外墙设置，且满足能天然采光和自然通风");
                }

                var outWallRelComp =
                    IssueModelUtils.GetComponent(outWallRelCheck, ckRoom, outWallRelDesc, qcs);
                issues.AddComponent(new IssueCaseInfo("0", descNaturalLightingAndVentilation), outWallRelComp);

                #endregion

                #region 是否有障碍物
                //不允许设置的空间
                var roomStr = new List<String> { "烧水间", "可燃材料储藏室", "垃圾道" };
                //检查条文包含类型的空间
                var checkRoom1 = rooms.FindAll(o => roomStr.Any(x => o.Name.Contains(x)) && StoreyUtils.IsSameStorey(o, ckRoom));
                // Only the first Stair inside the room is used. When there is none, neither the
                // forbidden-room nor the obstacle component is filed for this room.
                var stCase = stCases.Find(o => SpaceUtils.IsInSpace(o, ckRoom));
                if (stCase != null)
                {
                    var stCaseGeo = new IDBGeometry(stCase);
                    // Corners of the top face of the stair's bounding box become boundary lines
                    // flattened to 2D, giving the plan footprint of the stair box.
                    var stCaseTopCurves = CheckUtils.SurfaceEckPtsToBoundary(
                            BoundingBox3dUtils.GetTopSurfacePoints(stCaseGeo.GetBoundingBox()))
                        .ConvertAll(o => LineUtils.To2d(o));
                    BoundarySurface2d bSurf2d = new BoundarySurface2d();
                    stCaseTopCurves.ForEach(o => bSurf2d.AppendBoundary(o));
                    var roomList = new List<GraphicElement>();
                    foreach (var checkRoomTemp in checkRoom1)
                    {
                        // Only start points of the curves in the first boundary loop are tested. A
                        // candidate room is listed when any of those vertices lies inside the
                        // stair footprint.
                        var roomPoints = JsonConverter.ConvertJsonToBoundaryLoops2d(checkRoomTemp.BoundaryLoops).First().Select(o => o.GetStartPoint()).ToList();
                        if (roomPoints.Any(o => bSurf2d.Contains(o)))
                        {
                            roomList.Add(checkRoomTemp);
                        }
                    }
                    var roomCheck = ComponentResult.Pass;
                    Description roomDesc = new Description(ckRoom.Name + "内", true);
                    if (roomList.Any())
                    {
                        roomCheck = ComponentResult.NG;
                        // Uses the default StringType.Name, so the message lists room names rather
                        // than type names.
                        var typeStr = GetInvalidObjsString(roomList);
                        roomDesc.Append($"设置了{typeStr}，不满足要求");
                    }
                    else
                    {
                        roomDesc.Append("没有设置烧水间、可燃材料储藏室、垃圾道，满足要求");
                    }

                    var roomComp = IssueModelUtils.GetComponent(roomCheck, ckRoom, roomDesc, roomList);
                    issues.AddComponent(new IssueCaseInfo("0", descNotContain), roomComp);
                    #endregion

                    #region 检查阻碍物

                    var physicCheck = ComponentResult.Pass;
                    Description physicDesc = new Description(ckRoom.Name + "内", true);
                    // Doors and windows are limited to those connecting to the room. Walls are
                    // every wall on the room's storey, not only its bounding walls.
                    var stCaseDoors = doors.FindAll(o => o.ConnectToSpace(ckRoom));
                    var stCaseWindows = windows.FindAll(o => o.ConnectToSpace(ckRoom));
                    var roomWalls = walls.FindAll(o => StoreyUtils.IsSameStorey(o, ckRoom));
                    // The call returns true exactly when relatedObjs is non-empty, and the list is
                    // passed on as the component's related objects.
                    if (CheckStairObstacles(stCase, stCaseDoors, stCaseWindows, roomWalls, railings, out var relatedObjs))
                    {
                        physicCheck = ComponentResult.NG;
                        var typeStr = GetInvalidObjsString(relatedObjs, StringType.TypeName);
                        physicDesc.Append($"有影响疏散的{typeStr}，不满足要求");
                    }
                    else
                    {
                        physicDesc.Append("没有影响疏散的凸出物或其他障碍物，满足要求");
                    }

                    var physicComp = IssueModelUtils.GetComponent(physicCheck, ckRoom, physicDesc, relatedObjs);
                    issues.AddComponent(new IssueCaseInfo("0", decObstacle), physicComp);

                    #endregion
                }
            }
            #endregion

            #region 6.4.2
            Description desc2 = new Description(
             "封闭楼梯间、防烟楼梯间及其前室内禁止穿过或设置可燃气体管道。敞开楼梯间内不应设置可燃气体管道，当住宅建筑的敞开楼梯间内确需设置可燃气体管道和可燃气体计量表时，应采用金属管和设置切断气源的阀门",
             false);
            var pipes = _data.Get<GasPipe>();
            // Produces pipe and crossed-space pairs for the checked rooms. The lambda supplies
            // each room's name.
            var check4SpaceResult =
                CrossCheckUtils.CheckPipeCrossGraphicElement(pipes.ConvertAll(p => (DistributionFlowElement)p), checkRooms, t => t.Name);
            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var valves = _data.Get<Valve>();
            foreach (var checkRoom in checkRooms)
            {
                Description roomDesc = new Description(checkRoom.Name + "内", false);
                var result = ComponentResult.Pass;
                var relObj = new List<GraphicElement>();
                // Matching is by entity reference, so only results for this exact room are taken.
                var spCheckResults = check4SpaceResult.FindAll(o => o.Item2.Entity == checkRoom);
                // Prefers a pipe that is not a metal gas pipe with connected valves, and falls
                // back to the first result only when all are such pipes. Example: a metal pipe
                // with a valve and a plastic pipe both cross the room, so the plastic one is
                // reported.
                var spCheckResult =
                    spCheckResults.Find(o => !(o.Item1 is GasPipe g && g.MaterialType == MaterialType.Metal &&
                                               FireProtectionUtils.ConnectValves(g, valves).Any())) ??
                    spCheckResults.FirstOrDefault();
                if (spCheckResult == null)
                {
                    roomDesc.Append("没有穿过或设置可燃气体管道，满足要求");
                }
                else
                {
                    //判断是否是住宅建筑且为敞开楼梯间
                    if (BuildingInfoUtils.IsResidence(buildingInfo) &&
                        checkRoom.IsGivenSpace(SpaceCategory.Stair, out var stair) &&
                        StaircaseUtils.IsOpenStaircase(stair))
                    {
                        // Reached only for an open staircase in a residential building, where a
                        // gas pipe is allowed if it is metal and has a shut-off valve.
                        var gasPipe = spCheckResult.Item1 as GasPipe;
                        roomDesc.Append($"住宅建筑的敞开{stair.Name}设置了{gasPipe.Name}时", "");
                        List<Valve> ventHoleHasConnValves = FireProtectionUtils.ConnectValves(gasPipe, valves);
                        //判断是否是金属管，需要设置切断气源的阀门
                        if (gasPipe.MaterialType == MaterialType.Metal && ventHoleHasConnValves.Any())
                        {
                            roomDesc.Append("采用了金属管和设置切断气源的阀门，满足要求", Separator.Comma);
                            relObj.AddRange(ventHoleHasConnValves);
                        }
                        else
                        {
                            result = ComponentResult.NG;
                            roomDesc.Append("未采用金属管和设置切断气源的阀门，不满足要求", Separator.Comma);
                        }
                    }
                    else
                    {
                        result = ComponentResult.NG;
                        roomDesc.Append($"设置了{spCheckResult.Item1.Name}，不满足要求");
                    }
                }

                // The reported pipe is attached in both the pass and NG cases. Valves are added
                // only when the residential exception passes.
                if (spCheckResult != null)
                {
                    relObj.Add(spCheckResult.Item1);
                }

                var component = IssueModelUtils.GetComponent(result, checkRoom, roomDesc, relObj);
                // Gas-pipe results use their own case number and description, separate from the
                // stair-layout checks above.
                issues.AddComponent(new IssueCaseInfo("2", desc2), component);
            }
            #endregion
            return new IssueModel(issues);
        }

        /// <summary>
        /// Decides whether doors, windows or walls intrude into the stair's walking path. It draws
        /// semicircles of step-clearance radius at the vertices of one railing's plan outline,
        /// grouped by level, and tests each element against levels below its own top. Results go to
        /// relatedObjs.
        /// </summary>
        private bool CheckStairObstacles(Stair stair, List<Door> doors, List<Window> windows, List<Wall> walls,
            List<Railing> railings,
            out List<GraphicElement> relatedObjs)
        {
            relatedObjs = new List<GraphicElement>();

            var relatedSteps = StairUtils.GetRelatedSteps(stair);

            // The key is a level derived from a handrail point's height minus the handrail height.
            // The values are the helper semicircles placed at that level.
            Dictionary<double, List<ICurve2d>> stepLines = new Dictionary<double, List<ICurve2d>>();


            var relRailings = StairUtils.GetRailings(stair, railings);
            //寻找最短的
            double maxLength = double.MaxValue;
            // Holds the handrail height of the chosen railing, not a minimum over railings.
            double minHeight = 0;
            List<Segment3d> maxLengthSegment3d = new List<Segment3d>();
            // Picks the railing with the shortest total length of non-vertical segments. Despite
            // its name, maxLength ends up holding that shortest length.
            foreach (var railing in relRailings)
            {
                var segment3ds = CurveUtils.GetSegment3d(railing.PathLoops)
                    .FindAll(o => !o.IsVertical());
                var length = segment3ds.Sum(o => o.GetLength());
                if (DoubleExtend.IsLess(length, maxLength))
                {
                    maxLength = length;
                    minHeight = railing.HandrailHeight;
                    maxLengthSegment3d = segment3ds;
                }
            }

            // No railing, or only vertical segments, means no path to test. The result is false
            // with an empty relatedObjs.
            if (!maxLengthSegment3d.Any())
            {
                return false;
            }

            var curves = maxLengthSegment3d.ConvertAll(o => o.To2d());
            // The added segment joins the first start point to the last end point, so the sorted
            // chain closes into a loop. Only the first chain SortSegment2d returns is kept.
            curves.Add(new Segment2d(curves.First().GetStartPoint(), curves.Last().GetEndPoint()));
            var lineLoop = CurveUtils.MergeCollinearSegments(CurveUtils
                .SortSegment2d(curves.ConvertAll(o => o as Segment2d)).First()
                .ConvertAll(o => (ICurve2d)o));

            // The longest merged segment fixes the run direction, and its two ends decide which
            // way each semicircle faces.
            var firstLine = lineLoop.OrderByDescending(o => o.GetStartPoint().Distance(o.GetEndPoint())).First();
            var handrailEnds = new List<Point2d> { firstLine.GetStartPoint(), firstLine.GetEndPoint() };
            // The semicircle radius is the largest TrdClearance among the stair's steps.
            var autoWidth = relatedSteps.Max(o => o.TrdClearance);
            var handrail3dPoints = maxLengthSegment3d.Select(o => o.GetStartPoint()).ToList();

            //构建左侧和右侧扶手对应的辅助线
            foreach (var ekPt in lineLoop.Select(o => o.GetStartPoint()).ToList())
            {
                if (!handrail3dPoints.Any())
                {
                    continue;
                }

                // The unit direction of the longest segment is flipped by pi when the vertex is
                // nearer that segment's end point, so the semicircle faces away from the near end.
                var normalVector = LineUtils.UnitVector(firstLine as Segment2d);
                if (Point2dUtils.IsAlmostEqualTo(
                        handrailEnds.OrderBy(o => o.Distance(ekPt)).First(), firstLine.GetEndPoint()))
                {
                    normalVector = normalVector.Rotate(Math.PI);
                }

                // Each vertex gets a semicircle and a level key. Example: the nearest 3D handrail
                // point has Z 3900 and the handrail height is 900, so the semicircle is filed
                // under key 3000. The rounding keeps nearly equal heights from producing separate
                // keys.
                var semiCircle = CurveUtils.GetSemiCircle(ekPt, autoWidth.Value, normalVector);
                //1mm为误差处理
                var handrailHeight = UnitUtils.RoundAwayFromZero(handrail3dPoints
                    .OrderBy(o => o.To2d().Distance(ekPt)).First().Z, 1) - minHeight;

                //按楼梯高度分层 用于后续的相关性判断
                if (stepLines.ContainsKey(handrailHeight))
                {
                    stepLines[handrailHeight].Add(semiCircle);
                }
                else
                {
                    stepLines.Add(handrailHeight, new List<ICurve2d> { semiCircle });
                }
            }

            if (stepLines.Any())
            {
                //寻找与门相交的辅助线
                foreach (var door in doors)
                {
                    var doorGeo = new IDBGeometry(door);
                    var doorBox = doorGeo.GetBoundingBox();
                    var doorLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(door.BoundaryLoops);
                    foreach (var value in stepLines)
                    {
                        // A door whose bounding-box top is at or below a level cannot block that
                        // level and is skipped for it.
                        if (DoubleExtend.IsNotGreater(doorBox.Max.Z, value.Key))
                        {
                            continue;
                        }

                        foreach (var doorLoop in doorLoops)
                        {
                            if (CurveUtils.IsInserted(doorLoop, value.Value))
                            {
                                relatedObjs.Add(door);
                                // The break only leaves the loop scan. A door crossing semicircles
                                // at several levels is added once per level, and
                                // GetInvalidObjsString later drops the repeated names.
                                break;
                            }
                        }
                    }
                }

                //寻找与窗户相交的辅助线
                foreach (var window in windows)
                {
                    var windowGeo = new IDBGeometry(window);
                    // Windows are tested by the outline of their bounding-box top face against
                    // every level, with no height filter.
                    var windowTopCurves = BoundingBox3dUtils.GetTopSurfaceCurves(windowGeo.GetBoundingBox());
                    foreach (var value in stepLines)
                    {
                        if (CurveUtils.IsInserted(windowTopCurves, value.Value))
                        {
                            relatedObjs.Add(window);
                            break;
                        }
                    }
                }

                //判断与同楼层是否相交
                var firstStorey = StoreyUtils.GetFirstStorey();
                // Each entry pairs a step's top Z with the 2D corners of its box top face. It is
                // used to exempt first-storey walls that sit under a step.
                List<KeyValuePair<double, List<Point2d>>> stepGeoDic = new List<KeyValuePair<double, List<Point2d>>>();
                // Step tops are collected only for a stair on the first storey. Elsewhere the
                // list stays empty and no wall is exempted.
                if (stair.IsOnStorey(firstStorey))
                {
                    foreach (var step in relatedSteps)
                    {
                        var stepGeo = new IDBGeometry(step);
                        var stepBox = stepGeo.GetBoundingBox();
                        var stepTopLine = BoundingBox3dUtils.GetTopSurfacePoints(stepBox)
                            .ConvertAll(o => o.To2d());
                        stepGeoDic.Add(new KeyValuePair<double, List<Point2d>>(stepBox.Max.Z, stepTopLine));
                    }
                }

                foreach (var ele in walls)
                {
                    var eleGeo = new IDBGeometry(ele);
                    var eleBox = eleGeo.GetBoundingBox();

                    //如果在同一层，就检查，检查在上去的那个平面的关联性 
                    if (ele.IsOnStorey(firstStorey))
                    {
                        bool canCheck = true;
                        var topPointsOfEle = BoundingBox3dUtils.GetTopSurfacePoints(eleBox);
                        // A first-storey wall is exempt when a top corner of its box lies inside a
                        // step's top outline and the wall top is not above that step top.
                        foreach (var stepGeo in stepGeoDic)
                        {
                            if (topPointsOfEle.Any(o =>
                                    CurveUtils.IsPointInPolygon2d(o.To2d(), stepGeo.Value)))
                            {
                                if (DoubleExtend.IsNotGreater(eleBox.Max.Z, stepGeo.Key))
                                {
                                    canCheck = false;
                                    break;
                                }
                            }
                        }

                        if (!canCheck)
                        {
                            continue;
                        }
                    }

                    // Other walls are tested by their face lines, only against levels below the
                    // wall top, and are added at most once.
                    var eleFaceCurves = WallUtils.GetWallFaceLine(ele).ConvertAll<ICurve2d>(o => o.To2d());
                    foreach (var value in stepLines)
                    {
                        if (DoubleExtend.IsNotGreater(eleBox.Max.Z, value.Key))
                        {
                            continue;
                        }

                        if (!CurveUtils.IsCrossed(eleFaceCurves, value.Value))
                        {
                            continue;
                        }

                        relatedObjs.Add(ele);
                        break;
                    }
                }
            }


            return relatedObjs.Any();
        }

        /// <summary>
        /// Turns offending elements into one message fragment of distinct names or type names, kept
        /// in first-seen order. Example: two shutters of the same type and one other door type
        /// yield two entries.
        /// </summary>
        private static string GetInvalidObjsString(List<GraphicElement> objs,
            StringType stringType = StringType.Name)
        {
            Description desc = new Description("", true);
            List<string> haveStrings = new List<string>();
            foreach (var graphicElement in objs)
            {
                var addString = graphicElement.Name;
                if (stringType == StringType.TypeName)
                {
                    addString = graphicElement.TypeName;
                }

                if (!haveStrings.Contains(addString))
                {
                    haveStrings.Add(addString);
                    // The first entry is appended with a space separator and later ones with a
                    // comma, using the description's validity to tell whether anything was added
                    // yet.
                    desc.Append(addString, desc.IsValid() ? Separator.Comma : Separator.Space);
                }
            }

            return desc.ToString();
        }
    }
}
