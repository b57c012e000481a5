using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 模型对象集合的扩展
    /// </summary>
    public static class IDBObjectExtension
    {
        /// <summary>
        /// The same objects as a list of IDBObject.
        /// </summary>
        public static List<IDBObject> CastToIDBObject<T>(this IEnumerable<T> objects) where T : IDBObject
        {
            return objects.Cast<IDBObject>().ToList();
        }
    }
}
