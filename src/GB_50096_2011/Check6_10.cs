/*
 * Two inspectors for residential buildings, each returning null when the default building info is
 * not residential. The first collects rooms by name keywords: one set for fire-hazard rooms
 * carrying a hazard-class marker, one for noise, vibration or pollution. It adds one issue
 * component per matching room under a shared description. The second walks every door looking for
 * one that joins exactly two community or inhabitable spaces, where only one of them is a shop,
 * commercial or property room. It reports at most the first such door.
 */
using System;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-6.10.1")]
    public class Check6_10_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool is_residence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo( _data));
            if (!is_residence) return null;

            var issues = new IssueDic();
            var firComment = "住宅建筑内布置了甲、乙类火灾危险性物品的商店、车间或仓库";
            var noiseComment = "住宅建筑内布置了产生噪声、振动或污染环境卫生的商店、车间或娱乐设施";
            Description Description = new Description(firComment);
            Description noisDescription = new Description(noiseComment);

            // A room matches only when its name holds the hazard phrase and at least one of the
            // two class markers. A room whose name also carries a noise keyword appears in both
            // lists and yields two components.
            var firspaces = _data.GetRooms().FindAll(r => r.Name.Contains("火灾危险") &&(r.Name.Contains("甲") || r.Name.Contains("乙")));
            var noisspaces = _data.GetRooms().FindAll(r => r.Name.Contains("噪声") || r.Name.Contains("振动") || r.Name.Contains("污染"));

            foreach (var obj in firspaces) {
                // The component label puts the room name before the message, giving "<room name>:
                // <message>". Every component in this loop goes under a case built from the same
                // description.
                var component = obj.GetComponent(string.Format("{0}: {1}", obj.Name, Description));
                issues.AddComponent(new IssueCaseInfo(Description), component);
            }

            foreach (var obj in noisspaces) {
                var component = obj.GetComponent(string.Format("{0}: {1}", obj.Name, noisDescription));
                issues.AddComponent(new IssueCaseInfo(noisDescription), component);
            }

            // An IssueModel is returned even when both lists are empty; only a non-residential
            // building gives null.
            return new IssueModel(issues);
        }
    }

    [ClauseIndex(Number = "GB 50096-2011-6.10.4")]
    public class Check6_10_4 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool is_residence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo( _data));
            if (!is_residence) return null;
            var issues = new IssueDic();
            var comment = "住户的公共出入口与附建公共用房的出入口未分开布置";
            Description Description = new Description(comment);

            var doorList = _data.Get<Door>();
            var roomList = _data.GetSpaces(SpaceCategory.COMMUNITY, SpaceCategory.INHABITABLE);
            foreach (var door in doorList) {
                var linkRooms = roomList.FindAll(r => door.ConnectToSpace(r));
                // The check reads as Count == 2 && (a ^ b). A door shared by two shops or by two
                // dwelling spaces passes, and doors touching one or three listed spaces are
                // skipped. The break keeps the result to the first offending door.
                if (linkRooms.Count == 2 && IsSubUsage(linkRooms.First()) ^ IsSubUsage(linkRooms.Last())) {
                    var component = door.GetComponent(Description, linkRooms.ToList());
                    issues.AddComponent(new IssueCaseInfo(Description), component);
                    break;
                }
            }

            return new IssueModel(issues);
        }

        /// <summary>
        /// Plain substring test on the space name, returning true at the first keyword found, so a
        /// name holding several keywords is still a single hit.
        /// </summary>
        bool IsSubUsage(Space room)
        {
            foreach (var name in new string[] { "商店", "店铺", "商业", "物业" }) {
                if (room.Name.Contains(name)) {
                    return true;
                }
            }
            return false;
        }
    }
}
