/*
 * Checks that sanitary fixtures and floor drains in a residential building have a water seal of at
 * least 50 mm. An item that carries its own trap or seal is judged by its own WaterSealHeight.
 * Otherwise the drainage network from the shared WaterPipeMap instance is walked to find a
 * connected trap, and the item is reported if no trap is found or if the trap's seal is below 50.
 * Each finding adds one component to the issue model under a rule-level description, while the
 * component carries a storey-specific description.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-8.2.10")]
    public class Check8_2_10 : ClauseInspector
    {
        /// <summary>
        /// Returns null for non-residential buildings. The pipe map comes from GetInstance and is
        /// not built from _data here.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(info))
                return null;

            var issue = new IssueDic();
            var sanListAll = _data.Get<SanitaryTerminal>();
            var floorDrainListAll = _data.Get<FloorDrain>();
            var allTraps = _data.Get<Trap>();
            WaterPipeMap wpMap = WaterPipeMap.GetInstance();
            foreach (SanitaryTerminal san in sanListAll)
            {
                var storey = san.GetStorey();
                // A fixture without a built-in trap needs one below its outlet in the pipe
                // network.
                if (san.HasTrap == false)
                {
                    var trap = this.FindConnectedTrap(wpMap, san.Id, allTraps);
                    if (trap == null)
                    {
                        var description1 = new Description("无存水弯的卫生器具与生活排水管道连接时，在排水口以下未设置存水弯");
                        var description2 = new Description($"{storey.StoreyName}层无存水弯的{san.TypeName}未设置存水弯");
                        var component = IssueModelUtils.GetComponent(san, description2);
                        issue.AddComponent(new IssueCaseInfo("0", description1, LegendId.Zore, ViewType.DrawingView), component);
                    }
                    else
                    {
                        // The test is strict: a seal of exactly 50 passes, while 49 is reported.
                        if (trap.WaterSealHeight < 50)
                        {
                            var description1 = new Description("无存水弯的卫生器具与生活排水管道连接时，设置的存水弯的水封高度小于50mm");
                            var description2 = new Description($"{storey.StoreyName}层{san.TypeName}设置的存水弯的水封高度为{trap.WaterSealHeight}mm，小于50mm");
                            // The trap is the main component and the fixture is attached as a
                            // related element, so both appear in the finding.
                            var component = IssueModelUtils.GetComponent(trap, description2, new List<GraphicElement>() { san });
                            issue.AddComponent(new IssueCaseInfo("0", description1, LegendId.Zore, ViewType.DrawingView), component);
                        }
                    }
                }
                else
                {
                    // A fixture with its own trap is judged only by its own seal height; the
                    // network is not searched.
                    if (san.WaterSealHeight < 50)
                    {
                        var description1 = new Description($"有存水弯的卫生器具的水封高度小于50mm");
                        var description2 = new Description($"{storey.StoreyName}层有存水弯的{san.TypeName}，水封高度为{san.WaterSealHeight}mm，小于50mm");
                        var component = IssueModelUtils.GetComponent(san, description2);
                        issue.AddComponent(new IssueCaseInfo("0", description1, LegendId.Zore, ViewType.DrawingView), component);
                    }
                }
            }
            foreach (FloorDrain floorDrain in floorDrainListAll)
            {
                var storey = floorDrain.GetStorey();
                // The network is searched only when a drain has neither a water seal nor a trap.
                // If either flag is set, the drain's own WaterSealHeight is checked, even when
                // only HasTrap is true.
                if (floorDrain.HasWaterSeal == false && floorDrain.HasTrap == false)
                {
                    var trap = this.FindConnectedTrap(wpMap, floorDrain.Id, allTraps);
                    if (trap == null)
                    {
                        var description1 = new Description("无水封的地漏与生活排水管道连接时，在排水口以下未设置存水弯");
                        var description2 = new Description($"{storey.StoreyName}层无水封的地漏未设置存水弯");
                        var component = IssueModelUtils.GetComponent(floorDrain, description2);
                        issue.AddComponent(new IssueCaseInfo("0", description1, LegendId.Zore, ViewType.DrawingView), component);
                    }
                    else
                    {
                        if (trap.WaterSealHeight < 50)
                        {
                            var description1 = new Description("无水封的地漏与生活排水管道连接时，设置的存水弯的水封高度小于50mm");
                            var description2 = new Description($"{storey.StoreyName}层无水封的地漏设置的存水弯的水封高度为{trap.WaterSealHeight}mm，小于50mm");
                            // As with fixtures, the trap leads the component and the drain is
                            // attached as its related element.
                            var component = IssueModelUtils.GetComponent(trap, description2, new List<GraphicElement>() { floorDrain });
                            issue.AddComponent(new IssueCaseInfo("0", description1, LegendId.Zore, ViewType.DrawingView), component);
                        }
                    }
                }
                else
                {
                    if (floorDrain.WaterSealHeight < 50)
                    {
                        var description1 = new Description($"有水封地漏的水封高度小于50mm");
                        var description2 = new Description($"{storey.StoreyName}层有水封地漏的水封高度为{floorDrain.WaterSealHeight}mm，小于50mm");
                        var component = IssueModelUtils.GetComponent(floorDrain, description2);
                        issue.AddComponent(new IssueCaseInfo("0", description1, LegendId.Zore, ViewType.DrawingView), component);

                    }
                }
            }
            return new IssueModel(issue);
        }

        /// <summary>
        /// Walks each branch from targetId in order and returns the first trap it meets, or null.
        /// An id with more than two entries in CntInfo ends the whole search with null, so later
        /// branches are skipped. The trap test runs before that check, so a trap at such a point is
        /// still found. For example, a branch of pipe, then an id with three connections, then a
        /// trap returns null at the second id.
        /// </summary>
        private Trap FindConnectedTrap(WaterPipeMap map, long targetId, List<Trap> allTraps)
        {
            var branches = map.GetAllBranches(targetId);
            // With no branches there is nothing to walk, so no trap is found.
            if (!branches.Any())
                return null;
            foreach (var bran in branches)
            {
                for (int i = 0; i < bran.Count; i++)
                {
                    var id = bran[i];
                    var trap = allTraps.Find(x => x.Id == id);
                    if (trap != null)
                        return trap;
                    else if (map.CntInfo.ContainsKey(id) && map.CntInfo[id].Count > 2)
                        return null;
                }
            }
            return null;
        }
    }
}
