/*
 * Checks residential buildings in the 27–54 height band for two things: suite entrance doors must
 * meet fire-proof level 乙级 when a unit has at most one staircase, and a unit whose stairs do not
 * link through the roof must have at least two safety exits per storey. Inspect walks the building
 * units once, building the roof and staircase maps. It then runs the safety-exit pass over the ids
 * that BuildingUnitUtils.FilterUnitsNotToRoof returns. CheckSuiteDoors writes into the same
 * IssueDic that Inspect returns.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.5.26")]
    public class Check5_5_26 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // Shared by both passes; CheckSuiteDoors receives it by ref and adds its door issues
            // here.
            var issueDic = new IssueDic();
            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            double buildingHeight = buildingInfo.BuildingHeight;
            // Only heights above 27 up to and including 54 are checked: 27.0 returns null with no
            // issues, 54.0 is inspected.
            if (buildingHeight <= 27 || buildingHeight > 54)
            {//不适合该条文检查
                // Returning null rather than an empty IssueModel marks the building as outside
                // this clause; the residence check below does the same.
                return null;
            }
            if (!BuildingInfoUtils.IsResidence(buildingInfo))
            {//不是住宅
                return null;
            }
            var roofs = _data.GetSpaces(SpaceCategory.屋面层); //屋面
            var doors = _data.Get<Door>();
            var rooms = _data.GetRooms();//房间
            var suiteEntranceDoors = SuiteTypeUtils.GetEntranceDoors();
            var staircases = StaircaseUtils.GetStaircase();
            var firstStorey = StoreyUtils.GetFirstStorey();

            var buildingUnits = BuildingUnitUtils.GetBuildingUnits();
            // Only units that have a roof get an entry here, and the second pass skips any id
            // missing from it, so units without a roof are never checked for safety exits.
            Dictionary<long, Space> unitUnitIdToRoofMap = new Dictionary<long, Space>();
            // Keys are roof ids and values are unit ids: if units A and B share roof R and each
            // reaches it by exactly one staircase, the map holds R -> [A, B].
            Dictionary<long, List<long>> unitIdToStaircasesMap = new Dictionary<long, List<long>>();
            List<long> unitsIdWithoutRoof = new List<long>();
            foreach (var unit in buildingUnits)
            {
                var roof = BuildingUnitUtils.GetUnitRoof(unit, roofs);
                if (roof != null)
                {
                    unitUnitIdToRoofMap.Add(unit.Id, roof);
                    var unitRoofStaircases = BuildingUnitUtils.GetUnitRoofStaircases(unit, roof, staircases, doors);
                    // Zero or one staircase reaching the roof sends the unit to both checks below;
                    // with two or more, the unit is skipped entirely.
                    if (unitRoofStaircases.Count() <= 1)
                    {//当楼梯未通至屋面或不能通过屋面连通时
                        //未连通的楼梯
                        if (unitRoofStaircases.Any())
                        {
                            // Units with no roof staircase stay out of this map but still join
                            // unitsIdWithoutRoof below.
                            if (!unitIdToStaircasesMap.ContainsKey(roof.Id))
                            {
                                unitIdToStaircasesMap.Add(roof.Id, new List<long>() { unit.Id });
                            }
                            else
                            {
                                unitIdToStaircasesMap[roof.Id].Add(unit.Id);
                            }
                        }

                        unitsIdWithoutRoof.Add(unit.Id);
                        var unitBoundary = BoundarySurface2dUtils.GetSpaceBoundary(unit);
                        if (unitBoundary != null)
                        {//查找单元相关的疏散楼梯在首层的户门
                            var unitStaircasesOnFirstStorey = BuildingUnitUtils.GetStaircasesOnUnitStorey(unit, staircases, firstStorey);
                            // Entrance doors are checked only when the unit has at most one
                            // staircase on the first storey. A door belongs to the unit when its
                            // stored location lies inside the unit boundary within a 1e-06
                            // tolerance.
                            if (unitStaircasesOnFirstStorey.Count() <= 1)
                            {
                                var unitEntranceDoors = suiteEntranceDoors.FindAll(d => unitBoundary.Contains(JsonConverter.ToPoint2d(d.StrLocation).Value, 1e-06));
                                CheckSuiteDoors(unitEntranceDoors, ref issueDic, $"{buildingHeight.ToMString()}");
                            }
                        }
                    }
                }
            }

            // The filter gets both the candidate list and the roof grouping; only the ids it
            // returns reach the safety-exit pass.
            List<long> unitsId = BuildingUnitUtils.FilterUnitsNotToRoof(unitsIdWithoutRoof, unitIdToStaircasesMap);

            var safetyDoors = CheckUtils.GetSafetyExits(true);
            Description desc_5_5_26 = new Description("建筑高度大于27m，但不大于54m的住宅建筑，疏散楼梯未通至屋面或不能通过屋面连通，应设置2个安全出口", false);
            foreach (var unitId in unitsId)
            {
                if (unitUnitIdToRoofMap.ContainsKey(unitId))
                {
                    var curRoof = unitUnitIdToRoofMap[unitId];
                    var curUnit = buildingUnits.Find(o => o.Id == unitId);
                    var invalidStorey = BuildingUnitUtils.CheckUnitSafetyDoors(curUnit, curRoof, safetyDoors);
                    // An issue is added only when CheckUnitSafetyDoors reports at least one
                    // storey; compliant units add nothing, so the returned IssueModel may be
                    // empty.
                    if (invalidStorey.Any())
                    {
                        Description desc = new Description($"{buildingHeight.ToMString()}的住宅建筑，{curUnit.Name}的疏散楼梯未通至屋面或不能通过屋面连通，其内楼层设置的安全出口的数量小于2个", false);
                        Component comp = IssueModelUtils.GetComponent(curUnit, desc, invalidStorey);
                        issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_26), comp);
                    }
                }

            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Adds one issue per door that fails the 乙级 fire-proof check. Compliant doors add no
        /// support entry, and an empty list adds nothing.
        /// </summary>
        private void CheckSuiteDoors(List<Door> suiteDoors, ref IssueDic issueDic, string heightString)
        {
            Description desc_5_5_25 = new Description("建筑高度大于27m，但不大于54m的住宅建筑，单元设置一座疏散楼梯时，户门应采用乙级防火门", false);
            Description descComp = new Description(heightString + "的住宅建筑，单元设置一座疏散楼梯时，户门未采用乙级防火门", false);
            foreach (var suiteDoor in suiteDoors)
            {
                if (!FireProtectionUtils.CheckFireProofLevel(suiteDoor, FireProofLevel.乙级))
                {
                    Component compSuit = IssueModelUtils.GetComponent(suiteDoor, descComp);
                    issueDic.AddComponent(new IssueCaseInfo("0", desc_5_5_25), compSuit);
                }
            }
        }
    }
}
