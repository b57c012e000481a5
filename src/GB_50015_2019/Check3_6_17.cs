/*
 * Collects roof slabs, pool walls and pool floors, then reports where water pipes pass through
 * walls or slabs. GetRoofSlab and GetPoolFloor turn slabs into bounding-box items, and
 * GetPoolSidePanels gathers walls pool by pool. The two Check methods test every pipe against
 * every wall or slab box and drop a crossing when a valve box sits at the tested point. The
 * methods share no fields; each builds its own lists from its arguments.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    [ClauseIndex(Number = "GB 50015-2019-3.6.17")]
    public class Check3_6_17 : ClauseInspector
    {
        /// <summary>
        /// 获取屋面楼板
        /// </summary>
        /// <param name="slabs"></param>
        /// <param name="buildingInformation"></param>
        /// <returns></returns>
        private List<MinBoundaryBoxItem> GetRoofSlab(List<Slab> slabs, BuildingInformation buildingInformation)
        {
            List<MinBoundaryBoxItem> boundaryBoxItems = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems<Slab>(slabs, null);

            // The band runs from RoofHeight times 1000 down to 2000 below that. With RoofHeight 30
            // it spans 28000 to 30000, and a slab is kept when the centre height of its box lies
            // in that band.
            double roofLevelTop = buildingInformation.RoofHeight * 1000;

            double roofLevelBottom = roofLevelTop - 2000;

            return boundaryBoxItems.FindAll(t => DoubleExtend.IsBetween(t.CenterZ, roofLevelBottom, roofLevelTop));
        }

        private List<Wall> GetPoolSidePanels(List<Space> pools, List<Wall> walls, Dictionary<long, List<long>> dic)
        {
            List<Wall> sidePanels = new List<Wall>();

            foreach (Space pool in pools)
            {
                // Every pool Id must be a key in dic, or the indexer throws; a listed wall id with
                // no matching wall is skipped.
                foreach (long poolWallId in dic[pool.Id])
                {
                    Wall wall = walls.FirstOrDefault(testc => testc.Id == poolWallId);

                    if (wall != null)
                    {
                        sidePanels.Add(wall);
                    }
                }
            }

            // A wall listed under more than one pool is returned once.
            return sidePanels.Distinct().ToList();
        }

        private List<MinBoundaryBoxItem> GetPoolFloor(List<Space> pools, List<Slab> slabs)
        {
            List<Slab> poolFloors = new List<Slab>();

            foreach (Space pool in pools)
            {
                // Value requires each pool location to parse to a point, whose Z is taken as the
                // pool bottom.
                Point3d poolLocation = JsonConverter.ToPoint3d(pool.StrLocation).Value;

                double poolBottomZ = poolLocation.Z;

                double minDistance = double.MaxValue;

                Slab floor = null;

                foreach (Slab slab in slabs)
                {
                    List<Point3d> vertices = IDBGeometryUtils.GetVertices(slab);

                    MinBoundingBox2d minBox2d = IDBGeometryUtils.GetOMBB(slab);

                    double bottomZ = vertices.Min(t => t.Z);

                    double topZ = vertices.Max(t => t.Z);

                    List<Segment2d> edges = minBox2d.GetEdges();

                    // Only slabs whose plan bounding box contains the pool point compete. The
                    // score is the distance from the pool Z to the nearer of the slab's bottom and
                    // top. With the pool at 3000, a slab from 2800 to 3000 scores 0 and beats one
                    // from 5800 to 6000, which scores 2800.
                    if (CurveUtils.IsPointInPolygon2d(Point3dUtils.To2d(poolLocation), edges))
                    {
                        double distance = new List<double> { bottomZ, topZ }.Min(t => Math.Abs(t - poolBottomZ));

                        // A strict comparison keeps the earlier slab on a tie.
                        if (DoubleExtend.IsLess(distance, minDistance))
                        {
                            minDistance = distance;
                            floor = slab;
                        }
                    }
                }

                // A pool with no slab under it in plan adds nothing, so the result can be shorter
                // than the pool list, and two pools over one slab give that slab twice.
                if (floor != null)
                {
                    poolFloors.Add(floor);
                }
            }

            return MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems<Slab>(poolFloors, null);
        }

        private List<Tuple<WaterPipe, Wall>> CheckPipeAndWall(List<Wall> walls, List<WaterPipe> pipes, List<MinBoundaryBoxItem> valveBoxs)
        {
            List<Tuple<WaterPipe, Wall>> crossWallPipes = new List<Tuple<WaterPipe, Wall>>();

            // Each pipe is paired with its plan segment; equal segments are kept.
            List<KeyValuePair<Segment2d, WaterPipe>> pipeSegs = pipes.Select(t => new KeyValuePair<Segment2d, WaterPipe>(JsonConverter.ToSegment2d(t.StrLocation), t)).ToList();

            foreach (Wall wall in walls)
            {
                Segment2d wallSeg = JsonConverter.ToSegment2d(wall.StrLocation);

                foreach (KeyValuePair<Segment2d, WaterPipe> pipeSeg in pipeSegs)
                {
                    List<Point2d> insertPoints;

                    // Only the first crossing point is tested against the valve boxes, at the
                    // height of the pipe's start point; a crossing with a valve box there is not reported.
                    double pipeZ = JsonConverter.ToSegment3d(pipeSeg.Value.StrLocation).StartPoint.Z;

                    // The valve box lookup runs only after GetInsertPoints finds a crossing in
                    // plan, and a pipe is reported once for every wall it crosses.
                    if (CurveUtils.GetInsertPoints(wallSeg, pipeSeg.Key, out insertPoints) && MinBoundaryBoxItemUtils.GetBoxItemAtPoint(valveBoxs, Point2dUtils.To3d(insertPoints.First(), pipeZ)) == null)
                    {
                        crossWallPipes.Add(new Tuple<WaterPipe, Wall>(pipeSeg.Value, wall));
                    }
                }
            }

            return crossWallPipes;
        }

        private List<Tuple<WaterPipe, MinBoundaryBoxItem>> CheckPipeAndSlab(List<MinBoundaryBoxItem> slabBoxs, List<WaterPipe> pipes, List<MinBoundaryBoxItem> valveBoxs)
        {
            List<Tuple<WaterPipe, MinBoundaryBoxItem>> crossSlabPipes = new List<Tuple<WaterPipe, MinBoundaryBoxItem>>();

            // Each pipe is paired with its segment; equal segments are kept.
            List<KeyValuePair<Segment3d, WaterPipe>> pipeSegs = pipes.Select(t => new KeyValuePair<Segment3d, WaterPipe>(JsonConverter.ToSegment3d(t.StrLocation), t)).ToList();

            foreach (MinBoundaryBoxItem boundaryBoxItem in slabBoxs)
            {
                foreach (KeyValuePair<Segment3d, WaterPipe> pipeSeg in pipeSegs)
                {
                    if (MinBoundaryBoxItemUtils.IsPipeCrossBox(pipeSeg.Value, boundaryBoxItem))
                    {
                        // The crossing test uses the whole pipe, but the valve box is looked up at
                        // the pipe's start point in plan, raised to mid-height of the slab box;
                        // for a box from 2800 to 3000 that height is 2900.
                        Point2d point2D = Point3dUtils.To2d(pipeSeg.Key.StartPoint);

                        if (MinBoundaryBoxItemUtils.GetBoxItemAtPoint(valveBoxs, Point2dUtils.To3d(point2D, (boundaryBoxItem.TopZ + boundaryBoxItem.BottomZ) / 2)) == null)
                        {
                            crossSlabPipes.Add(new Tuple<WaterPipe, MinBoundaryBoxItem>(pipeSeg.Value, boundaryBoxItem));
                        }
                    }
                }
            }

            return crossSlabPipes;
        }
    }
}
