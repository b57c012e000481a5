/*
 * Builds three distance limits from the clause's rule rows: evacuation door on a direct aisle,
 * between two exits, and on a pocket aisle. Each limit is the largest table value whose conditions
 * hold, scaled by building height, occupancy category, civil level and one-way or two-way
 * evacuation. The limits then drive two path checks: doors along aisles, and points inside rooms
 * to their doors. Findings from both checks go into one issue dictionary, and null is returned
 * when no limit was derived.
 */
using FENBEVO.DesignRule;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 5.5.15
    /// 一、直通疏散走道的疏散门至最近安全出口的直线距离不应大于下表的规定
    /// 1. 单层或多层公共建筑、高层建筑中的低层区
    /// 2. 高层建筑中的高层区
    /// 二、位于两个安全出口之间的疏散门至最近安全出口的直线距离不应大于下表的规定
    /// 1. 单层或多层公共建筑、高层建筑中的低层区
    /// 2. 高层建筑中的高层区
    /// 三、袋形走道两侧或尽端的疏散门至最近安全出口的直线距离不大于下表的规定
    /// 1. 单层或多层公共建筑、高层建筑中的低层区
    /// 2. 高层建筑中的高层区
    /// 四、房间内任一点至最近直通疏散走道的疏散门的直线距离，不应大于袋形走道两侧或尽端的疏散门至最近安全出口的直线距离
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.15")]
    public class Check5_5_15 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic elements = new IssueDic();

            #region 建筑功能

            // The building data and the first project's direction flag pick the scaling branch
            // below; true means one-way evacuation.
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);

            // 逃生疏散方向（单向/双向）
            bool unidirect = _data.Get<Projects>()[0].Direction;

            #endregion

            #region 目的变量

            // 直通疏散走道
            double maxDistanceInAisle = 0;
            // 位于两个安全出口之间
            double maxDistanceInSafetyExitArea = 0;
            // 袋形走道两侧或尽端
            double maxDistanceInPocketAisle = 0;

            #endregion

            #region 距离要求记录

            // 满足以下条件之一的高层建筑中的低层区
            // （1） 建筑高度不大于100m的高层建筑中的商业服务网点
            // （2） 高层住宅建筑
            // （3） 建筑高度不大于150m的高层病房楼
            // （4） 高层办公楼

            "直通疏散走道的疏散门至最近安全出口的直线距离不应大于表5.5.15的规定".SearchClauseByRule(
                (If, Then, IsAct) =>
                {
                    // The door-to-nearest-exit distance and door-in-room conditions are skipped
                    // because they describe the target, not a precondition. Any other condition
                    // that fails ends the callback for this rule, so its Then rows add nothing.
                    foreach (var lor in If.Values)
                    {
                        // 不读这些属性信息
                        if (lor.Left is EOS eosLeft && lor.Right is AttributeValue)
                        {
                            string firstEntity = eosLeft.Entity.GetMainEntity();
                            string secondEntity = ((NamedObject)eosLeft.Op).Name;
                            string thirdEntity = eosLeft.SubEntity.GetMainEntity();

                            if (firstEntity == RuleDicUtils.疏散门)
                            {
                                if (secondEntity == "至...直线距离" && thirdEntity == RuleDicUtils.最近安全出口)
                                    continue;
                                else if (secondEntity == RuleDicUtils.属于 && thirdEntity == RuleDicUtils.房间)
                                    continue;
                            }
                        }
                        bool patternResult = lor.CheckLorRSlots(If);
                        if (!patternResult)
                            // 该if中的关系不满足的话，发生在该if下的目的查询都不会执行
                            return;
                    }

                    // 确认要满足的子项For规则：疏散门 直通  直通疏散走道
                    foreach (var lor in Then.Values)
                    {
                        if (lor.Left is EOS eosThen)
                        {
                            // Only Then rows whose right side is an attribute value can give a
                            // distance.
                            Object targetValueThen = (lor as LOR).Right;

                            if (targetValueThen is AttributeValue attributeValue)
                            {
                                string firstEntity = eosThen.Entity.GetMainEntity();
                                string secondEntity = eosThen.Op.Name;
                                string thirdEntity = eosThen.SubEntity.GetMainEntity();
                                // Name and unit are joined so the parser reads the number together
                                // with its unit as a length. A row whose text does not parse is
                                // ignored.
                                string name = attributeValue.Name + attributeValue.Unit;
                                if (firstEntity == RuleDicUtils.疏散门 &&
                                    secondEntity == "至...直线距离" &&
                                    thirdEntity == RuleDicUtils.最近安全出口 &&
                                    TextValueParser.Instance.TryParse(name, MeasureType.Length, 1, out double val1))
                                {
                                    // The branches are tried in order and the first match wins.
                                    // A/B must be below 100 m, H level 3 at most 100 m, and H
                                    // level 2 below 150 m, while C and D have no height bound. Any
                                    // other occupancy adds nothing.
                                    if (buildingInfo.BuildingHeight < 100 && (buildingInfo.OccupancyCategory == OccupancyCategory.A || buildingInfo.OccupancyCategory == OccupancyCategory.B))
                                    {
                                        if (unidirect)
                                        {
                                            // Math.Max keeps the largest value over all matching
                                            // rows, so a later row can raise a limit but never
                                            // lower it. Rows of 30 m and 40 m leave 40 m.
                                            maxDistanceInAisle = Math.Max(val1, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1, maxDistanceInPocketAisle);
                                        }
                                        else
                                        {
                                            // For two-way evacuation all three limits are 25%
                                            // higher; 40 m becomes 50 m.
                                            maxDistanceInAisle = Math.Max(val1 * 1.25, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.25, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.25, maxDistanceInPocketAisle);
                                        }
                                    }
                                    else if (buildingInfo.BuildingHeight <= 100 && buildingInfo.OccupancyCategory == OccupancyCategory.H && buildingInfo.CivilLevel == 3)
                                    {
                                        if (unidirect)
                                        {
                                            maxDistanceInAisle = Math.Max(val1, maxDistanceInAisle);
                                            // Here the aisle limit is the table value, and the
                                            // between-exits and pocket limits are one 25% step
                                            // higher. For example, 20 m gives 20 m and 25 m.
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.25, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.25, maxDistanceInPocketAisle);
                                        }
                                        else
                                        {
                                            maxDistanceInAisle = Math.Max(val1 * 1.25, maxDistanceInAisle);
                                            // 1.5625 equals 1.25 × 1.25, two 25% steps. For
                                            // example, 20 m gives 25 m in the aisle and 31.25 m
                                            // for the other two.
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.5625, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.5625, maxDistanceInPocketAisle);
                                        }
                                    }
                                    else if (DoubleExtend.IsLess(buildingInfo.BuildingHeight, 150) && buildingInfo.OccupancyCategory == OccupancyCategory.H && buildingInfo.CivilLevel == 2)
                                    {
                                        if (unidirect)
                                        {
                                            maxDistanceInAisle = Math.Max(val1, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.25, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.25, maxDistanceInPocketAisle);
                                        }
                                        else
                                        {
                                            maxDistanceInAisle = Math.Max(val1 * 1.25, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.5625, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.5625, maxDistanceInPocketAisle);
                                        }
                                    }
                                    else if (buildingInfo.OccupancyCategory == OccupancyCategory.C)
                                    {
                                        if (unidirect)
                                        {
                                            maxDistanceInAisle = Math.Max(val1, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.25, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.25, maxDistanceInPocketAisle);
                                        }
                                        else
                                        {
                                            maxDistanceInAisle = Math.Max(val1 * 1.25, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.5625, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.5625, maxDistanceInPocketAisle);
                                        }
                                    }
                                    else if (buildingInfo.OccupancyCategory == OccupancyCategory.D)
                                    {
                                        if (unidirect)
                                        {
                                            // Category D starts one step above the others even for
                                            // one-way evacuation, so 20 m gives 25 m and 31.25 m.
                                            maxDistanceInAisle = Math.Max(val1 * 1.25, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(val1 * 1.5625, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(val1 * 1.5625, maxDistanceInPocketAisle);
                                        }
                                        else
                                        {
                                            // Two-way D multiplies by 1.5625, then by 1.25 for the
                                            // others, three 25% steps in all; 20 m gives 31.25 m in
                                            // the aisle and about 39.06 m for the others.
                                            var tempVal = val1 * 1.5625;
                                            maxDistanceInAisle = Math.Max(tempVal, maxDistanceInAisle);
                                            maxDistanceInSafetyExitArea = Math.Max(tempVal * 1.25, maxDistanceInSafetyExitArea);
                                            maxDistanceInPocketAisle = Math.Max(tempVal * 1.25, maxDistanceInPocketAisle);
                                        }
                                    }
                                }
                            }
                        }
                    }
                });

            // Every branch updates all three limits together, so a zero here means no rule row
            // matched and parsed. The clause is then treated as not applicable.
            if (maxDistanceInAisle == 0 || maxDistanceInSafetyExitArea == 0 || maxDistanceInPocketAisle == 0)
                return null;

            #endregion

            var inAisleDesc = new Description("房间门至最近安全出口的直线距离应符合要求", false);
            // The aisle and between-exits limits are checked together on aisle paths from room
            // evacuation doors, and results are appended through the ref dictionary.
            CheckUtils.CheckEvacuationPathsInAisles(maxDistanceInAisle, maxDistanceInSafetyExitArea, RuleDicUtils.房间疏散门, inAisleDesc, ref elements);

            var inPocketAisleDesc = new Description("房间内任一点至最近直通疏散走道的疏散门的直线距离应符合要求", false);
            // The pocket-aisle limit also caps the distance from any point in a room to its
            // evacuation door.
            CheckUtils.CheckEvacuationPathsInSpaceGraph(maxDistanceInPocketAisle, RuleDicUtils.疏散门, inPocketAisleDesc, ref elements);

            return new IssueModel(elements);
        }
    }
}
