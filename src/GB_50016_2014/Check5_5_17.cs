/*
 * Reads two distance limits from the rule library: a door between two safety exits and a door on a
 * pocket aisle. It raises both by 25% when the building has a fire alarm, whole-building
 * sprinklers, or a height of 100 m or more. The limits then drive the aisle-path check and the
 * room-interior check. LoadRule stores the limits in instance fields that Inspect reads
 * afterwards, so it must run first on each call, and Inspect returns null when either limit is
 * missing. A second inspector for clause 5.5.18 is declared here with no members of its own.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 直通疏散走道的疏散门至最近安全出口的直线距离不应大于表5.5.17的规定。
    /// 位于两个安全出口之间的疏散门至最近安全出口的直线距离不应大于表5.5.17的规定。
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.17")]
    public class Check5_5_17 : ClauseInspector
    {
        #region 条文 规则数据

        /// <summary>
        /// Both fields are scaled in place by Inspect. Repeated calls do not compound the increase
        /// only because a successful LoadRule overwrites both fields first.
        /// </summary>
        private double minDoorDistance = 0;
        private double minPocketDoorDistance = 0;

        /// <summary>
        /// 载入规则库
        /// </summary>
        /// <param name="_rule">规则库</param>
        /// <returns></returns>
        private bool LoadRule(InspectRule _rule)
        {
            // These flags make the first matching row win for each limit; later rows never
            // overwrite it.
            bool inMinDoorDistanceLoaded = false;
            bool inMinPocketDoorDistanceLoaded = false;

            foreach (FENBEVO.DesignRule.SubItem subItem in _rule.SubItems)
            {
                foreach (FENBEVO.DesignRule.Rule rule in subItem.RuleItems)
                {
                    bool ifResult = true;

                    // Each rule starts with neither location known. The If conditions below say
                    // which limit its Then rows feed.
                    bool desInAisle = false;
                    bool desInSafetyArea = false;
                    // Direct-aisle and in-room conditions are skipped, and the two location
                    // conditions only set flags. Every other condition is checked with no model
                    // data, and the first failure rejects the rule.
                    foreach (LOR lor in rule.If.Values)
                    {
                        // 不读这些属性信息
                        if (lor.Left is EOS eosLeft && lor.Right is AttributeValue)
                        {
                            string firstEntity = eosLeft.Entity.GetMainEntity();
                            string secondEntity = eosLeft.Op.Name;
                            string thirdEntity = eosLeft.SubEntity.GetMainEntity();

                            if (firstEntity == RuleDicUtils.疏散门 && secondEntity == RuleDicUtils.直通 && thirdEntity == RuleDicUtils.疏散走道)
                                continue;
                            if (firstEntity == RuleDicUtils.疏散门 && secondEntity == RuleDicUtils.属于 && thirdEntity == RuleDicUtils.房间)
                                continue;
                            if (firstEntity == RuleDicUtils.疏散门 && secondEntity == RuleDicUtils.位于)
                            {
                                if (thirdEntity == "两个安全出口之间")
                                {
                                    desInSafetyArea = true;
                                    continue;
                                }
                                if (thirdEntity == "袋形走道两侧或尽端")
                                {
                                    desInAisle = true;
                                    continue;
                                }
                            }
                        }

                        bool patternResult = RuleUtils.CheckLOR(null, lor, CheckOptions.If, out CheckResult checkResult);

                        if (!patternResult)
                        {
                            ifResult = false;
                            break;
                        }
                    }

                    if (ifResult)
                    {
                        //确认要满足的子项For规则：疏散门 直通  直通疏散走道
                        foreach (LOR lor in rule.Then.Values)
                        {
                            // A rule that names neither location contributes nothing, even when
                            // its conditions hold.
                            if (desInAisle || desInSafetyArea)
                            {
                                //疏散门 至...直线距离 最近安全出口 有效
                                //疏散门 位于 两个安全出口之间 有效
                                //疏散门 位于 袋形走道两侧或尽端 有效
                                if (lor.Left is EOS eosThen)
                                {
                                    if (lor.Right is AttributeValue targetValueThen)
                                    {
                                        string firstEntity = eosThen.Entity.GetMainEntity();
                                        string secondEntity = eosThen.Op.Name;
                                        string thirdEntity = eosThen.SubEntity.GetMainEntity();
                                        string name = targetValueThen.Name + targetValueThen.Unit;
                                        if (firstEntity == RuleDicUtils.疏散门 && secondEntity == "至...直线距离" && thirdEntity == RuleDicUtils.最近安全出口
                                            && TextValueParser.Instance.TryParse(name, MeasureType.Length, 1, out double val1))
                                        {
                                            // A rule naming both locations fills both limits from
                                            // the same value.
                                            if (desInSafetyArea && !inMinDoorDistanceLoaded)
                                            {
                                                minDoorDistance = val1;
                                                inMinDoorDistanceLoaded = true;
                                            }

                                            if (desInAisle && !inMinPocketDoorDistanceLoaded)
                                            {
                                                minPocketDoorDistance = val1;
                                                inMinPocketDoorDistanceLoaded = true;
                                            }

                                            // Loading stops once both limits are set. For example,
                                            // a between-exits row of 40 m and a pocket row of 22 m
                                            // end the search at the second row.
                                            if (inMinDoorDistanceLoaded && inMinPocketDoorDistanceLoaded)
                                                return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reaching here means at least one limit was never found, and Inspect then reports the
            // clause as not applicable.
            return false;
        }
        #endregion

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!LoadRule(_rule))
                return null;

            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // A fire alarm system, whole-building sprinklers, or a height of at least 100 m raises
            // both limits by 25%; the 50% increase in the comment is not applied.
            bool atLeastOneTrue = buildingInfo.HasSomeAutoFireDistinguishSys(AutoFireDistinguishSystem.FireAlarm) || buildingInfo.HasSomeAutoFireDistinguishSys(AutoFireDistinguishSystem.whole) || buildingInfo.BuildingHeight >= 100;
            // For example, limits of 40 m and 22 m become 50 m and 27.5 m.
            if (atLeastOneTrue)
            {
                // 如果建筑物设有火灾自动报警系统或自动喷水灭火系统时，除与敞开楼梯间直接相连的门外，
                // 疏散门至最近安全出口的疏散距离可增加25%；当建筑物中全部设置火灾自动报警系统和自动喷水灭火系统时，
                // 除与敞开楼梯间直接相连的门外，疏散门至最近安全出口的疏散距离可增加50%
                // 建筑高度不小于100m的公共建筑，…应采用直通室外的封闭楼梯间
                minDoorDistance *= 1.25;
                minPocketDoorDistance *= 1.25;
            }

            IssueDic elements = new IssueDic();

            Description inAisleDesc = new Description("直通疏散走道的房间疏散门至最近安全出口的直线距离不应大于表5.5.17的规定", false);
            // The door limit and the pocket limit are checked together on aisle paths, and the
            // increase flag is passed on to the check.
            CheckUtils.CheckEvacuationPathsInAisles(minDoorDistance, minPocketDoorDistance, RuleDicUtils.房间疏散门, inAisleDesc, ref elements, atLeastOneTrue);

            Description inPocketAisleDesc = new Description("房间内任一点至房间直通疏散走道的疏散门的直线距离，不应大于表5.5.17规定的袋形走道两侧或尽端的疏散门至最近安全出口的直线距离", false);
            // The pocket limit alone caps the distance from any point in a room to its evacuation
            // door.
            CheckUtils.CheckEvacuationPathsInSpaceGraph(minPocketDoorDistance, RuleDicUtils.疏散门, inPocketAisleDesc, ref elements);

            return new IssueModel(elements);
        }
    }

    /// <summary>
    /// Clause 5.5.18 has no members of its own and relies entirely on the CheckByRule base.
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.18")]
    public class Check5_5_18 : CheckByRule { }
}
