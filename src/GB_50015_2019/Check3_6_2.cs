/*
 * Finds supply pipes passing through rooms and water pipes running above electrical distribution
 * boards. Both methods test each pipe against every candidate and return only pipes with at least
 * one hit, each paired with the hits found.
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
    [ClauseIndex(Number = "GB 50015-2019-3.6.2")]
    public class Check3_6_2 : ClauseInspector
    {
        /// <summary>
        /// 检测给水管道穿过卧室、起居室、书房
        /// </summary>
        /// <param name="supplyPipes"></param>
        /// <param name="spaces"></param>
        /// <returns></returns>
        private List<Tuple<WaterPipe, List<Space>>> CheckPipeCrossSpace(List<WaterPipe> supplyPipes, List<Space> spaces)
        {
            List<Tuple<WaterPipe, List<Space>>> crossRooms = new List<Tuple<WaterPipe, List<Space>>>();

            foreach (WaterPipe pipe in supplyPipes)
            {
                List<Space> crossSpaces = new List<Space>();

                foreach (Space space in spaces)
                {
                    // The space's box is rebuilt inside the pipe loop, so each space is boxed once
                    // per pipe.
                    MinBoundaryBoxItem boundaryBoxItem = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItem<Space>(space, null);

                    if (MinBoundaryBoxItemUtils.IsPipeCrossBox(pipe, boundaryBoxItem))
                    {
                        crossSpaces.Add(space);
                    }
                }

                if (crossSpaces.Any())
                {
                    crossRooms.Add(new Tuple<WaterPipe, List<Space>>(pipe, crossSpaces));
                }
            }

            return crossRooms;
        }

        /// <summary>
        /// 检测冷水管是否穿越配电柜
        /// </summary>
        /// <param name="waterPipes"></param>
        /// <param name="distributionBoards"></param>
        /// <returns></returns>
        private List<Tuple<WaterPipe, List<ElectricDistributionBoard>>> CheckPipeOnDistribution(List<WaterPipe> waterPipes, List<ElectricDistributionBoard> distributionBoards)
        {
            List<Tuple<WaterPipe, List<ElectricDistributionBoard>>> crossPoints = new List<Tuple<WaterPipe, List<ElectricDistributionBoard>>>();

            // Board outlines are computed once up front and looked up by Id inside the loop;
            // ToDictionary throws if two boards share an Id.
            Dictionary<Int64, MinBoundingBox2d> boardsDic = distributionBoards.ToDictionary(x => x.Id, x => IDBGeometryUtils.GetOMBB(x));

            foreach (WaterPipe pipe in waterPipes)
            {
                // Vertical pipes never appear in the result; for the rest, the start point's Z
                // stands for the pipe height.
                if (!WaterPipeUtils.IsVerticalPipe(pipe))
                {
                    Segment3d pipeSeg = JsonConverter.ToSegment3d(pipe.StrLocation);

                    double pipeZ = pipeSeg.StartPoint.Z;

                    Segment2d pipeSeg2d = LineUtils.To2d(pipeSeg);

                    List<ElectricDistributionBoard> crossBoards = new List<ElectricDistributionBoard>();

                    foreach (var board in distributionBoards)
                    {
                        if (!StoreyUtils.IsSameStorey(pipe, board))
                        {
                            continue;
                        }

                        Point3d? distributionCenter = JsonConverter.ToPoint3d(board.StrLocation);

                        // Value requires the board location to parse. A board counts only when the
                        // pipe height is strictly above the board's location height: a pipe at
                        // 2800 over a board at 1500 passes, while a pipe at 1500 does not.
                        if (!DoubleExtend.IsGreater(pipeZ, distributionCenter.Value.Z))
                        {
                            continue;
                        }

                        MinBoundingBox2d minBox2d = boardsDic[board.Id];

                        // The whole plan segment must lie within the board's outline. The search
                        // stops at the first such board, so each reported list holds one board.
                        if (CurveUtils.IsSegmentInPolygon(pipeSeg2d, minBox2d.GetEdges()))
                        {
                            crossBoards.Add(board);
                            break;
                        }
                    }

                    if (crossBoards.Any())
                    {
                        crossPoints.Add(new Tuple<WaterPipe, List<ElectricDistributionBoard>>(pipe, crossBoards));
                    }
                }
            }

            return crossPoints;
        }
    }
}
