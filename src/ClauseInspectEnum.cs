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

    /// <summary>
    /// (车库标准)机动车之间及机动车与墙、柱之间最小净距的审查类型
    /// </summary>
    public enum ParkingCheckType
    {
        机动车停车间距较长一侧,   // 平行式停车时机动车间纵向净距
        机动车停车间距较短一侧,   // 垂直式、斜列式停车时机动车间纵向净距
        机动车停车间距较长长端,   // 机动车间横向净距
        机动车停车边线与柱,       // 机动车与柱间净距
        机动车停车边线与墙长边侧, // 机动车与墙、护栏及其他构筑物间纵向净距
        机动车停车边线与墙短边侧, // 机动车与墙、护栏及其他构筑物间横向净距
        其他,
    }

    public enum TupleType
    {
        Clause, // 条文
        Method, // 方法
    }
}
