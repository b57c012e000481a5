/*
 * Supplies no custom entity property extensions. GetExtensions returns a new empty list on every
 * call.
 */
using System.Collections.Generic;
using FENBEVO.IDBModel.Extensions;

namespace FENBEVO.IDBAlgorithm.IDBExtensions
{
    /// <summary>
    /// 自定义属性扩展提供者
    /// </summary>
    public class IDBAlgorithmEntityPropertyProvider : IEntityPropertyExtensionProvider
    {
        /// <summary>
        /// 获取扩展方法列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IEntityPropertyExtension> GetExtensions()
        {
            return new List<IEntityPropertyExtension>();
        }
    }
}
