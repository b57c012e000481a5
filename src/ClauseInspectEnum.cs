namespace FENBEVO.IDBAlgorithm
{


    /// <summary>
    /// 建筑区域划分依据
    /// </summary>
    public enum ArchiAreaOption
    {
        // 全部
        All,
        // 地上区域
        Overground,
        // 地下区域
        Underground
    }

    /// <summary>
    /// 楼层分类
    /// </summary>
    public enum BuildingStoreyCategory
    {
        SingleMultipleStorey,   // 单层及多层建筑
        HighRise,   // 高层建筑
    };

    public enum DoorLocation
    {
        CenterPoint,
        VertexPoint,
    }

    /// <summary>
    /// (防火标准)门的位置类型
    /// </summary>
    enum DoorLocationType
    {
        /// <summary>
        /// Measured at the door's center point.
        /// </summary>
        BetweenTwoSafetyExit,   // 两个安全出口之间(门的中心点)
        /// <summary>
        /// Measured at the door's edge vertices.
        /// </summary>
        PocketAisle,            // 疏散通道(门的边线顶点)
    }

    /// <summary>
    /// Comparison applied between a measured value and a required limit.
    /// </summary>
    public enum RelationOption
    {
        LessThan,
        GreaterThan,
        EqualTo,
        LessThanOrEqualTo,
        GreaterThanOrEqualTo,
    };

    public enum TupleType
    {
        Clause, // 条文
        Method, // 方法
    }
}
