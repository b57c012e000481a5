/*
 * Checks fire elevator front rooms in several passes that all write into the same issue
 * dictionary. First, each elevator space must connect through a door to at least one front room.
 * Next, each front room is checked for an outer wall, for its area and short edge, for disallowed
 * openings on its storey, and for its doors. Finally, all front rooms are checked for a route to
 * the outside within 30. Each pass or fail becomes a Valid or NotChecked component, either through
 * SetIssueDic for the presence checks or through the two private check methods for the rest.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{

    /// <inheritdoc />
    [ClauseIndex(Number = "GB 50016-2014-7.3.5")]
    public class Check7_3_5 : ClauseInspector
    {
        /// <summary>
        /// GB 50016-2014-7.3.5 验证消防电梯前室是否符合留空相关要求
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_rule"></param>
        /// <returns></returns>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var doors = _data.Get<Door>();
            var firelefts = _data.GetSpaces(SpaceCategory.Elevator);
            var frontRooms = FrontRoomUtils.GetFireElevatorFrontRoom();
            string firstIssueDesStr = "消防电梯应设置前室";
            var firstIssueDes = new Description(firstIssueDesStr, false);
            //1、GB 50016-2014-7.3.5 消防电梯应设置前室
            foreach (var firelift in firelefts)
            {
                // A front room counts for this elevator only when SpaceUtils.IsConnectSpace links
                // the two through one of the doors, and the matching rooms are attached as related
                // objects.
                var targetFrontRooms = frontRooms.FindAll(fr => SpaceUtils.IsConnectSpace(fr, firelift, doors));
                var hasFireliftFrontRoom = targetFrontRooms.Any();
                // Recorded under case key 0, so an elevator with no connected front room produces
                // a NotChecked component.
                SetIssueDic(hasFireliftFrontRoom, 
                    firstIssueDesStr, 
                    firelift, 
                    firstIssueDes, 
                    targetFrontRooms.ConvertAll(f => (IDBObject)f), 
                    0, 
                    ref issueDic);
            }
            //2、GB 50016-2014-7.3.5 消防电梯前室宜靠外墙设置
           
            var spaceIdToWallIdsDic = CheckUtils.GetSpaceToWallDic();
            var storeys = StoreyUtils.GetStoreys();
            var concernedSpaces = _data.GetRooms().FindAll(o => !o.Is(SpaceCategory.HideInCKJ));
            var walls = _data.Get<Wall>();
            var outWalls = WallUtils.GetOuterWalls(storeys, walls, concernedSpaces);
            var airTerminals = _data.Get<AirTerminal>();
            var windows = _data.Get<Window>();
            var openings = _data.Get<Opening>();
            var outsideWindows = CheckUtils.GetOutsideWindow();
            var outsideDoors = CheckUtils.GetOutsideDoor();
            // Front rooms of any kind and back stairs are passed to the opening check as the
            // spaces whose openings are tolerated.
            var allowIssueSpaces = new List<Space>();
            allowIssueSpaces.AddRange(FrontRoomUtils.GetFrontRoom());
            allowIssueSpaces.AddRange(_data.GetSpaces(SpaceCategory.BackStairs));
            var rollingDoors = _data.Get<Door>()
                .FindAll(d => d.DoorCategory == DoorCategory.RollerShutterDoor);
            double areaLimit = 6;
            double lengthLimit = 2.4d;
            string outWallIssuDesStr = "消防电梯前室宜靠外墙设置";
            var outWallIssueDes = new Description(outWallIssuDesStr, false);
            var shortEdgeLengthIssueDes = new Description("消防电梯前室的使用面积不应小于6.0m2，前室的短边不应小于2.4m", false);
            var areaIssueDes = new Description("除前室的出入口、前室内设置的正压送风口和本规范第5.5.27条规定的户门外，前室内不应开设其他门、窗、洞口", false);
            var closeIssueDes = new Description("消防电梯前室或合用前室的门应采用乙级防火门，不应设置卷帘", false);
            foreach (var fEFrontRoom in frontRooms)
            {
                // The space-to-wall map needs an entry for each fire elevator front room's Id
                // before the outer walls can be matched against it.
                var roomWallIds=spaceIdToWallIdsDic[fEFrontRoom.Id];
                var targetWalls = outWalls.FindAll(o => roomWallIds.Contains(o.Id));
                var hasWall = targetWalls.Any();
                // The outer-wall result uses case key 1, while the other front-room results use
                // key 0.
                SetIssueDic(hasWall, 
                    outWallIssuDesStr, 
                    fEFrontRoom, 
                    outWallIssueDes, 
                    targetWalls.ConvertAll(f => (IDBObject)f),
                    1, 
                    ref issueDic);
                CheckFrontRoomAreaAndShortEdgeLength(fEFrontRoom, areaLimit, lengthLimit, shortEdgeLengthIssueDes, ref issueDic);
                //获取门，用与后续的操作
                var targetDoors = doors.FindAll(o => o.IsSameStorey(fEFrontRoom));
                // Doors, air terminals and windows are narrowed to the front room's storey before
                // the opening check, whereas the door check below receives the full door list.
                var targetAirTerminals = airTerminals.FindAll(o => o.IsSameStorey(fEFrontRoom));
                var targetWindows = windows.FindAll(o => o.IsSameStorey(fEFrontRoom));
                CheckUtils.CheckRoomNoInvalidOpenings(fEFrontRoom, walls, spaceIdToWallIdsDic, targetDoors, targetAirTerminals, targetWindows, openings, outsideDoors, outsideWindows, allowIssueSpaces, areaIssueDes, ref issueDic);
                CheckFrontRoomDoors(fEFrontRoom, doors,rollingDoors, firelefts, closeIssueDes, ref issueDic);
            }
            //4、GB 50016-2014-7.3.5 消防电梯前室应在首层直通室外或经过长度不大于30m的通道通向室外
            var connectDistance = 30;
            string outSideIssueDesStr = "消防电梯前室应在首层直通室外或经过长度不大于30m的通道通向室外";
            // Handles all front rooms in one call with a distance limit of 30 and records its own
            // results.
            CheckUtils.IsSpaceConnectToOutside(frontRooms, connectDistance, outSideIssueDesStr,"消防电梯前室",ref issueDic);

            return new IssueModel(issueDic);
        }

        private void CheckFrontRoomAreaAndShortEdgeLength(Space frontRoom, double areaLimit, double lengthLimit,Description issueDes, ref IssueDic issueDic)
        {
            // Area is rounded to one decimal before the comparison, so 5.96 becomes 6.0 and passes
            // the 6.0 limit, while 5.94 becomes 5.9 and fails.
            var area = frontRoom.Area.RoundAwayFromZero(1);
            var isAreaEnough = area.IsNotLess(areaLimit);
            var shortEdgeLength = SpaceUtils.GetShortEdgeLength(frontRoom);
            var isLengthEnough = shortEdgeLength.IsNotLess(lengthLimit);

            var realtedesDes = new Description("消防电梯" + frontRoom.Name + "的使用面积为" + area.ToM2String(), true);
            // The "不" prefix is added when the value is large enough, giving "不小于" (not less
            // than); without it the text reads "小于".
            var notStr = isAreaEnough ? "不" : "";
            realtedesDes.Append(notStr + "小于" + areaLimit.ToM2String());
            notStr = isLengthEnough ? "不" : "";
            realtedesDes.Append("前室的短边为" + shortEdgeLength.ToMString() + "，" + notStr + "小于" + lengthLimit.ToMString());
            var isOk = isAreaEnough && isLengthEnough;
            // A failure is recorded as NotChecked, the same outcome used for failures in the other
            // checks of this class.
            var result = isOk ? ComponentResult.Valid : ComponentResult.NotChecked;
            notStr = isOk ? "" : "不";
            realtedesDes.Append(notStr + "满足要求");
            var component = IssueModelUtils.GetComponent(result, frontRoom, realtedesDes);
            issueDic.AddComponent(new IssueCaseInfo("0", issueDes),component);

        }

        /// <summary>
        /// 验证前室的门
        /// </summary>
        /// <param name="frontRoom"></param>
        /// <param name="doors"></param>
        /// <param name="rollingDoors"></param>
        /// <param name="issueDic"></param>
        private void CheckFrontRoomDoors(Space frontRoom, List<Door> doors,List<Door> rollingDoors,List<Space> firelifts, Description issueDes, ref IssueDic issueDic)
        {
            
            //获取前室的门
            var theDoors = doors.FindAll(
                d => d.ConnectToSpace(frontRoom) && firelifts.All(f =>!d.ConnectToSpace(f)));
            // The kept doors are those that touch the front room but none of the elevator spaces,
            // so the elevator's own doors are not judged, and each kept door becomes one
            // component.
            foreach (var door in theDoors)
            {
                var realtedesDes = new Description("消防电梯" + frontRoom.Name + "的门", true);
                var isDoorOk = FireProtectionUtils.CheckFireProofLevel(door, FireProofLevel.Class2);
                // The "没" prefix makes the text say a Class2 fire door was not used when that
                // check fails.
                var notStr = isDoorOk ? "" : "没";
                realtedesDes.Append(notStr + "有采用乙级防火门");
                // Detecting a roller shutter relies on finding the door in rollingDoors, which
                // Inspect builds from its own Get<Door>() call.
                var isRollingOk = !rollingDoors.Contains(door);
                // The prefix works the other way here: "没" is added when no shutter is found, so
                // the text says no roller shutter is set.
                notStr  = isRollingOk ? "没": "";
                realtedesDes.Append(notStr + "有设置卷帘");
                var isOk = isDoorOk && isRollingOk;
                var result = isOk ? ComponentResult.Valid : ComponentResult.NotChecked;
                notStr = isOk ? "" : "不";
                realtedesDes.Append(notStr + "满足要求");
                var component = IssueModelUtils.GetComponent(result, door, realtedesDes);
                issueDic.AddComponent(new IssueCaseInfo("0", issueDes), component);
            }
           
        }
        /// <summary>
        /// Turns a pass or fail flag into a component whose text is desStr followed by "满足要求" or
        /// "不满足要求", filed under the case key formed from issueLevel, so 1 becomes "1".
        /// </summary>
        private void SetIssueDic(bool isOk, string desStr, IDBObject mainObj, Description issueDes, List<IDBObject> realtedObjs, int issueLevel,ref IssueDic issueDic)
        {
            var result = isOk ? ComponentResult.Valid : ComponentResult.NotChecked;
            var notStr = isOk ? "" : "不";
            var realtedesDes = new Description( desStr + "，"+notStr + "满足要求", false);
            var component = IssueModelUtils.GetComponent(result, mainObj, realtedesDes, realtedObjs);
            issueDic.AddComponent(new IssueCaseInfo(string.Format("{0}", issueLevel), issueDes) , component);
        }
    }
}
