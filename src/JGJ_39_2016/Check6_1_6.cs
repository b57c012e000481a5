/*
 * Holds a private helper that walks the water pipe map from a given element and returns the first
 * Trap found along its branches. The walk stops with null at the first non-trap node that CntInfo
 * lists with more than two connections.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.JGJ_39_2016
{
    [ClauseIndexAttribute(Number = "JGJ 39-2016-6.1.6")]
    public class Check6_1_6 : ClauseInspector
    {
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
                    // Only ids that are not traps reach this point, and an id missing from CntInfo
                    // never stops the walk.
                    if (map.CntInfo.ContainsKey(id))
                    {
                        if (map.CntInfo[id].Count > 2)
                        {
                            return null;
                        }
                    }
                }
            }
            return null;
        }
    }
}
