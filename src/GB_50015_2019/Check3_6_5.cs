/*
 * Describes rooms, furniture and gutters as bounding-box items with a display label and top and
 * bottom heights, so that water pipes can be tested against them. One check pairs each pipe with
 * every item it crosses. Another pairs each vertical pipe with every item whose height range it
 * overlaps and whose plan boundary lies closer than MinDistance to the pipe. It also records the
 * shortest connecting segment for display.
 */
using System;
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    /// 压力管道及管廊内的管道不宜穿过橱柜、洁具、风道等
    /// </summary>
    [ClauseIndex(Number = "GB 50015-2019-3.6.5")]
    public class Check3_6_5 : ClauseInspector
    {
        /// <summary>
        /// 管线与实体间最小距离
        /// </summary>
        const double MinDistance = 500;

        /// <summary>
        /// 获取跟管线可能产生冲突的实体
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="gutters"></param>
        /// <param name="furnitures"></param>
        /// <returns></returns>
        List<MinBoundaryBoxItem> GetBeCrossedItems(List<Space> rooms,
            List<Gutter> gutters, List<Furniture> furnitures)
        {
            // The item labels come from the room name, the furniture type description and the
            // gutter type name respectively.
            var returnDatas = new List<MinBoundaryBoxItem>();
            //返回空间
            returnDatas.AddRange(MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(rooms, t=>t.Name));
            //家具
            returnDatas.AddRange(MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(furnitures, t=> t.FurnitureType.ToDescription()));
            //沟槽
            returnDatas.AddRange(MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(gutters, t => t.TypeName));
            return returnDatas;
        }

        /// <summary>
        /// 检查是否有管线穿过实体
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        List<Tuple<WaterPipe, MinBoundaryBoxItem>> CheckPipeCrossEntity(List<WaterPipe> pipes,
            List<MinBoundaryBoxItem> items)
        {
            // Every pipe is tested against every item, so one pipe crossing several items yields
            // several pairs.
            var returnDatas = new List<Tuple<WaterPipe, MinBoundaryBoxItem>>();
            foreach (var pipe in pipes)
            {
                foreach (var minBoundaryBoxItem in items)
                {
                    if (MinBoundaryBoxItemUtils.IsPipeCrossBox(pipe, minBoundaryBoxItem))
                    {
                        returnDatas.Add(new Tuple<WaterPipe, MinBoundaryBoxItem>(pipe, minBoundaryBoxItem));
                    }
                }
            }
            return returnDatas;
        }

        /// <summary>
        /// 垂直管线是否跟实体距离过近
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        List<Tuple<WaterPipe, MinBoundaryBoxItem, Segment3d>> CheckVecrticalPipeDisToEntity(List<WaterPipe> pipes, List<MinBoundaryBoxItem> items)
        {
            var returnDatas = new List<Tuple<WaterPipe, MinBoundaryBoxItem, Segment3d>>();
            foreach (var pipe in pipes)
            {
                // Non-vertical pipes are ignored by this distance check.
                if (pipe.IsVerticalPipe())
                {
                    var pipeSeg= pipe.StrLocation.ToSegment3d();
                    foreach (var item in items)
                    {
                        var isReturn = false;
                        var topZ = item.TopZ;
                        var bottomZ = item.BottomZ;
                        Segment3d minLine = null;
                        // Both comparisons are strict, so ranges that only touch do not count. A
                        // pipe spanning 0 to 3000 against an item spanning 3000 to 6000 is
                        // skipped.
                        if (pipeSeg.GetBottomZ().IsLess(topZ) && pipeSeg.GetTopZ().IsGreater(bottomZ))
                        {
                            var minDis = double.MaxValue;
                            // Distance is measured from the plan position of the pipe's start
                            // point only.
                            var startPt = pipeSeg.StartPoint.To2d();
                            foreach (var bound in item.Boundaries)
                            {
                                // The nearest point is taken over every boundary edge of the item,
                                // keeping the overall minimum across the edges.
                                var nearestPoint = bound.GetNearestPoint(startPt).Value;
                                var dis = nearestPoint.Distance(startPt);
                                if (dis.IsLess(minDis))
                                {
                                    minDis = dis;
                                    // The connecting segment is drawn at the item's top height so
                                    // it can be shown alongside the item.
                                    minLine = new Segment3d(startPt.To3d(topZ), nearestPoint.To3d(topZ));
                                }
                            }
                            // The threshold is strict. A nearest distance of 300 flags the pair,
                            // while exactly 500 does not.
                            if (minDis.IsLess(MinDistance))
                            {
                                isReturn = true;
                            }
                        }
                        if (isReturn)
                        {
                            returnDatas.Add(new Tuple<WaterPipe, MinBoundaryBoxItem, Segment3d>(pipe, item, minLine));
                        }
                    }
                }
                
            }
            return returnDatas;
        }
    }
}
