using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 安全疏散门不应采用旋转门、
    /// 卷帘门、吊门和推拉门，
    /// 并不应设置门槛，其净宽不应小于0.8m，层数不超过2层且每层建筑面积不大于200m^2的住宅建筑，疏散门净宽不应小于0.8m
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.4.1")]
    public class Check6_4_1 : CheckByRule
    {
    }
}
