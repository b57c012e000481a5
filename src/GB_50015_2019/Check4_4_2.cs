/*
 * Geometric helpers relating pipes and tanks: they pick the tanks that stand inside given pump
 * rooms and pair pipes with the tanks they lie over. GetPumpTanks tests each tank's location point
 * against the minimal bounding boxes of the rooms. CheckPipeOnTank builds one bounding box per
 * tank and asks IsPipeOnTank about every pipe. IsPipeOnTank first requires the pipe bottom to be
 * no lower than the tank top and then checks containment in plan.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    /// GB 50015-2019-4.4.2 排水管道不得穿过住宅客厅、餐厅、卧室；确需穿过时，应采用可靠的同层排水、管道转输等全隔绝防噪声
    /// 、降低井管流速、设置水封等防返臭措施。
    /// </summary>
    [ClauseIndex(Number = "GB 50015-2019-4.4.2")]
    public class Check4_4_2 : ClauseInspector
    {
        private List<Tank> GetPumpTanks(List<Tank> tanks, List<Space> pumpRooms)
        {
            List<Tank> result = new List<Tank>();

            // Room boxes are built once before the loop, so every tank is tested against the same
            // precomputed set.
            List<MinBoundaryBoxItem> boundaryBoxItems = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(pumpRooms);


            foreach (Tank tank in tanks)
            {
                Point3d p = tank.StrLocation.ToPoint3d().Value;

                foreach (MinBoundaryBoxItem boundaryBoxItem in boundaryBoxItems)
                {
                    if(p.IsPoint3DInBox(boundaryBoxItem))
                    {
                        result.Add(tank);
                        // The break keeps a tank from being added twice when its point falls
                        // inside overlapping room boxes.
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 检查管和化粪池的关系
        /// </summary>
        /// <param name="waterPipes">管道集合</param>
        /// <param name="tanks">化粪池集合</param>
        /// <returns></returns>
        private List<Tuple<WaterPipe, Tank>> CheckPipeOnTank(List<WaterPipe> waterPipes, List<Tank> tanks)
        {
            List<Tuple<WaterPipe, Tank>> result = new List<Tuple<WaterPipe, Tank>>();
            foreach (Tank tank in tanks)
            {
                // The tank box is computed once per tank and reused for all pipes.
                MinBoundaryBoxItem tankBox = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItem(tank);
                foreach (WaterPipe pipe in waterPipes)
                {
                    // Every pipe is tested against every tank, so one pipe above two tanks appears
                    // in two tuples.
                    if (IsPipeOnTank(pipe, tankBox))
                    {
                        result.Add(new Tuple<WaterPipe, Tank>(pipe, tank));
                    }
                }
            }
            return result;
        }

        private bool IsPipeOnTank(WaterPipe waterPipe, MinBoundaryBoxItem tankBox)
        {
            bool result = false;
            // The height test uses a 1e-06 tolerance, so floating-point noise between equal
            // heights does not decide the outcome.
            Segment3d segment = waterPipe.GetPipeSegment3d();
            //管底高度大于集水井、化粪池或者相同
            if (LineUtils.GetBottomZ(segment).IsNotLess(tankBox.TopZ, 1e-06))
            {
                List<Segment2d> t1 = tankBox.Boundaries;
                if (waterPipe.IsVerticalPipe())
                {
                    // In plan, a vertical pipe projects to a single point, so its start point is
                    // tested against the box outline in place of the segment test used for other
                    // pipes.
                    result = CurveUtils.IsPointInPolygon2d(segment.StartPoint.To2d(), t1);
                }
                else
                {
                    result = CurveUtils.IsSegmentInPolygon(segment.To2d(), t1);
                }
            }
            // A pipe that fails the height test returns false without any plan check.
            return result;
        }
    }
}
