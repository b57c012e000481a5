using System.Collections.Generic;
using FENBEVO.DesignRule;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// Result starts false and Description starts empty, so an early return reads as a failed check
    /// with no text.
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        /// 设计结果
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// 使用图例
        /// </summary>
        public LegendId? LegendId { get; set; }

        /// <summary>
        /// 关联图元
        /// </summary>
        public List<object> RelatedObjects { get; } = new List<object>();

        /// <summary>
        /// 问题构件
        /// </summary>
        public List<Component> Components { get; } = new List<Component>();
    }
}
