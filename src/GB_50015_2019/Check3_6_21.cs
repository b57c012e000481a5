/*
 * Flags two layouts of cold and hot water pipes: a horizontal cold pipe that lies parallel to a
 * hot pipe, is level with or higher than it, and overlaps its plan outline; and a sanitary fixture
 * whose cold and hot connection pipes sit in a given turning order relative to the direction from
 * the fixture to its room's location point. Inspect runs both checks and turns each hit into an
 * issue component. The first check fills two per-instance caches, of pipe centrelines and of plan
 * outlines keyed by pipe Id, and the parallel and overlap tests read from them. So the caches must
 * be loaded for both pipes before those tests run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    [ClauseIndex(Number = "GB 50015-2019-3.6.21")]
    public class Check3_6_21 : ClauseInspector
    {
        /// <summary>
        /// Returns null when the model has no water pipes at all. Otherwise it returns an
        /// IssueModel whose two case descriptions share case id "2" and the ignorable-suspicious
        /// legend in plan view.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();

            var allWaterPipes = _data.Get<WaterPipe>();
            if (allWaterPipes.Count == 0)
            {
                return null;
            }
            var sanitaryTerminals = _data.Get<SanitaryTerminal>();
            var allSpaces = _data.Get<Space>();

            // The hot and cold lists are filtered separately, so pipes matching neither predicate
            // take no part in the first check.
            var hotPipes = allWaterPipes.FindAll(t => WaterPipeUtils.IsHotPipe(t));
            var coldPipes = allWaterPipes.FindAll(t => WaterPipeUtils.IsColdPipe(t));
            var des1 = new Description("室内冷水管位于热水管上方", false);
            // Each cold pipe is paired with every hot pipe it fails against, so one cold pipe can
            // produce several issue components.
            var parallelUpdown =  CheckParallelUpDown(coldPipes, hotPipes);
            foreach (var tuple in parallelUpdown)
            {
                var coldPipe = tuple.Item1;
                var relateObject = new List<GraphicElement>(){tuple.Item2};
                var des2 = new Description(coldPipe.GetStorey().StoreyName + "层的室内冷水管位于热水管上方", false);
                // The cold pipe is the flagged component; the offending hot pipe is attached only
                // as a related object.
                var component = IssueModelUtils.GetComponent(coldPipe, des2, relateObject);
                issueDic.AddComponent(new IssueCaseInfo("2", des1, LegendId.白色可忽略可疑问题, ViewType.平面视图), component);
            }

            var des3 = new Description("卫生器具的冷水连接管，在热水连接管的左侧", false);
            // All pipes are passed in here because the cold and hot pipes are chosen per fixture
            // from its own connections, not from the lists above.
            var terminalsConnector = CheckSanitaryTerminalConnectorPipe(sanitaryTerminals, allWaterPipes, allSpaces);
            foreach (var tuple in terminalsConnector)
            {
                var sanitaryTerminal = tuple.Item1;
                var coldPipe = tuple.Item2;
                var  hotPipe = tuple.Item3;
                // The flagged component is the cold pipe; the hot pipe and the fixture are shown
                // as related objects.
                var relateObjects = new List<GraphicElement>(){hotPipe, sanitaryTerminal};
                var stroey = sanitaryTerminal.GetStorey();
                var typeName = sanitaryTerminal.SanitaryTerminalType.ToDescription();
                var des2 = new Description(stroey.StoreyName + "层" + typeName + "冷水管位于热水管左侧", false);
                var component = IssueModelUtils.GetComponent(coldPipe, des2, relateObjects);
                issueDic.AddComponent(new IssueCaseInfo("2", des3, LegendId.白色可忽略可疑问题, ViewType.平面视图), component);
            }

            return new IssueModel(issueDic, null);
        }

        /// <summary>
        /// Centreline cache keyed by pipe Id; it holds entries for the life of the inspector
        /// instance, not just one Inspect call.
        /// </summary>
        Dictionary<long, Segment3d> m_Dic = new Dictionary<long, Segment3d>();
        /// <summary>
        /// Plan-outline cache keyed by pipe Id, holding the four rectangle edges built by
        /// GetPipeBoundary.
        /// </summary>
        Dictionary<long, List<Segment2d>> m_BoundaryDic = new Dictionary<long, List<Segment2d>>();

        /// <summary>
        /// 获取冷热管的平行上下关系
        /// </summary>
        /// <param name="coldPipes"></param>
        /// <param name="hotPipes"></param>
        /// <returns></returns>
        private List<Tuple<WaterPipe, WaterPipe>> CheckParallelUpDown(List<WaterPipe> coldPipes,
            List<WaterPipe>  hotPipes)
        {
            var returnDatas = new List<Tuple<WaterPipe, WaterPipe>>();
            foreach (var coldPipe in coldPipes)
            {
                // Vertical cold pipes are skipped entirely, so they are never reported by this
                // check.
                if (!coldPipe.IsVerticalPipe()) // 如果是竖管,就默认传过
                {
                    // 加载冷管数据
                    try
                    {
                        var coldLine = coldPipe.StrLocation.ToSegment3d();
                        // The cold pipe's line and outline are cached before the inner loop
                        // because IsHotPipeParallelAndUnderColdPipe reads both from the
                        // dictionaries rather than from the pipe.
                        m_Dic.Add(coldPipe.Id, coldLine);
                        m_BoundaryDic.Add(coldPipe.Id, GetPipeBoundary(coldPipe));

                        foreach (var hotPipe in hotPipes)
                        {
                            // Vertical hot pipes are skipped, so only horizontal-to-horizontal
                            // pairs are compared.
                            if (!hotPipe.IsVerticalPipe())
                            {
                                // 加载热管数据
                                if (!m_Dic.ContainsKey(hotPipe.Id))
                                {
                                    // Hot pipe geometry is loaded on its first encounter and
                                    // reused for every later cold pipe.
                                    var hotLine = hotPipe.StrLocation.ToSegment3d();
                                    m_Dic.Add(hotPipe.Id, hotLine);
                                    m_BoundaryDic.Add(hotPipe.Id, GetPipeBoundary(hotPipe));
                                }

                                var isReturn = IsHotPipeParallelAndUnderColdPipe(coldPipe, hotPipe);
                                if (isReturn)
                                {
                                    returnDatas.Add(new Tuple<WaterPipe, WaterPipe>(coldPipe, hotPipe));
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // An exception ends the hot-pipe loop for this cold pipe only; pairs
                        // already added stay in the result and the outer loop continues.
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            return returnDatas;
        }

        /// <summary>
        /// 获取冷热支管平行上下关系
        /// </summary>
        /// <param name="coldPipe"></param>
        /// <param name="hotPipe"></param>
        /// <returns></returns>
        private bool IsHotPipeParallelAndUnderColdPipe(WaterPipe coldPipe, WaterPipe hotPipe)
        {
            // Both Ids must already be cached by CheckParallelUpDown; this method does no loading
            // of its own.
            var coldLine = m_Dic[coldPipe.Id];
            var hotLine = m_Dic[hotPipe.Id];
            var isReturn = false;
            if (LineUtils.IsParallel(coldLine, hotLine))
            {
                // Only the start-point heights are compared. For example, cold Z 3000 and hot Z
                // 2800 pass, equal heights pass, and cold 2800 against hot 3000 stops here.
                var coldZ = coldLine.StartPoint.Z;
                var hotZ = hotLine.StartPoint.Z;
                isReturn = coldZ >= hotZ;

                // 如果管线平行进一步判断两跟管是否相接
                if (isReturn)
                {
                    // Parallel pipes at the right heights are still reported only if their plan
                    // outlines touch or overlap, so widely separated parallel runs are ignored.
                    isReturn = IsPipeBoundaryInsert(coldPipe, hotPipe);
                }
            }
            return isReturn;
        }

        /// <summary>
        /// Builds the plan rectangle a pipe occupies. For the segment (0,0)-(10,0) with outer
        /// diameter 4, the perpendicular is (0,1) and dx is 2. That gives p0 (0,-2), p1 (0,2), p2
        /// (10,-2) and p3 (10,2), and the edges p0-p1, p1-p3, p3-p2 and p2-p0 close the rectangle.
        /// </summary>
        List<Segment2d> GetPipeBoundary(WaterPipe pipe)
        {
            var boundarys = new List<Segment2d>();
            var baseSegment =pipe.StrLocation.ToSegment2d();
            if (baseSegment == null)
            {
                // An empty outline makes IsPipeBoundaryInsert return false for any pair involving
                // this pipe.
                return boundarys;
            }

            try
            {
                var startPoint = baseSegment.StartPoint;
                var endPoint = baseSegment.EndPoint;
                var baseVector = LineUtils.UnitVector(baseSegment);
                var direction = baseVector.Rotated(Math.PI / 2);
                var dx = pipe.ActualOuterDiameter / 2;
                var p0 = startPoint.Translated(direction * -dx);
                var p1 = startPoint.Translated(direction * dx);
                var p2 = endPoint.Translated(direction * -dx);
                var p3 = endPoint.Translated(direction * dx);
                boundarys.Add(new Segment2d(p0, p1));
                boundarys.Add(new Segment2d(p1, p3));
                boundarys.Add(new Segment2d(p3, p2));
                boundarys.Add(new Segment2d(p2, p0));
            }
            catch(Exception ex)
            {
                // If an exception is thrown partway through, the edges added so far are still
                // returned.
                Console.WriteLine(ex);
            }
            return boundarys;
        }

        /// <summary>
        /// 判断管线边界是否相交
        /// </summary>
        /// <param name="pipe0"></param>
        /// <param name="pipe1"></param>
        /// <returns></returns>
        private bool IsPipeBoundaryInsert(WaterPipe pipe0, WaterPipe pipe1)
        {
            var isReturn = false;
            var boundary0 = m_BoundaryDic[pipe0.Id];
            var boundary1 = m_BoundaryDic[pipe1.Id];
            foreach (var line in boundary0)
            {
                foreach (var line2 in boundary1)
                {
                    // Returns on the first edge pair that CurveUtils.IsInserted reports; with
                    // either outline empty the loops never run and the result is false.
                    if (CurveUtils.IsInserted(line, line2))
                    {
                        return true;
                    }
                }
            }
            return isReturn;
        }

        /// <summary>
        /// 检查卫生器具的冷水连接管，在热水连接管的左侧
        /// </summary>
        /// <param name="sanitaryTerminals"></param>
        /// <param name="waterPipes"></param>
        /// <param name="spaces"></param>
        /// <returns></returns>
        private List<Tuple<SanitaryTerminal, WaterPipe, WaterPipe>> CheckSanitaryTerminalConnectorPipe(List<SanitaryTerminal> sanitaryTerminals,
            List<WaterPipe> waterPipes, List<Space> spaces)
        {
            var returnDatas = new  List<Tuple<SanitaryTerminal, WaterPipe, WaterPipe>>();
            foreach (var sanitary in sanitaryTerminals)
            {
                // Only the first cold pipe and the first hot pipe among the fixture's connections
                // are used; fixtures lacking either kind are skipped.
                var connectedPipes = GetConnectedPipe(sanitary, waterPipes);
                var coldPipe = connectedPipes.FirstOrDefault(t => WaterPipeUtils.IsColdPipe(t));
                var hotPipe = connectedPipes.FirstOrDefault(t=> WaterPipeUtils.IsHotPipe(t));
                if (coldPipe != null && hotPipe != null)
                {
                    // The room is the first space whose plan boundary contains the fixture's
                    // bounding-box centre; fixtures outside every space are skipped.
                    var space = spaces.FirstOrDefault(t => IsSanitaryInsideRoom(sanitary, t));
                    if (space != null)
                    {
                        var spaceP = JsonConverter.ToPoint3d(space.StrLocation).Value;
                        var sanitaryP = JsonConverter.ToPoint3d(sanitary.StrLocation).Value;
                        // Each pipe is represented by whichever of its end points is closer to the
                        // fixture location.
                        var refPt0 = GetNearPoint(coldPipe, sanitaryP);
                        var refPt1 = GetNearPoint(hotPipe, sanitaryP);
                        // refVec points from the cold end point to the hot end point, and v points
                        // from the fixture to the space's location point, both flattened to Z 0.
                        // With v = (0,1), refVec (1,0) gives a cross Z of 1 and is kept, while
                        // refVec (-1,0) gives -1 and is flagged.
                        var refVec = new Vector3d(refPt0, refPt1).NewZ(0);
                        var v = new Vector3d(sanitaryP, spaceP).NewZ(0);
                        var cross = refVec.Crossed(v);
                        cross.Normalize();
                        // A zero cross Z, with the two vectors collinear, is also flagged.
                        if (cross.Z <= 0)
                        {
                            returnDatas.Add(new Tuple<SanitaryTerminal, WaterPipe, WaterPipe>(sanitary, coldPipe, hotPipe));
                        }
                    }
                }
            }
            return returnDatas;
        }

        /// <summary>
        /// 获取卫生器具连接的管线
        /// </summary>
        /// <param name="sanitary"></param>
        /// <param name="waterPipes"></param>
        /// <returns></returns>
        private List<WaterPipe> GetConnectedPipe(SanitaryTerminal sanitary, List<WaterPipe> waterPipes)
        {
            var returnDatas = new List<WaterPipe>();
            var sanitaryMap = WaterPipeMap.GetInstance();
            foreach (var id in sanitary.GetConnectedIds())
            {
                // A connected Id that is itself a pipe is taken directly.
                var pipe = waterPipes.FirstOrDefault(testc => testc.Id == id);
                if (pipe != null)
                {
                    returnDatas.Add(pipe);
                }
                else
                {
                    // Otherwise the connection is treated as an intermediate element, and only the
                    // first Id that WaterPipeMap lists after it from this fixture is tried. This
                    // is a single hop, so pipes two or more elements away are not found.
                    var nextId = sanitaryMap.FindNextIds(sanitary.Id, id).FirstOrDefault();
                    var s = waterPipes.FirstOrDefault(testc => testc.Id ==  nextId);
                    if (s != null)
                    {
                        returnDatas.Add(s);
                    }
                }
            }
            return returnDatas;
        }

        /// <summary>
        /// 判断卫生器具是否在房间内
        /// </summary>
        /// <param name="sanitaryTerminal"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        private bool IsSanitaryInsideRoom(SanitaryTerminal sanitaryTerminal, Space room)
        {
            // Containment is tested with the bounding-box centre projected to plan, not the
            // fixture's location point.
            var sanitaryPoint = sanitaryTerminal.GetBoundingBox().Center.To2d();
            var boundary = room.GetSpaceBoundary();
           
            return sanitaryPoint.IsPointInsideSurface(boundary);
        }

        /// <summary>
        /// 获取管线距离最近的点
        /// </summary>
        /// <param name="waterPipe"></param>
        /// <param name="refPoint"></param>
        /// <returns></returns>
        private Point3d GetNearPoint(WaterPipe waterPipe, Point3d refPoint)
        {
            var waterPipeBaseLine = waterPipe.StrLocation.ToSegment3d();
            var pipePoint = new List<Point3d>();
            pipePoint.Add(waterPipeBaseLine.StartPoint);
            pipePoint.Add(waterPipeBaseLine.EndPoint);
            // With <=, a tie goes to the later point. If both ends are 100 from refPoint, the end
            // point is returned.
            var dis = Double.MaxValue;
            Point3d pipePtResult = new Point3d();
            foreach (var pt in pipePoint)
            {
                var ptDis = pt.Distance(refPoint);
                if (ptDis <= dis)
                {
                    pipePtResult = pt;
                    dis = ptDis;
                }
            }
            return pipePtResult;
        }
    }
}
