using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    /// <summary>
    /// 地下室、局部下沉式广场等设置的楼梯的踏步下口距结构梁底或板底净高不应小于2.0m。
    /// </summary>
    [ClauseIndex(Number = "GB 50352-2019-6.8.5")]
    public class Check6_8_5 : CheckByRule
    {
    }
}
