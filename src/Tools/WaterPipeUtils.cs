/*
 * Sorts water pipes into domestic hot, cold and drain kinds by comparing their MEP system type,
 * and reads a pipe's centre line from its location string. The vertical check is passed on to
 * FireProtectionUtils.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.Tools
{
    /// <summary>
    /// 给排水管道工具类
    /// </summary>
    public static class WaterPipeUtils
    {
        /// <summary>
        /// 是否是竖直管（见 FireProtectionUtils.IsVerticalPipe）
        /// </summary>
        public static bool IsVerticalPipe(this WaterPipe pipe)
        {
            // Passes the pipe through unchanged, so any rule for what counts as vertical lives in
            // FireProtectionUtils alone.
            return FireProtectionUtils.IsVerticalPipe(pipe);
        }

        /// <summary>
        /// 是否是生活热水管
        /// </summary>
        public static bool IsHotPipe(WaterPipe pipe)
        {
            // Compares against a single system type, so a pipe on any other system gives false.
            return pipe.MepSystemType == MEPSystemType.DomesticHotWater;
        }

        /// <summary>
        /// 是否是生活冷水（给水）管
        /// </summary>
        public static bool IsColdPipe(WaterPipe pipe)
        {
            return pipe.MepSystemType == MEPSystemType.DomesticColdWater;
        }

        /// <summary>
        /// 是否是生活排水管：排水、污水、废水及卫生器具排水系统
        /// </summary>
        public static bool IsDrainPipe(this WaterPipe pipe)
        {
            var type = pipe.MepSystemType;
            // Any of these four system types counts as drainage. Every other type, hot and cold
            // water included, gives false.
            return type == MEPSystemType.PipeDrain || type == MEPSystemType.Sewage
                || type == MEPSystemType.WASTE || type == MEPSystemType.PLUMBING_FIXTURE;
        }

        /// <summary>
        /// 管道中心线
        /// </summary>
        public static Segment3d GetPipeSegment3d(this WaterPipe pipe)
        {
            // Parses StrLocation, the element's location text, into a start and end point. The
            // result is only as good as that string.
            return JsonConverter.ToSegment3d(pipe.StrLocation);
        }
    }
}
