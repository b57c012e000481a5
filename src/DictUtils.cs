using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 字典工具类
    /// </summary>
    public static class DictUtils
    {
        /// <summary>
        /// 适用于一个Key对应N个Value值的二维字典
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddToDict<TKey, TValue>(this Dictionary<TKey, List<TValue>> dict, TKey key, TValue value)
        {
            // This groups values under a key: it creates the list on first use and appends to it
            // afterwards. Duplicate values are kept.
            List<TValue> list;
            if (dict.TryGetValue(key, out list))
            {
                list.Add(value);
            }
            else
            {
                dict[key] = new List<TValue> { value };
            }
        }

        /// <summary>
        /// 适用于一个Key对应N个Value值的二维字典
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="values"></param>
        public static void AddToDict<TKey, TValue>(this Dictionary<TKey, List<TValue>> dict, TKey key, List<TValue> values)
        {
            List<TValue> list;
            if (dict.TryGetValue(key, out list))
            {
                list.AddRange(values);
            }
            else
            {
                // The incoming list is copied, so later changes to values do not affect the
                // dictionary entry, and vice versa.
                dict[key] = new List<TValue>(values);
            }
        }

        /// <summary>The value under the key, or defaultValue when the key is absent.</summary>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            TValue value;
            return dict.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
