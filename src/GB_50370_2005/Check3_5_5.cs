/*
 * Flags hot aerosol suppression devices whose spraying duration or vent temperature exceeds the
 * limits for their room: 90 s and 150 ℃ in rooms that RoomUtils.IsComRoom accepts, and 120 s and
 * 180 ℃ elsewhere. A room is found by testing the device's 2D location against room boundary boxes
 * on its storey, and devices in no box are skipped. The two limits are tested separately, but
 * their messages build one description and one detail, so each device gives at most one component.
 */
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50370_2005
{
    [ClauseIndex(Number = "GB 50370-2005-3.5.5")]
    public class Check3_5_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();

            var fireSuppressions = _data.Get<FireSuppressionGasoloid>();
            if (!fireSuppressions.Any())
                return null;

            var boxes = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(_data.GetRooms());

            foreach (var item in fireSuppressions)
            {
                var box = FindLocationBox(item, boxes);
                if (box == null)
                    continue;
                bool bComRoom = RoomUtils.IsComRoom(box.Entity as Space);

                // Both descriptions start as a prefix and only grow when a limit is broken. The
                // detail's IsValid result later picks the separator and decides whether anything
                // is reported.
                var descriptionDuring = new Description(bComRoom ? "在通讯机房、电子计算机房等防护区，灭火剂" : "在非（通讯机房、电子计算机房）防护区，灭火剂", true);
                var detailDuring = new Description(box.Entity.Name + "内热气溶胶灭火装置的灭火剂", true);
                var limitDuring = bComRoom ? DuringOfSpraying0 : DuringOfSpraying1;
                // A missing duration becomes 0, below both limits. The vent temperature further
                // down is compared as it stands.
                var currentDuring = item.DuringOfSpraying.GetValueOrDefault();
                if (currentDuring.IsGreater(limitDuring))
                {
                    descriptionDuring.Append($"喷放时间不应大于{limitDuring}s", "");
                    detailDuring.Append($"喷放时间为{currentDuring}s，大于{limitDuring}s", "");
                }
                var limitVent = bComRoom ? VentTemperature0 : VentTemperature1;
                var currentVent = item.VentTemperature;
                if (currentVent.IsGreater(limitVent))
                {
                    // A space separator is used only when the detail is already valid, for example
                    // after a duration breach. A temperature breach on its own is appended with no
                    // separator.
                    var separator = detailDuring.IsValid() ? Separator.Space : Separator.None;
                    descriptionDuring.Append($"喷口温度不应大于{limitVent}℃", separator);
                    detailDuring.Append($"喷口温度为{currentVent}℃，大于{limitVent}℃", separator);
                }

                // For example, a device in a room IsComRoom accepts with 100 s and 160 ℃ breaks
                // both limits. The two messages are joined by a space, and one component is added.
                if (detailDuring.IsValid())
                {
                    var component = IssueModelUtils.GetComponent(item, detailDuring, new[] { box.Entity });
                    issue.AddComponent(new IssueCaseInfo("0", descriptionDuring, LegendId.ShowLine, ViewType.RoomView), component);
                }
            }
            return new IssueModel(issue);
        }

        /// <summary>
        /// Finds the room box containing the device: it keeps only boxes on the device's storey and
        /// returns the first whose outline holds its 2D location, or null.
        /// </summary>
        private MinBoundaryBoxItem FindLocationBox(FireSuppressionGasoloid fireSuppression, System.Collections.Generic.List<MinBoundaryBoxItem> boxes)
        {
            var storey = fireSuppression.StoreyId;
            var location = fireSuppression.StrLocation.ToPoint2d().Value;
            return boxes.FindAll(t => t.Entity.StoreyId == storey)
                .FirstOrDefault(testc => location.IsPointInPolygon2d(testc.Boundaries.ToList()));
        }

        /// <summary>
        /// Spraying durations are in seconds; the field ending in 0 is for rooms IsComRoom accepts,
        /// and the one ending in 1 is for all others.
        /// </summary>
        private readonly double DuringOfSpraying0 = 90;
        private readonly double DuringOfSpraying1 = 120;

        /// <summary>
        /// Vent temperatures are in ℃, with the same split between rooms IsComRoom accepts and all
        /// others.
        /// </summary>
        private readonly double VentTemperature0 = 150;
        private readonly double VentTemperature1 = 180;
    }
}
