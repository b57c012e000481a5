namespace FENBEVO.IDBAlgorithm
{
    /// <summary>Terms of the rule language that the LOR checkers look for.</summary>
    public static class RuleContent
    {
        public const string 楼梯 = "楼梯";
        public const string 套型 = "套型";
        public const string 疏散用楼梯 = "疏散用楼梯";
        public const string 疏散通道 = "疏散通道";
        public const string 台阶 = "台阶";
        public const string 栏杆扶手 = "栏杆扶手";
        public const string 设置 = "设置";
        public const string 两侧 = "两侧";
        public const string 满足 = "满足";
        public const string 不满足 = "不满足";
    }

    /// <summary>Terms of the rule language that the evacuation-distance clauses look for.</summary>
    public static class RuleDicUtils
    {
        public const string 疏散门 = "疏散门";
        public const string 房间疏散门 = "房间疏散门";
        public const string 最近安全出口 = "最近安全出口";
        public const string 疏散走道 = "疏散走道";
        public const string 房间 = "房间";
        public const string 属于 = "属于";
        public const string 直通 = "直通";
        public const string 位于 = "位于";
    }
}
