/*
 * Finds pipes, ducts, trays and devices that stand within 800 mm in front of power boxes and
 * electric boxes inside electrical shafts. Inspect collects the shaft spaces, the boxes and every
 * candidate obstacle, then walks each shaft that holds both boxes and obstacles. For each box,
 * GetSafetyRangeBox and GetSafetyRange find the box edge closest to a shaft wall, take the
 * opposite parallel edge as the front face, and push that face 800 mm away from the wall to form a
 * plan polygon. CheckGraphicElementCrossBox then tests each obstacle against this polygon and the
 * box's height range, and each hit becomes an issue with a distance segment to the front face.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBAlgorithm.GB_50054_2011;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50054_2011
{
    // 电气竖井的操作、维护距离，除满足施工和母线水平安装的需要外，尚应符合下列规定：
    // 1 电气竖井内在箱体前不宜有管道、设备等障碍物；
    // 2 电气竖井内在箱体前宜有不小于800mm的操作、维护距离。
    [ClauseIndex(Number = "GB 50054-2011-7.7.8")]
    public class Check7_7_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // 检查依据：GB50054-2011 7.7.8 电气竖井的操作、维护距离，除满足施工和母线水平安装的需要外，尚应符合下列规定：1 电气竖井内在箱体前不宜有管道、设备等障碍物；2 电气竖井内在箱体前宜有不小于800mm的操作、维护距离。

            List<Space> electVerWellRooms = _data.GetSpaces(SpaceCategory.ElectricalShaft);
            // Without any electrical shaft the clause does not apply, so the item is skipped
            // rather than passed.
            if (!electVerWellRooms.Any())
            {
                return null; //返回null表示跳过该项， 不显示在检查结果中
            }
            // Only the two box types are checked, but every distribution board of any type still
            // counts as an obstacle through GetAllObstacleRefs.
            List<ElectricDistributionBoard> VerWellEles = _data.Get<ElectricDistributionBoard>().FindAll(o => o.ElectricDistributionBoardType == ElectricDistributionBoardType.ElectricPowerBox || o.ElectricDistributionBoardType == ElectricDistributionBoardType.ElectricBox);
            if (!VerWellEles.Any())
            {
                return null; //返回null表示跳过该项， 不显示在检查结果中
            }

            List<GraphicElement> checkRefs;
            // Fails only when none of the obstacle categories has any element in the model.
            if(!GetAllObstacleRefs(_data, out checkRefs))
            {
                return null; //返回null表示跳过该项， 不显示在检查结果中
            }

            IssueDic issueDic = new IssueDic();
            // The limit is in millimetres; Mm2MRound converts it to metres for the message text
            // only, while the geometry uses the millimetre value.
            double safetyLimit = 800.0;
            Description issueDes = new Description("电气竖井内在箱体前宜有大于等于" + UnitUtils.ToMString(UnitUtils.Mm2MRound(safetyLimit)) + "的操作、维护距离");
            foreach (var ewRoom in electVerWellRooms)
            {
                // Boxes are matched to the shaft by SpaceUtils.IsInSpace, and obstacles are
                // filtered the same way below, so only objects in the same shaft are compared.
                var edbs = VerWellEles.FindAll(o => SpaceUtils.IsInSpace(o, ewRoom));
                if (edbs.Any())
                {
                    var checkRefsInSpace = checkRefs.FindAll(o => SpaceUtils.IsInSpace(o, ewRoom));
                    if (checkRefsInSpace.Any())
                    {
                        // Only the first boundary loop of the shaft is used.
                        var boundaryLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(ewRoom.BoundaryLoops);
                        if (boundaryLoops.Any())
                        {
                            // Merging collinear segments lets a wall drawn as several pieces be
                            // compared as one line when GetSafetyRange looks for the nearest wall.
                            List<ICurve2d> roomBLoop = CurveUtils.MergeCollinearSegments(boundaryLoops.First());
                            if(roomBLoop.Any())
                            {

                                foreach (var edb in edbs)
                                {
                                    Tuple<BoundingBox3d, List<Segment2d>, Segment2d> graEleBox;
                                    // A box whose safety polygon cannot be built is skipped
                                    // without an issue.
                                    if (GetSafetyRangeBox(edb, roomBLoop, safetyLimit, out graEleBox))
                                    {
                                        var errorRefTuples = new List<Tuple<GraphicElement, Segment3d>>();
                                        checkRefsInSpace.ForEach(o =>
                                        {
                                            // Distribution boards are also in the obstacle list,
                                            // so the box under test is excluded by Id to avoid
                                            // reporting itself.
                                            if(o.Id == edb.Id)
                                            {
                                                return;
                                            }
                                            Segment3d disSeg2d;
                                            if (CheckGraphicElementCrossBox(o, graEleBox, out disSeg2d))
                                            {
                                                errorRefTuples.Add(new Tuple<GraphicElement, Segment3d>(o, disSeg2d));
                                            }
                                        });

                                        errorRefTuples.ForEach(o =>
                                        {
                                            // The distance segment length is in millimetres and is
                                            // converted to metres rounded to three decimals for
                                            // display.
                                            var dis = UnitUtils.Mm2MRound(o.Item2.GetLength(), 3);
                                            string name = string.Empty;
                                            // Water pipes are named by UserLabel, all other
                                            // obstacles by TypeName.
                                            if(o.Item1 is WaterPipe)
                                            {
                                                name = (o.Item1 as WaterPipe).UserLabel;
                                            }
                                            else
                                            {
                                                name = o.Item1.TypeName;
                                            }
                                            var description = new Description(ewRoom.Name + "内在" + edb.TypeName + "前" + UnitUtils.ToMString(dis) + "设置有障碍物" + name + "，" + "不满足宜有大于等于" + UnitUtils.ToMString(UnitUtils.Mm2MRound(safetyLimit)) + "的操作、维护距离的要求");
                                            var issueSeg = IssueModelUtils.GetIssueSegment(o.Item2, name + "距" + edb.TypeName + " = " + UnitUtils.ToMString(dis));
                                            var annoTation = new IssueAnnotation();
                                            annoTation.AddIssueSegment(issueSeg);
                                            Component component = IssueModelUtils.GetComponent(edb, description, new List<GraphicElement> { o.Item1 }, annoTation);
                                            // Every hit is filed under case "3" with the general
                                            // description; the specific text and the annotation
                                            // segment travel with the component.
                                            issueDic.AddComponent(new IssueCaseInfo("3", issueDes), component);
                                        });

                                    }

                                }
                            }

                        }
                    }


                }

            }
            // An IssueModel is returned even when no hit was added, unlike the null returns above.
            return new IssueModel(issueDic);
        }

        #region private method

        /// <summary>
        /// 获取所有可能影响检查的物体
        /// </summary>
        bool GetAllObstacleRefs(IDataFilter _data, out List<GraphicElement> checkRefs)
        {
            // Distribution boards are included so that a neighbouring board in front of a box is
            // reported too.
            checkRefs = new List<GraphicElement>();
            checkRefs.AddRange(_data.Get<AirDuct>());
            checkRefs.AddRange(_data.Get<WaterPipe>());
            checkRefs.AddRange(_data.Get<Conduit>());
            checkRefs.AddRange(_data.Get<CableTray>());
            checkRefs.AddRange(_data.Get<DuctFitting>());
            checkRefs.AddRange(_data.Get<PipeFitting>());
            checkRefs.AddRange(_data.Get<ConduitFitting>());
            checkRefs.AddRange(_data.Get<CableTrayFitting>());
            checkRefs.AddRange(_data.Get<ElectricDistributionBoard>());
            checkRefs.AddRange(_data.Get<FireSensor>());
            checkRefs.AddRange(_data.Get<Lighting>());
            checkRefs.AddRange(_data.Get<Module>());
            checkRefs.AddRange(_data.Get<Switch>());
            checkRefs.AddRange(_data.Get<Socket>());
            return checkRefs.Any();
        }

        /// <summary>
        /// Packs the box's 3D bounding box, used for the height overlap test, with the plan safety
        /// polygon and the front edge, used for the distance measurement.
        /// </summary>
        bool GetSafetyRangeBox(GraphicElement graEle, List<ICurve2d> roomBLoop, double safetyLimit, out Tuple<BoundingBox3d, List<Segment2d>, Segment2d> graEleBox)
        {
            graEleBox = null;
            // The OMBB edges give the box's plan outline, which GetSafetyRange extends.
            var minooOmbb = IDBGeometryUtils.GetOMBB(graEle);
            if (minooOmbb == null)
            {
                return false;
            }
            List<Segment2d> eleEdges = minooOmbb.GetEdges();

            List<Segment2d> safetyRangeSegs;
            Segment2d edgeInFace;
            if(!GetSafetyRange(eleEdges, roomBLoop, safetyLimit, out safetyRangeSegs, out edgeInFace))
            {
                return false;
            }

            var elebBox = IDBGeometryUtils.GetBoundingBox(graEle);
            if(elebBox == null)
            {
                return false;
            }

            graEleBox = new Tuple<BoundingBox3d, List<Segment2d>, Segment2d>(elebBox, safetyRangeSegs, edgeInFace);
            return true;
        }

        /// <summary>
        /// The wall-side edge is the OMBB edge with the smallest midpoint distance to any
        /// near-parallel straight boundary segment; the front edge is then chosen among the
        /// remaining edges parallel to it, and the polygon is the outline with the front edge
        /// replaced by an 800 mm deep forward strip.
        /// </summary>
        bool GetSafetyRange(List<Segment2d> eleEdges, List<ICurve2d> roomBLoop, double safetyLimit, out List<Segment2d> safetyRangeSegs, out Segment2d edgeInFace)
        {
            safetyRangeSegs = new List<Segment2d>();
            edgeInFace = null;

            // Tolerance in degrees for treating two directions as parallel.
            double angleLimit = 5.0;
            //找到紧靠墙体的边
            var horiDisTuples = new List<Tuple<double, Segment2d, ICurve2d>>();
            eleEdges.ForEach(o =>
            {
                var vecEdge = o.UnitVector();
                var midPt2d = o.GetMidPoint().Value;
                roomBLoop.ForEach(p =>
                {
                    // Only straight segments of the merged boundary are compared; arcs are
                    // skipped.
                    var polySeg = p as Segment2d;
                    if (polySeg == null)
                    {
                        return;
                    }
                    var vecPoly = polySeg.UnitVector();
                    double dis;
                    if (GetParallelEleDis(vecEdge, vecPoly, angleLimit, midPt2d, p, out dis))
                    {
                        horiDisTuples.Add(new Tuple<double, Segment2d, ICurve2d>(dis, o, p));
                    }
                });
            });
            // The pair with the smallest distance gives both the wall-side edge and the wall
            // segment it lies against.
            var edgeInWallTuple = horiDisTuples.OrderBy(o => o.Item1).FirstOrDefault();
            if (edgeInWallTuple == null)
            {
                return false;
            }
            // Removal works on a copy so eleEdges keeps all edges for the index lookup and the
            // rebuild below.
            var eleEdgesClone = eleEdges.Select(o => o).ToList();
            eleEdgesClone.Remove(edgeInWallTuple.Item2);
            //找到与紧靠墙体的边方向一致的边，这个边就是靠面的边
            var vecEdgeInWall = edgeInWallTuple.Item2.UnitVector();
            var eleEdgeDisTuples = new List<Tuple<double, Segment2d>>();
            // For a rectangular outline only the edge opposite the wall side is within 5 degrees,
            // so it becomes the front edge.
            eleEdgesClone.ForEach(p =>
            {
                var vecPoly = p.UnitVector();
                var midPt2d = p.GetMidPoint().Value;
                double dis;
                if (GetParallelEleDis(vecEdgeInWall, vecPoly, angleLimit, midPt2d, p, out dis))
                {
                    eleEdgeDisTuples.Add(new Tuple<double, Segment2d>(dis, p));
                }
            });
            edgeInFace = eleEdgeDisTuples.OrderByDescending(o => o.Item1).First().Item2;
            //找到需要留出最小使用距离的线
            var facePtInCurve = edgeInFace.GetMidPoint().Value;
            // Projecting the front-edge midpoint onto the wall gives the direction away from the
            // wall, for example wall along y = 0 and front midpoint (x, 300) give direction (0,
            // 1).
            var facePtExt = new Extrema2dPoint2Curve(edgeInWallTuple.Item3);
            facePtExt.Perform(facePtInCurve);
            if (facePtExt.NbExt() == 0)
            {
                return false;
            }
            var edgeInWallPt = facePtExt.Point(0);
            var vecSafety = new Vector2d(edgeInWallPt, facePtInCurve);
            vecSafety.Normalize();
            // Both ends of the front edge move by the limit along that direction; in the example
            // the front edge at y = 300 moves to y = 1100.
            var safetySeg1St = edgeInFace.StartPoint.Translated(vecSafety * safetyLimit);
            var safetySeg1End = edgeInFace.EndPoint.Translated(vecSafety * safetyLimit);
            // The index keeps the outline in order so the three new segments close the loop where
            // the front edge was.
            int edgeInFaceIndex = eleEdges.IndexOf(edgeInFace);
            var safetySegs = new List<Segment2d>();
            safetySegs.Add(new Segment2d(edgeInFace.StartPoint, safetySeg1St));
            safetySegs.Add(new Segment2d(safetySeg1St, safetySeg1End));
            // With a four-edge outline the result has six segments: the three kept edges plus
            // start to shifted start, shifted start to shifted end, and shifted end back to end.
            safetySegs.Add(new Segment2d(safetySeg1End, edgeInFace.EndPoint));
            safetyRangeSegs = eleEdges.Select(o => o).ToList();
            safetyRangeSegs.Remove(edgeInFace);
            safetyRangeSegs.InsertRange(edgeInFaceIndex, safetySegs);
            // A count larger than the original confirms the three segments replaced one edge.
            return safetyRangeSegs.Any() && safetyRangeSegs.Count() > eleEdges.Count() && edgeInFace != null;
        }

        /// <summary>
        /// Reports the distance from checkPt to checkCurve only when the two directions are within
        /// angleLimit degrees.
        /// </summary>
        bool GetParallelEleDis(Vector2d vec1, Vector2d vec2, double angleLimit, Point2d checkPt, ICurve2d checkCurve, out double dis)
        {
            dis = double.MaxValue;
            // The absolute dot product makes opposite directions count as parallel; a dot of 0.999
            // gives about 2.56 degrees, inside a 5 degree limit.
            double angle = Math.Acos(Math.Abs(vec1.Dot(vec2))) * 180.0 / Math.PI;
            if (angle > angleLimit)
            {
                return false;
            }
            var facePtExt = new Extrema2dPoint2Curve(checkCurve);
            facePtExt.Perform(checkPt);
            if (facePtExt.NbExt() == 0)
            {
                return false;
            }
            // The first extremum of the point-to-curve search is taken as the distance.
            dis = facePtExt.Distance(0);
            return true;
        }

        /// <summary>
        /// Decides whether an element enters the safety polygon and, if so, returns the shortest
        /// segment from its entering points to the box front edge at the element's height.
        /// </summary>
        public static bool CheckGraphicElementCrossBox(GraphicElement graEle, Tuple<BoundingBox3d, List<Segment2d>, Segment2d> checkBox, out Segment3d disSeg2d)
        {
            disSeg2d = null;
            var eleBox = IDBGeometryUtils.GetBoundingBox(graEle);
            if(eleBox == null)
            {
                return false;
            }
            var maxEleZ = eleBox.Max.Z;
            var minEleZ = eleBox.Min.Z;
            var maxCheckZ = checkBox.Item1.Max.Z;
            var minCheckZ = checkBox.Item1.Min.Z;
            // Elements lying wholly above or below the box, with a 1e-6 tolerance, cannot block it
            // and are dropped before any plan test.
            if (DoubleExtend.IsLess(maxCheckZ, minEleZ, 1e-6) || DoubleExtend.IsGreater(minCheckZ, maxEleZ, 1e-6))
            {
                return false;
            }

            var minooOmbb = IDBGeometryUtils.GetOMBB(graEle);
            if (minooOmbb == null)
            {
                return false;
            }

            var eleEdges = minooOmbb.GetEdges();
            var interSectPt2ds = new List<Point2d>();
            // The location string is parsed both as a point and as a line; which one succeeds
            // decides how entry points are collected.
            var eleLocPoint = JsonConverter.ToPoint3d(graEle.StrLocation);
            var eleLocLine = JsonConverter.ToSegment3d(graEle.StrLocation);
            double minCheckZ2 = double.MaxValue;
            var centerHeight = checkBox.Item1.Center.Z;
            var checkBoxLoop = checkBox.Item2;
            // For point-located elements, top-face corners of the bounding box that fall inside
            // the polygon are the entry points, measured at the location's height.
            if (eleLocPoint.HasValue)
            {
                minCheckZ2 = eleLocPoint.Value.Z;
                var topSurfacePoints = BoundingBox3dUtils.GetTopSurfacePoints(eleBox);
                interSectPt2ds.AddRange(topSurfacePoints.ConvertAll(o => Point3dUtils.To2d(o)).FindAll(o => CurveUtils.IsPointInPolygon2d(o, checkBoxLoop)));
            }
            else if (eleLocLine != null)
            {
                // A vertical line contributes only its start point in plan, and its distance is
                // drawn at the box's mid height.
                if (LineUtils.UnitVector(eleLocLine).IsParallel(Vector3d.BasisZ))
                {
                    //平行于z轴
                    minCheckZ2 = centerHeight;
                    if (CurveUtils.IsPointInPolygon2d(Point3dUtils.To2d(eleLocLine.StartPoint), checkBoxLoop))
                    {
                        interSectPt2ds.Add(Point3dUtils.To2d(eleLocLine.StartPoint));
                    }
                }
                else
                {
                    //不平行于z轴
                    minCheckZ2 = eleLocLine.StartPoint.Z;
                    if (CurveUtils.IsSegmentInPolygon(LineUtils.To2d(eleLocLine), checkBoxLoop))
                    {
                        interSectPt2ds.Add(Point3dUtils.To2d(eleLocLine.StartPoint));
                        interSectPt2ds.Add(Point3dUtils.To2d(eleLocLine.EndPoint));
                    }

                    //交点
                    List<Point2d> checkPts;
                    if (CurveUtils.GetCurve2dsIntersetPt2ds(checkBoxLoop, new List<Segment2d> { LineUtils.To2d(eleLocLine) }, out checkPts))
                    {
                        interSectPt2ds.AddRange(checkPts);
                    }
                }
            }

            List<Point2d> itsPts;
            // Crossings of the element's OMBB outline with the polygon are added for every
            // element, whatever its location type.
            if (CurveUtils.GetCurve2dsIntersetPt2ds(checkBoxLoop, eleEdges, out itsPts))
            {
                interSectPt2ds.AddRange(itsPts);
            }

            // No point inside or on the polygon means the element does not block the box.
            if (!interSectPt2ds.Any())
            {
                return false;
            }
            #region 找到靠面的边
            var edgeInFace = checkBox.Item3;
            Segment2d minDis2d = null;
            interSectPt2ds.ForEach(o =>
            {
                // The shared ref keeps the shortest segment from any collected point to the front
                // edge, which becomes the reported distance.
                CheckUtils.GetMinDistanceToCurve(o, edgeInFace, ref minDis2d, true);
            });
            #endregion 找到靠面的边

            if (minDis2d != null)
            {
                // The plan segment is lifted to 3D at one height for both ends, chosen by the
                // location type above.
                disSeg2d = LineUtils.To3d(minDis2d, minCheckZ2, minCheckZ2);
                return true;
            }
            return false;
        }

        #endregion

    }
}
