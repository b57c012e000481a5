/*
 * Checks drainage in three kinds of space. Pump rooms and underground fire compartments each need
 * a gutter, a collecting well and a drain pump, while the bottom fire lift spaces need a well and
 * a pump. A fixture counts for a space when SpaceUtils.IsInsideOrBelowRoom accepts its storey and
 * 2D location. Each failing space adds one component under case "2", whose detail gives its
 * storey, name and the missing items. GetBottomFireLifts first thins the fire lifts to the lowest
 * of each stacked group.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-9.2.1")]
    public class Check9_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();
            //所有集水沟
            List<Gutter> gutter = _data.Get<Gutter>();
            //集水井
            List<CollectingWell> well = _data.Get<CollectingWell>();
            //排水泵
            List<Pump> pump = PumpUtils.GetDrainPump();

            // Every pump room is tested against every gutter, well and pump, so one fixture may
            // serve several rooms.
            var tankRooms = _data.GetSpaces(SpaceCategory.RoomInWaterPump);
            var description1 = new Description("室内/室外消防水泵房缺少排水措施");
            foreach (var room in tankRooms)
            {
                //集水沟
                var hasGutter = gutter.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //集水井
                var hasWell = well.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //排水泵
                var hasPump = pump.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //满足所有条件，必须有
                if (!(hasGutter && hasWell && hasPump))
                {
                    // Example: a room that has a gutter and a pump but no well gets a detail with
                    // its storey, its name and only the missing-well message.
                    var description = new Description($"位于{room.GetStorey().StoreyName}层的{room.Name}{GetDescription(hasGutter, hasWell, hasPump)}");
                    var component = IssueModelUtils.GetComponent(room, description);
                    issue.AddComponent(new IssueCaseInfo("2", description1, LegendId.ShowLine, ViewType.RoomView), component);
                }
            }

            var fireCompartments = _data.GetSpaces(SpaceCategory.FireCompartment);
            var description2 = new Description("设有消防给水系统的地下室缺少排水措施");
            // Only compartments on underground storeys are checked; all the others are skipped.
            foreach (var room in fireCompartments)
            {
                //地下室防火分区
                if (!room.GetStorey().IsUndergroundStorey())
                    continue;
                //集水沟
                var hasGutter = gutter.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //集水井
                var hasWell = well.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //排水泵
                var hasPump = pump.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //满足所有条件，必须有
                if (!(hasGutter && hasWell && hasPump))
                {
                    var description = new Description($"位于{room.GetStorey().StoreyName}层的{room.Name}防火分区{GetDescription(hasGutter, hasWell, hasPump)}");
                    var component = IssueModelUtils.GetComponent(room, description);
                    issue.AddComponent(new IssueCaseInfo("2", description2, LegendId.ShowLine, ViewType.RoomView), component);
                }
            }

            // Fire lifts are thinned to their lowest spaces first. A gutter is not required there,
            // so the two-flag message overload is used.
            var allFireLifts = _data.GetSpaces(SpaceCategory.FireLift);
            var bottomFireLifts = GetBottomFireLifts(allFireLifts);

            var description3 = new Description("消防电梯井底缺少排水措施");
            foreach (var room in bottomFireLifts)
            {
                //集水井
                var hasWell = well.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //排水泵
                var hasPump = pump.Any(x => SpaceUtils.IsInsideOrBelowRoom(room, x.GetStorey(), x.StrLocation.ToPoint2d().Value));
                //满足所有条件，必须有
                if (!(hasWell && hasPump))
                {
                    var description = new Description($"位于{room.GetStorey().StoreyName}层的{room.Name}{GetDescription(hasWell, hasPump)}");
                    var component = IssueModelUtils.GetComponent(room, description);
                    issue.AddComponent(new IssueCaseInfo("2", description3, LegendId.ShowLine, ViewType.RoomView), component);
                }
            }
            return new IssueModel(issue);
        }

        /// <summary>
        /// Adds the missing-gutter message if needed, then the well and pump text from the two-flag
        /// overload. Messages therefore always follow the order gutter, well, pump.
        /// </summary>
        private Description GetDescription(bool hasGutter, bool hasWell, bool hasPump)
        {
            var description = new Description();
            if (!hasGutter)
                description.Append("缺少排水沟", Separator.Space);
            description.Append(GetDescription(hasWell, hasPump), Separator.Space);
            return description;
        }

        /// <summary>
        /// Adds one message for each missing item. When both are present, the Description comes
        /// back with nothing appended.
        /// </summary>
        private Description GetDescription(bool hasWell, bool hasPump)
        {
            var description = new Description();
            if (!hasWell)
                description.Append("缺少集水井", Separator.Space);
            if (!hasPump)
                description.Append("缺少排水泵", Separator.Space);
            return description;
        }

        ///<summary>
        ///对每个消防电梯，找到其外围多边形，判断其他消防电梯是否在该外围多边形内。在则忽略。，
        ///最后形成的list为没有被其他消防电梯包含住的、最外围的消防电梯房间。
        ///</summary>
        private List<Space> GetBottomFireLifts(List<Space> allFireLifts)
        {
            //存储没有被其他消防电梯包含住的、最外围的消防电梯房间
            var bottomFireLifts = new List<Space>();

            // Sorting by the Z of each location means lower lifts are seen first. In a stack, the
            // lowest is kept and those above it inside its outline are marked as handled. For
            // example, lifts at Z 0, 3 and 6 over one outline give a single kept lift at Z 0.
            var sortedLifts = allFireLifts.OrderBy(t => t.StrLocation.ToPoint3d().Value.Z);

            List<Space> handledLifts = new List<Space>();
            //sortedLifts所有元素多循环检索，但handledLifts排除，以降低循环次数。
            foreach (Space temp in sortedLifts)
            {
                // Lifts already absorbed by a lower kept lift are skipped.
                if (!handledLifts.Contains(temp))
                {
                    handledLifts.Add(temp);
                    BoundarySurface2d boundary = temp.GetSpaceBoundary();
                    // The current lift was just added to handledLifts, so Except leaves it out and
                    // it is never tested against its own boundary.
                    var tempLifts = allFireLifts.Except(handledLifts);
                    foreach (var tempLift in tempLifts)
                    {
                        // Only the other lift's 2D location is tested against this boundary, with
                        // height ignored, so a lift on any storey inside the outline is absorbed.
                        if (BoundarySurface2dUtils.IsPointInsideSurface(tempLift.StrLocation.ToPoint2d().Value, boundary))
                            handledLifts.Add(tempLift);
                    }
                    // The current lift is kept whether or not it absorbed others.
                    bottomFireLifts.Add(temp);
                }

            }
            return bottomFireLifts;
        }
    }
}
