/*
 * Holds one graphic element's minimum space box: a display name, top and bottom heights, and the
 * 2D outline segments. It also keeps the element itself, so a crossing can be traced back to it.
 * CenterZ is computed on every read as the midpoint, so TopZ 3000 with BottomZ 0 gives 1500.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.Tools
{
    /// <summary>
    /// 用于管线穿图元空间最小包围盒获取
    /// </summary>
    public class MinBoundaryBoxItem
    {
        /// <summary>
        /// Stores each argument as given, with no check that topz is at least bottomz.
        /// </summary>
        public MinBoundaryBoxItem( string display, double topz, double bottomz, List<Segment2d> boundaries, GraphicElement entily)
        {
            Display = display;
            TopZ = topz;
            BottomZ = bottomz;
            // The caller's list object is held by reference, so later edits to that list show
            // through Boundaries.
            Boundaries = boundaries;
            Entity = entily;
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// 顶部Z
        /// </summary>
        public double TopZ { get; set; }

        /// <summary>
        /// 底部Z
        /// </summary>
        public double BottomZ { get; set; }

        /// <summary>
        /// 中部Z
        /// </summary>
        public double CenterZ { get { return (TopZ + BottomZ) / 2.0; } }

        /// <summary>
        /// 外边的二维包围盒
        /// </summary>
        public List<Segment2d> Boundaries { get; set; }

        /// <summary>
        /// 实体
        /// </summary>
        public GraphicElement Entity { get; set; }
    }
}
