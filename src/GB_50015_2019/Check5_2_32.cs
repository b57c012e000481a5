/*
 * Reports horizontal rainwater pipes that cross, in plan, an outer wall of an underground storey
 * on the same storey when no floor drain is found at the crossing point. Inspect collects the
 * pipes, walls and floor-drain boxes, and CheckPipeAndWall tests every wall against every pipe,
 * returning each failing pipe-wall pair. Each pair becomes one component under case "2", with the
 * wall attached as its graphic element.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    /// 5.2.32 室内雨水管道穿越变形缝处应采取厚槽承受管道不均匀沉降的措施，采用套管或砌体防护，穿越非人行道时，过水断面积不宜小于管道断面积的1.2倍，穿越人行道时宜为管道断面积的1.5倍；采用柔性防水套管时，穿越处的过水断面积宜为管道断面积的2.0倍。
    ///当管道穿越地下室外墙时，应采取防水措施。
    /// </summary>
    [ClauseIndex("GB 50015-2019-5.2.32")]
    public class Check5_2_32 : ClauseInspector
    {
        /// <summary>
        /// Returns null when there are no rainwater pipes; otherwise an IssueModel, possibly with
        /// no components.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //错误字典
            IssueDic failDic = new IssueDic();
            //所有的雨水管道
            List<WaterPipe> waterPipes = _data.Get<WaterPipe>().FindAll(t => t.MepSystemType == MEPSystemType.雨水系统);
            if (!waterPipes.Any())
            {
                return null;
            }
            //所有的墙
            List<Wall> walls = _data.Get<Wall>();
            //所有的地漏
            var valves = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(
                _data.Get<Valve>().FindAll(t => t.ValveType == ValveType.地漏),
                t => t.ValveType.ToDescription());

            //每个墙上是否穿越管子
            //对于水平管，判断是否相交
            var pipes = waterPipes.FindAll(t => !WaterPipeUtils.IsVerticalPipe(t));
            Description issue = new Description("雨水管穿越地下室外墙处，未采取防水措施");
            // Only the outer walls of the underground storeys are checked.
            var cWalls = WallUtils.GetOuterWall(walls.FindAll(t => StoreyUtils.IsUndergroundStorey(t)));
            // Floor drains are passed as bounding-box items so a crossing can be matched to a
            // drain by point lookup.
            var checkPipes = CheckPipeAndWall(cWalls, pipes, valves);
            foreach (var item in checkPipes)
            {
                var pipe = item.Item1;
                // The crossed wall is highlighted with the pipe, so a pipe crossing two walls
                // yields two components.
                List<GraphicElement> graphicElements = new List<GraphicElement>() { item.Item2 };
                Description iss = new Description("雨水管穿越地下室外墙处，未设置防水套管");
                Component com = IssueModelUtils.GetComponent(pipe, iss, graphicElements);
                failDic.AddComponent(new IssueCaseInfo() { CaseName = "2", Issue = issue }, com);
            }
            return new IssueModel(failDic);
        }
        /// <summary>
        /// Work grows with walls times pipes; results come in wall order, and one pipe may appear
        /// once per wall it crosses.
        /// </summary>
        private List<Tuple<WaterPipe, Wall>> CheckPipeAndWall(List<Wall> walls, List<WaterPipe> pipes, List<MinBoundaryBoxItem> valveBoxs)
        {
            List<Tuple<WaterPipe, Wall>> results = new List<Tuple<WaterPipe, Wall>>();
            // Each pipe is paired with its plan segment; equal segments are kept.
            List<KeyValuePair<Segment2d, WaterPipe>> dics = pipes.Select(t => new KeyValuePair<Segment2d, WaterPipe>(JsonConverter.ToSegment2d(t.StrLocation), t)).ToList();
            foreach (var wall in walls)
            {
                Segment2d seWall = JsonConverter.ToSegment2d(wall.StrLocation);
                foreach (var pair in dics)
                {
                    var sePipe = pair.Key;
                    // The crossing test is done in plan, between a pipe and the outer walls of
                    // its own storey.
                    if (StoreyUtils.IsSameStorey(pair.Value, wall) && CurveUtils.GetInsertPoints(seWall, sePipe, out var crossPoint))
                    {
                        //可能有管子在阀门上
                        // The valve is looked for at the crossing, at the height of the pipe's start point.
                        var point = Point2dUtils.To3d(crossPoint.First(), JsonConverter.ToSegment3d(pair.Value.StrLocation).StartPoint.Z);
                        var valveBoxItem = valveBoxs.GetBoxItemAtPoint(point);
                        // Only crossings with no floor-drain box at that point are reported; when
                        // the segments meet at several points only the first is checked.
                        if (valveBoxItem == null)
                        {
                            results.Add(new Tuple<WaterPipe, Wall>(pair.Value, wall));
                        }
                    }
                }
            }
            return results;
        }
    }
}
