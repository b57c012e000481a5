/*
 * Checks each barrier-gate proxy against the ramps and slabs beneath it, and flags gates whose
 * supporting element is judged sloped. For every barrier, CheckRampOrSlabUnderBarrierIn2d
 * estimates the height of each ramp and slab under the gate's footprint. The element with the
 * highest estimate is kept, and ramps are scanned first. A ramp with a positive Slope, or a slab
 * that CheckSlabSlope does not judge flat, yields one plan-view issue naming that element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using Newtonsoft.Json.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// JGJ 100-2015
    /// 4.1.11  设有道闸的机动车库，道闸应设置在车库出入口附近的平坡段上
    /// </summary>
    [ClauseIndex(Number = "JGJ 100-2015-4.1.11")]
    public class Check4_1_11 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            List<Proxy> barrierList = _data.Get<Proxy>().FindAll(c => c.IsBarrierGate());
            List<Ramp> rampList = _data.Get<Ramp>();
            List<Slab> slabList = _data.Get<Slab>();

            foreach (Proxy barrier in barrierList)
            {
                Description failDescription = new Description("设有道闸的机动车库，道闸应设置在车库出入口附近的平坡段上，并应留出方便驾驶员操作的空间", true);
                Description craftDescription = new Description();

                // Holds the highest projected height found so far, so the element nearest beneath
                // the gate's top is chosen.
                double? lastBarrierProjectZ = null;
                List<GraphicElement> ProblemElemList = new List<GraphicElement>();
                GraphicElement targetElem = null;
                foreach (Ramp ramp in rampList)
                {
                    double? barrierProjectZ;
                    if (!CheckRampOrSlabUnderBarrierIn2d(barrier, ramp, out barrierProjectZ))
                    {
                        continue;
                    }
                    // A strictly higher value is needed to replace the current choice. On equal
                    // heights the element found first stays, so a ramp beats a slab at the same
                    // height.
                    if (lastBarrierProjectZ != null && barrierProjectZ <= lastBarrierProjectZ)
                    {
                        continue;
                    }
                    lastBarrierProjectZ = barrierProjectZ;
                    targetElem = ramp;
                }
                foreach (Slab slab in slabList)
                {
                    double? barrierProjectZ;
                    if (!CheckRampOrSlabUnderBarrierIn2d(barrier, slab, out barrierProjectZ))
                    {
                        continue;
                    }
                    if (lastBarrierProjectZ != null && barrierProjectZ <= lastBarrierProjectZ)
                    {
                        continue;
                    }
                    lastBarrierProjectZ = barrierProjectZ;
                    targetElem = slab;
                }
                if (targetElem != null)
                {
                    // A ramp with Slope at or below 0 is treated as flat and skipped. A slab is
                    // skipped when CheckSlabSlope reports it flat. Only a sloped ramp or a
                    // non-flat slab reaches the report.
                    Ramp ramp = targetElem as Ramp;
                    if (ramp == null || ramp.Slope <= 0)
                    {
                        Slab slab = targetElem as Slab;
                        if (slab == null || CheckSlabSlope(slab))
                        {
                            continue;
                        }
                    }

                    craftDescription.Append("道闸未设置在车库出入口附近的平坡段上", "");
                    ProblemElemList.Add(targetElem);
                    Component component = barrier.GetComponent(craftDescription, ProblemElemList);
                    issueDic.AddComponent(new IssueCaseInfo("0", failDescription, LegendId.barrier, ViewType.PlanView), component);
                }
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 检查道闸是否在坡道或斜坡的平坡之上，并求取道闸投影位置的高度
        /// </summary>
        public static bool CheckRampOrSlabUnderBarrierIn2d(GraphicElement barrier, GraphicElement graElement, out double? barrierProjectZ)
        {
            barrierProjectZ = null;
            // Returns false with a null height if either geometry is invalid.
            IDBGeometry barrierGraphic = new IDBGeometry(barrier);
            IDBGeometry graElementGraphic = new IDBGeometry(graElement);
            if (!barrierGraphic.IsVaild || !graElementGraphic.IsVaild)
            {
                return false;
            }

            BoundingBox3d barrierBoundingBox = barrierGraphic.GetBoundingBox();
            // The gate's top bounding-box corners serve as its footprint for the point-in-polygon
            // test.
            List<Point3d> barrierTopPointList = BoundingBox3dUtils.GetTopSurfacePoints(barrierBoundingBox);
            foreach (var graElementMainBody in graElementGraphic.GetSurfaceVertices3dList(Vector3d.BasisZ))
            {
                List<Segment2d> segment2dList;
                // Surfaces that cannot be projected to a horizontal outline are skipped.
                if (!IDBGeometryUtils.GetProjectPtsOnHorizontalPlane(graElementMainBody, out segment2dList))
                {
                    continue;
                }
                var underBarrierPoint2dList = new List<Point2d>();
                foreach (Point3d barrierPt in barrierTopPointList)
                {
                    Point2d barrierPt2d = new Point2d(barrierPt.X, barrierPt.Y);
                    if (CurveUtils.IsPointInPolygon2d(barrierPt2d, segment2dList))
                    {
                        underBarrierPoint2dList.Add(barrierPt2d);
                    }
                }
                // A surface counts only if at least one gate top corner falls inside its projected
                // outline.
                if (!underBarrierPoint2dList.Any())
                {
                    continue;
                }
                List<Point3d> underBarrierPoint3dList = graElementMainBody.Select(x => x.StartPoint).ToList().OrderByDescending(x => x.Z).ToList();
                // Vertices are sorted highest first, so Last() is the lowest. The surface is
                // skipped when the gate's bottom lies below its lowest vertex.
                if (barrierBoundingBox.Min.Z < underBarrierPoint3dList.Last().Z)
                {
                    continue;
                }
                Point2d projectPtInBarrierBottom = underBarrierPoint3dList.First().To2d();
                Point2d projectPtInBarrierTop = underBarrierPoint3dList.Last().To2d();
                Point2d barrierCenterPt2d = barrierBoundingBox.Center.To2d();
                double distanceFromCenter2cornerLow = barrierCenterPt2d.Distance(projectPtInBarrierBottom);
                double distanceFromCenter2cornerHigh = barrierCenterPt2d.Distance(projectPtInBarrierTop);
                double cornerHeightDiff = underBarrierPoint3dList.First().Z - underBarrierPoint3dList.Last().Z;
                // Interpolates between the lowest and highest vertex, weighting by the gate
                // centre's distance to the lowest vertex over the sum of both distances. With
                // lowest Z 0, highest Z 600, 3000 to the lowest and 1000 to the highest, the
                // result is 600*3000/4000 = 450.
                double curBarrierProjectZ = cornerHeightDiff * distanceFromCenter2cornerHigh / (distanceFromCenter2cornerHigh + distanceFromCenter2cornerLow) + underBarrierPoint3dList.Last().Z;
                if (barrierProjectZ == null)
                {
                    barrierProjectZ = curBarrierProjectZ;
                }
                else
                {
                    // Running pairwise average, so later surfaces weigh more. For the values a, b
                    // and c it yields (a+b)/4 + c/2.
                    barrierProjectZ = (barrierProjectZ + curBarrierProjectZ) / 2;
                }
            }
            return barrierProjectZ != null;
        }

        /// <summary>
        /// 是否为无坡度板
        /// </summary>
        public static bool CheckSlabSlope(Slab slab)
        {
            BoundingBox3d bim = slab.GetBoundingBox();
            // True when the bounding-box height, rounded, equals the slab thickness, meaning the
            // slab has no tilt. For example, thickness 200 with a height of 200.3 counts as flat,
            // while a height of 450 does not.
            return slab.Thickness == Math.Round(bim.Max.Z - bim.Min.Z);
        }
    }
}
