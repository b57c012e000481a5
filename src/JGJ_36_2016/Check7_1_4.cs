/*
 * Checks floor drains in the WC spaces of dormitory buildings. A WC space with no drain inside it
 * is reported. For each drain that has neither its own seal nor a trap, the water pipe map is
 * searched for a connected trap, and that trap's seal height is judged. Otherwise the drain's own
 * WaterSealHeight is judged. Heights are compared with 50 as stored and reported as mm, and every
 * issue goes under case "2".
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_36_2016
{
    [ClauseIndexAttribute(Number = "JGJ 36-2016-7.1.4")]
    public class Check7_1_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsDorm(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            IssueDic dic = new IssueDic();
            var spaces = _data.GetSpaces(SpaceCategory.WC);
            if (!spaces.Any()) return null;
            List<FloorDrain> floorDrains = _data.Get<FloorDrain>();
            List<Trap> traps = _data.Get<Trap>();
            Description description1 = new Description("盥洗室（厕所）未设置地漏");
            Description description2 = new Description("盥洗室（厕所）地漏水封深度小于50mm");

            var map = WaterPipeMap.GetInstance();
            foreach (var room in spaces)
            {
                Storey storey = room.GetStorey();
                // A room with several drains is judged drain by drain, so one room can add several
                // components.
                var fd = floorDrains.FindAll(x => x.IsInSpace(room));
                if (!fd.Any())
                {
                    Description des = new Description(storey.StoreyName + "层" + room.Name + "未设置地漏");
                    Component component = IssueModelUtils.GetComponent(room, des);
                    dic.AddComponent(new IssueCaseInfo("2", description1, LegendId.None, ViewType.None), component);
                    continue;
                }

                foreach (var f in fd)
                {
                    // The pipe network is searched only when both flags are false. If either flag
                    // is set, the drain's own seal height is used instead.
                    if (!f.HasWaterSeal && !f.HasTrap)
                    {
                        var trap = FindConnectedTrap(map, f.Id, traps);
                        if (trap == null)
                        {
                            Description des = new Description(storey.StoreyName + "层" + room.Name + "无水封的地漏未设置存水弯");
                            Component component = IssueModelUtils.GetComponent(f, des);
                            dic.AddComponent(new IssueCaseInfo("2", description2, LegendId.None, ViewType.None), component);
                        }
                        else if (trap.WaterSealHeight < 50)
                        {
                            Description des = new Description($"{storey.StoreyName}层{room.Name}无水封的地漏设置的存水弯的水封高度为{trap.WaterSealHeight}mm，小于50mm");
                            Component component = IssueModelUtils.GetComponent(trap, des);
                            dic.AddComponent(new IssueCaseInfo("2", description2, LegendId.None, ViewType.None), component);
                        }
                    }
                    else
                    {
                        // A drain marked as having its own seal or trap, but with a height under
                        // 50, is reported against the drain itself rather than against a trap.
                        if (f.WaterSealHeight < 50)
                        {
                            Description des = new Description($"{storey.StoreyName}层{room.Name}地漏的水封高度为{f.WaterSealHeight}mm，小于50mm");
                            Component component = IssueModelUtils.GetComponent(f, des);
                            dic.AddComponent(new IssueCaseInfo("2", description2, LegendId.None, ViewType.None), component);
                        }
                    }
                }
            }

            return new IssueModel(dic);
        }
        /// <summary>
        /// Follows each branch returned for targetId, checking its ids in order, and returns the
        /// first trap it meets. A non-trap id with more than two entries in CntInfo ends the whole
        /// search with null, even if later branches hold a trap. For example, for the branch [p1,
        /// j, t], where j has three entries and t is a trap, the result is null because j is
        /// reached first.
        /// </summary>
        private Trap FindConnectedTrap(WaterPipeMap map, long targetId, List<Trap> allTraps)
        {
            var branches = map.GetAllBranches(targetId);
            if (!branches.Any()) return null;
            foreach (var branch in branches)
            {
                for (int i = 0; i < branch.Count; i++)
                {
                    var id = branch[i];
                    Trap trap = allTraps.Find(x => x.Id == id);
                    if (trap != null)
                    {
                        return trap;
                    }
                    else
                    {
                        if (map.CntInfo.ContainsKey(id))
                        {
                            if (map.CntInfo[id].Count > 2)
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
