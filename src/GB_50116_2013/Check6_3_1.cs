/*
 * Checks, for each fire-protection space, that it contains at least one manual fire alarm button
 * and that walking distances to the nearest button stay within the limit. A space with no button
 * is recorded at once as a finding, and the distance check is skipped for it. For a space that has
 * buttons, rooms are gathered from every room group that lies on the same storey and has at least
 * one room inside the space. Those rooms form the graph that CheckUtils searches for paths from
 * the buttons, and all findings go into one shared IssueDic.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.3.1")]
    public class Check6_3_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var data = new Internal();

            var fireProtects = _data.GetSpaces(SpaceCategory.FIREPROTECT);
            
            if (!fireProtects.Any()) return null;

            var manualFireAlarmButtons = _data.Get<Switch>().FindAll(o => o.SwitchType == SwitchType.ManualFireAlarmButton);
            
            data.roomList = _data.GetRooms();

            var roomGroups = _data.Get<RoomGroup>();
            var doors = _data.Get<Door>();

            var issueDic = new IssueDic();
            var mfab = SwitchType.ManualFireAlarmButton.ToDescription();
            // Passed straight to the path check as the walking-distance limit, matching the 30m
            // stated in the description text.
            const double distance = 30;
            var ds = new Description("每个防火分区应至少设置一只" + mfab);
            var des = new Description("从一个防火分区内的任何位置到最邻近的" + mfab + "的步行距离不应大于30m");

            foreach (var fireProtect in fireProtects)
            {
                // Only buttons that SpaceUtils places inside this fire-protection space count as
                // its buttons, so a button outside every space satisfies none.
                var keyReferences = manualFireAlarmButtons.FindAll(o => SpaceUtils.IsInSpace(o, fireProtect, true));
                if (!keyReferences.Any())
                {
                    var desF = new Description(fireProtect.Name + "内未设置至少一只" + mfab);
                    var component = IssueModelUtils.GetComponent(fireProtect, desF);
                    issueDic.AddComponent(new IssueCaseInfo("2", ds), component);
                    continue;
                }

                var storey = fireProtect.GetStorey();
                var descriptionText = "在" + fireProtect.Name + "内的任何位置到最邻近的" + mfab + "的步行距离";
                data.roomList.FindAll(s => s.IsSameStorey(fireProtect) && SpaceUtils.IsInSpace(s, fireProtect, true));
                // A room group is chosen when it is on the space's storey and any one of its rooms
                // lies inside the space.
                var targetRoomGroup = roomGroups.FindAll(x =>
                    StoreyUtils.IsOnStorey(x.StoreyId, storey) &&
                    SpaceUtils.GetAllRooms(x, data.roomList).Any(r => SpaceUtils.IsInSpace(r, fireProtect, true)));
                doors.FindAll(x => x.IsSameStorey(fireProtect) && SpaceUtils.IsInSpace(x, fireProtect, true));
                var targetSpaces = new List<Space>();
                // Every room of a chosen group is added, including rooms of that group outside the
                // fire-protection space, and a room shared by two chosen groups is added twice.
                targetRoomGroup.ForEach(x => targetSpaces.AddRange(SpaceUtils.GetAllRooms(x, data.roomList)));
                CheckUtils.CheckAllGraphicElementsDistPathMatInSpaceGraph(
                    keyReferences.ConvertAll(o => (GraphicElement)o),
                    storey, targetSpaces, distance, des, descriptionText, ref issueDic);
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 复合数据
        /// </summary>
        private class Internal
        {
            /// <summary>
            /// 房间列表
            /// </summary>
            public List<Space> roomList;
        }
    }
}
