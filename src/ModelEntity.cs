namespace FENBEVO.IDBAlgorithm
{
    using System;

    /// <summary>
    /// 模型实体
    /// </summary>
    public class ModelEntity : IEquatable<ModelEntity>
    {
        /// <summary>
        /// 初始化一个模型实体实例
        /// </summary>
        /// <remarks>
        /// <paramref name="name"/> 不能为空
        /// </remarks>
        /// <param name="name">实体名称</param>
        public ModelEntity(string name) :
            this(name, null)
        {
        }

        /// <summary>
        /// 初始化一个模型实体实例
        /// </summary>
        /// <remarks>
        /// <paramref name="name"/> 不能为空
        /// </remarks>
        /// <param name="name">实体名称</param>
        /// <param name="parent">父实体类型</param>
        public ModelEntity(string name, Type parent)
        {
            // Whitespace-only names are rejected as well, so every entity has a usable key name.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("实体名称不能为空", nameof(name));
            }
            Name = name;
            // Parent may be null; it takes no part in equality.
            Parent = parent;
        }

        /// <summary>
        /// 获取父实体类型
        /// </summary>
        public Type Parent { get; }

        /// <summary>
        /// 获取实体名称
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 判断重复
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(ModelEntity other)
        {
            if (other == null)
            {
                return false;
            }

            // Identity is the name alone, compared ordinally and case-sensitively; two entities
            // with the same name and different Parent are equal.
            return this.Name == other.Name;
        }

        /// <summary>
        /// 判断重复
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return obj is ModelEntity entity && this.Equals(entity);
        }

        /// <summary>
        /// 获取哈希码
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hash depends only on Name, consistent with Equals; Name is never null after
            // construction.
            return this.Name.GetHashCode();
        }
    }
}
