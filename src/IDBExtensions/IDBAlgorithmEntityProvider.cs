/*
 * Supplies no entity extensions. GetExtensions returns a new empty list on every call.
 */
using System.Collections.Generic;
using FENBEVO.IDBModel.Extensions;

namespace FENBEVO.IDBAlgorithm.IDBExtensions
{
    /// <summary>
    /// 实体扩展提供者
    /// </summary>
    public class IDBAlgorithmEntityProvider : IEntityExtensionProvider
    {
        /// <summary>
        /// 获取扩展方法列表
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IEntityExtension> GetExtensions()
        {
            return new List<IEntityExtension>();
        }
    }
}
