using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModelAbstractions;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// Applies only to buildings with fewer than 10 above-ground storeys.
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.2.1")]
    public class Check6_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool is_residence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo( _data));
            if (!is_residence) return null;

            int storeyCount = StoreyUtils.GetOvergroundStoreyCount();
            // Buildings with 10 or more storeys are handled by Check6_2_2 from 10 to 18 storeys.
            if (storeyCount >= 10) return null;

            Description Description = new Description(string.Format("{0}层住宅建筑", storeyCount));

            bool hasFalidCase = false;

            // Only spaces in the exterior-corridor category are compared against the 650 m2 area
            // threshold.
            var areaBigerThan650 = _data.Get<Space>().FindAll(s => s.Is(SpaceCategory.EXTERIORCORRIDOR_DOOR));
            foreach (var s in areaBigerThan650) {
                if (s.Area > 650) {
                    hasFalidCase = true;
                    break;
                }
            }
            if (hasFalidCase) {
                Description.Append("存在楼层的建筑面积大于650m2");
            }
            else {
                Description.Append("楼层的建筑面积均不大于650m2");
            }

            double entranceLimit = 15;
            var storeys = StoreyUtils.GetStoreys();
            var safetyExits = CheckUtils.GetSafetyExits(false);
            // The travel-distance check runs only when no space exceeds the area threshold, since
            // one failing case already triggers the exit-count check.
            if (!hasFalidCase) {
                //start entrance door check
                var entranceDoors = SuiteTypeUtils.GetEntranceDoors();
                foreach (var storey in storeys) {
                    var storeyGraph = ModelGraph.GetStoreyGraph(storey);
                    var exitsOfStorey = safetyExits.FindAll(x => StoreyUtils.IsOnStorey( x,storey));
                    var doorsOfStorey = entranceDoors.FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                    foreach (var door in doorsOfStorey) {
                        var findClosestSaftyExit = new FindClosestSafetyExit(storeyGraph, door, exitsOfStorey);
                        var path = findClosestSaftyExit.GetEvacuationPath(DoorLocation.VertexPoint);
                        // A door with no path to any exit on its storey counts as a failure, the
                        // same as one that is too far.
                        if (path == null) {
                            hasFalidCase = true;
                            // These breaks leave only the inner door loop. The storey loop keeps
                            // running, but the flag stays set once raised.
                            break;
                        }
                        else {
                            // The distance is compared with the 15 limit. Storeys within both area
                            // and distance limits need no further check, so the method returns
                            // null.
                            if (path.Value.GetDistance(2) <= entranceLimit) {
                                continue;
                            }
                            else {
                                hasFalidCase = true;
                                break;
                            }
                        }
                    }
                }
                if (hasFalidCase) {
                    Description.Append("存在户门到最近安全出口的距离大于" + entranceLimit.ToMString());
                }
                else {
                    Description.Append("户门到最近安全出口的距离均不大于" + entranceLimit.ToMString());
                }
            }

            // The exit count is checked only when the area or the distance condition fails. In
            // that case at least 2 safety exits are required.
            if (!hasFalidCase) return null;
            return new IssueModel(CheckUtils.CheckSaftyExitCount(Description, safetyExits, 2));
        }
    }

    /// <summary>
    /// Applies to buildings with 10 to 18 above-ground storeys. The structure matches Check6_2_1,
    /// but the door-to-exit limit is tightened to 10.
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.2.2")]
    public class Check6_2_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool is_residence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo( _data));
            if (!is_residence) return null;

            int storeyCount = StoreyUtils.GetOvergroundStoreyCount();
            if (storeyCount < 10 || storeyCount > 18) return null;

            Description Description = new Description(string.Format("{0}层住宅建筑", storeyCount));

            bool hasFalidCase = false;

            var areaBigerThan650 = _data.Get<Space>().FindAll(s => s.Is(SpaceCategory.EXTERIORCORRIDOR_DOOR));
            foreach (var s in areaBigerThan650) {
                if (s.Area > 650) {
                    hasFalidCase = true;
                    break;
                }
            }
            if (hasFalidCase) {
                Description.Append("存在楼层的建筑面积大于650m2");
            }
            else {
                Description.Append("楼层的建筑面积均不大于650m2");
            }

            // Tighter than the 15 limit used for buildings below 10 storeys.
            double entranceLimit = 10;
            var storeys = StoreyUtils.GetStoreys();
            var safetyExits = CheckUtils.GetSafetyExits(false);
            if (!hasFalidCase) {
                //start entrance door check
                var entranceDoors = SuiteTypeUtils.GetEntranceDoors();
                foreach (var storey in storeys) {
                    var storeyGraph = ModelGraph.GetStoreyGraph(storey);
                    var exitsOfStorey = safetyExits.FindAll(x =>StoreyUtils.IsOnStorey( x,storey));
                    var doorsOfStorey = entranceDoors.FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                    foreach (var door in doorsOfStorey) {
                        var findClosestSaftyExit = new FindClosestSafetyExit(storeyGraph, door, exitsOfStorey);
                        var path = findClosestSaftyExit.GetEvacuationPath(DoorLocation.VertexPoint);
                        if (path == null) {
                            hasFalidCase = true;
                            break;
                        }
                        else {
                            if (path.Value.GetDistance(2) <= entranceLimit) {
                                continue;
                            }
                            else {
                                hasFalidCase = true;
                                break;
                            }
                        }
                    }
                }
                if (hasFalidCase) {
                    Description.Append("存在户门到最近安全出口的距离大于" + entranceLimit.ToMString());
                }
                else {
                    Description.Append("户门到最近安全出口的距离均不大于" + entranceLimit.ToMString());
                }
            }

            if (!hasFalidCase) return null;
            return new IssueModel(CheckUtils.CheckSaftyExitCount(Description, safetyExits, 2));
        }
    }

    /// <summary>
    /// Checked through the shared rule engine with no custom logic of its own.
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.2.3")]
    public class Check6_2_3 : CheckByRule { }
}
