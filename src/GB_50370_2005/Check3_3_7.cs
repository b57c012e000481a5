/*
 * Flags heptafluoropropane suppression devices whose design discharge time exceeds the limit for
 * their room: 8 s in rooms that RoomUtils.IsComRoom accepts and 10 s elsewhere. A device is placed
 * in a room by finding the first room boundary box on its storey whose outline contains its 2D
 * location. Devices outside every box are skipped. Each breach adds one component under case "0",
 * tied to the device and its room.
 */
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50370_2005
{
    [ClauseIndex(Number = "GB 50370-2005-3.3.7")]
    public class Check3_3_7 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();

            var fireSuppressions = _data.Get<FireSuppressionHeptalfluoropropane>();
            // When the model has no such devices, null is returned rather than an empty
            // IssueModel.
            if (!fireSuppressions.Any())
                return null;

            var boxes = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(_data.GetRooms());
            var description1 = new Description("在通讯机房和电子计算机房等防护区，设计喷放时间不应大于8s");
            var description2 = new Description("在非（通讯机房、电子计算机房）防护区，设计喷放时间不应大于10s");
            foreach (var item in fireSuppressions)
            {
                var box = FindLocationBox(item, boxes);
                // A device whose location falls in no room outline on its storey cannot be judged,
                // so it is passed over.
                if (box == null)
                    continue;
                bool bComRoom = RoomUtils.IsComRoom(box.Entity as Space);
                var limitTime = bComRoom ? DesignGushTime0 : DesignGushTime1;
                // A missing discharge time becomes 0, which exceeds neither limit. For example, 9
                // s in a room IsComRoom accepts breaks 8 s, while 9 s elsewhere stays within 10 s.
                var currentTime = item.DesignGushTime.GetValueOrDefault();
                if (currentTime.IsGreater(limitTime))
                {
                    var description = bComRoom ? description1 : description2;
                    var detail = new Description($"{box.Entity.Name}内七氟丙烷灭火装置设计喷放时间为{currentTime}s，大于{limitTime}s");
                    var component = IssueModelUtils.GetComponent(item, detail, new[] { box.Entity });
                    issue.AddComponent(new IssueCaseInfo("0", description, LegendId.ShowLine, ViewType.RoomView), component);
                }
            }
            return new IssueModel(issue);
        }

        /// <summary>
        /// Filters boxes to the device's storey first, so outlines on other floors cannot capture
        /// it. If several outlines on that storey contain the point, the first in list order wins.
        /// </summary>
        private MinBoundaryBoxItem FindLocationBox(FireSuppressionHeptalfluoropropane fireSuppression, System.Collections.Generic.List<MinBoundaryBoxItem> boxes)
        {
            var storey = fireSuppression.StoreyId;
            var location = fireSuppression.StrLocation.ToPoint2d().Value;
            return boxes.FindAll(t => t.Entity.StoreyId == storey)
                .FirstOrDefault(testc => location.IsPointInPolygon2d(testc.Boundaries.ToList()));
        }

        /// <summary>
        /// Limits in seconds: the field ending in 0 applies to rooms IsComRoom accepts, and the one
        /// ending in 1 applies to all others.
        /// </summary>
        private readonly double DesignGushTime0 = 8;
        private readonly double DesignGushTime1 = 10;
    }
}
