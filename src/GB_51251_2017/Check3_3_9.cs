/*
 * Checks every shaft space against clause 3.3.9. Walls mapped to a shaft with a rating under one
 * hour, and doors connected to it that fail the class B fire-proof level, each become a component
 * under case "1", with the storey name in the message. Returns null when the model has no shaft
 * spaces.
 */
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Linq;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017 {
    /// <summary>
    /// 3.3.9	送风管道的管道井墙的耐火极限不应低于1．00 h，
    /// 墙上的检修门应采用乙级防火门。
    /// </summary>
    [ClauseIndex(Number = "GB 51251-2017-3.3.9")]
    public class Check3_3_9 : ClauseInspector {
        /// <summary>
        /// 3.3.9	送风管道的管道井墙的耐火极限不应低于1．00 h，墙上的检修门应采用乙级防火门。
        /// </summary>
        public override Object Inspect(IDataFilter _data, InspectRule _rule) {
            IssueDic issueDic = new IssueDic();
            var rooms = _data.GetSpaces(SpaceCategory.SHAFT);
            if (!rooms.Any()) {
                return null;
            }
            // Maps space ids to wall ids; the walls are then resolved through the wall dictionary
            // keyed by id.
            var dict = CheckUtils.GetSpaceToWallDic();
            var doors = _data.Get<Door>();
            var walFilterDic = _data.GetDict<Wall>();
            var desc1 = new Description("机械加压送风系统的管道井的隔墙的耐火极限低于1．00h");
            var desc2 = new Description("机械加压送风系统的管道井墙上的检修门不是乙级防火门");
            foreach (var room in rooms) {
                var storey = room.GetStorey();
                if (dict.ContainsKey(room.Id)) {
                    foreach (var id in dict[room.Id]) {
                        var wall = walFilterDic[id];
                        // Walls without a rating are skipped; ratings are in seconds and are
                        // divided by 3600 to compare in hours.
                        if (wall.FireResistanceRating != null && wall.FireResistanceRating / 3600 < 1.0) {
                            var desc = new Description(
                                string.Format("{0}层的机械加压送风系统的管道井隔墙的耐火极限为{1}h，低于1．00h",
                                storey.StoreyName, wall.FireResistanceRating / 3600));
                            var comp = IssueModelUtils.GetComponent(wall, desc);
                            // A wall mapped to two shafts is added once for each.
                            issueDic.AddComponent(new IssueCaseInfo("1", desc1), comp);
                        }
                    }
                }
                // Doors are matched by their connection to the shaft, not by wall membership.
                var tmpDoors = doors.FindAll(x => x.ConnectToSpace(room));
                foreach (var tmpDoor in tmpDoors) {
                    if (!tmpDoor.CheckFireProofLevel(FireProofLevel.LEVEL_B_FIRE_RESISTANCE)) {
                        var desc = new Description(string.Format("{0}层的机械加压送风系统的管道井墙上的检修门为{1}（防火等级），不是乙级防火门", 
                            storey.StoreyName, tmpDoor.FireProofLevel.ToDescription()));
                        var comp = IssueModelUtils.GetComponent(tmpDoor, desc);
                        // Shares case "1" with the wall issues but keeps its own description.
                        issueDic.AddComponent(new IssueCaseInfo("1", desc2), comp);
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
