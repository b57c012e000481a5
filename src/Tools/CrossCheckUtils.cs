/*
 * Finds every pairing of a pipe with a graphic element's space box that the pipe crosses. The
 * elements are first reduced to minimum boundary boxes, with getdisplay passed through for their
 * display names, and then every pipe is tested against every box.
 */
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.Tools
{
    public class CrossCheckUtils
    {
        /// <summary>
        /// 检查管线穿图元
        /// </summary>
        public static List<Tuple<DistributionFlowElement, MinBoundaryBoxItem>> CheckPipeCrossGraphicElement<T>(List<DistributionFlowElement> waterPipes, List<T> graphicElements, Func<T, string> getdisplay = null) where T : GraphicElement
        {
            // A pipe that crosses several boxes yields one tuple per box. A pipe that crosses none
            // adds nothing, so an empty list means no crossings were found.
            var results = new List<Tuple<DistributionFlowElement, MinBoundaryBoxItem>>();
            List<MinBoundaryBoxItem> minBoundaryBoxItems = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(graphicElements, getdisplay);
            foreach (var pipe in waterPipes)
            {
                // The test is a full nested loop, so its cost grows as pipes times boxes.
                foreach (var minBoundaryBoxItem in minBoundaryBoxItems)
                {
                    if (MinBoundaryBoxItemUtils.IsPipeCrossBox(pipe, minBoundaryBoxItem))
                    {
                        results.Add(new Tuple<DistributionFlowElement, MinBoundaryBoxItem>(pipe, minBoundaryBoxItem));
                    }
                }
            }
            return results;
        }
    }
}
