/*
 * For each bottom space found from the fire-elevator rooms, helpers check collecting wells and
 * drainage pumps against limits of 2 and 10, which match the units in the two description texts.
 * Next it gathers the front rooms of every fire-elevator room and removes repeats. Each door
 * linking a front room to an aisle is marked OK or InvalidMeasure by whether it has a threshold.
 * All findings go into one IssueDic under clause number "2", which is returned inside an
 * IssueModel.
 */
using System.Collections.Generic;
using System.Linq;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-7.3.7")]
    public class Check7_3_7 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var collectingWells = _data.Get<CollectingWell>();
            // Only pumps typed as drainage pumps take part in the flow check; other pump types are
            // filtered out here.
            var pumps = _data.Get<Pump>().FindAll(x => x.PumpType == PumpType.DrainagePump);
            var fireElevatorRooms = _data.GetSpaces(SpaceCategory.FireElevatorRoom);
            var bottomSpaces = SpaceUtils.GetBottomSpace(fireElevatorRooms);
            var collectingWellVolumeLimit = 2;
            var DrainPumpVolumeLimit = 10;
            var clauseNumber = "2";
            var collectingWellIssueDescription = new Description("消防电梯的井底设置的排水井的容量不应小于2m3", false);
            var drainPumpIssueDescription = new Description("消防电梯的井底设置的排水泵的排水量不应小于10L/s", false);
            // The loop has no result of its own: both helpers get issueDic by ref and add whatever
            // components they produce.
            foreach (var space in bottomSpaces)
            {
                CheckUtils.CheckSpaceBottomCollectingWellVolumeLimit(space, collectingWells, collectingWellVolumeLimit, collectingWellIssueDescription,
                    clauseNumber, ref issueDic);
                CheckUtils.CheckSpaceBottomDrainPumpVolumeLimit(space, pumps, DrainPumpVolumeLimit, drainPumpIssueDescription, clauseNumber, ref issueDic);
            }
            var doors = _data.Get<Door>();
            var aisles = _data.GetSpaces(SpaceCategory.Aisle);
            var desStr = "消防电梯间前室的门口宜设置挡水设施";
            var issueDes = new Description(desStr, false);
            var frontRooms = new List<Space>();
            foreach (var fireElevatorRoom in fireElevatorRooms)
            {
                var tmpFrontRoms = FrontRoomUtils.GetFrontRooms(fireElevatorRoom);
                frontRooms.AddRange(tmpFrontRoms);
            }
            // Distinct drops repeated entries by Space's default equality, so a front room
            // returned for several fire-elevator rooms has its doors checked once.
            frontRooms = frontRooms.Distinct().ToList();
            foreach (var frontRoom in frontRooms)
            {
                // A door must touch this front room and at least one aisle space. Other doors of
                // the front room get no component.
                var connectDoors = doors.FindAll(d => d.ConnectToSpace(frontRoom)
                                                      && aisles.Any(a => d.ConnectToSpace(a)));
                foreach (var door in connectDoors)
                {
                    var isOk = DoorUtils.HasThreshold(door);
                    var res = isOk ? ComponentResult.OK : ComponentResult.InvalidMeasure;
                    // The empty string or "不" is put before "满足要求", which turns the sentence into
                    // its negation when the door lacks a threshold.
                    var resultExtraDes = isOk ? "" : "不";
                    var storey = StoreyUtils.GetStorey(door);
                    var des = new Description("位于" + storey.StoreyName + "层的消防电梯间前室的门口宜设置挡水设施，"
                                              + resultExtraDes + "满足要求", false);
                    // The front room is attached as the related object, so each component shows
                    // both the door and the front room it serves.
                    var component = IssueModelUtils.GetComponent(res, door, des, new List<IDBObject> { frontRoom }, null);
                    // Threshold components use clause "2", the same number as the well and pump
                    // checks, but with the shared threshold description as their case.
                    issueDic.AddComponent(new IssueCaseInfo(clauseNumber, issueDes), component);
                }
            }
            return new IssueModel(issueDic, null);
        }
    }
}
