using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 住宅内部或外墙上装有能开启窗扇的窗户以及楼梯间外窗及窗下墙等，应采用不易引燃的保温材料填充
    /// </summary>
    [ClauseIndexAttribute(Number = "GB 50096-2011-6.4.6")]
    public class Check6_4_6 : CheckByRule
    {
    }
}
