/*
 * Checks fire control rooms. If the model has fire alarms together with sensors, or any
 * sprinklers, one clause-"0" component on the building info records whether any FireRoom space
 * exists. Next comes either the level-2 rating of a separately built control building, also clause
 * "0", or, for each FireRoom space, its placement on the first or -1 storey and next to an outer
 * wall, clause "1". Finally helpers check every FireRoom space for nearby electromagnetic rooms
 * and for evacuation doors. All of this goes into one IssueDic.
 */
using System;
using System.Linq;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-8.1.7")]
    public class Check8_1_7 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            var spaces = _data.GetSpaces(SpaceCategory.FireRoom);
            if (HasFireAlarmSystemOrLinkageControl(_data))
            {
                var desStr = "设置火灾自动报警系统和需要联动控制的消防设备的建筑(群)应设置消防控制室";
                var issueDes = new Description(desStr, false);
                // The requirement holds as soon as any FireRoom space exists; where it sits is not
                // considered here.
                var result = spaces.Any();
                SetIssueDic(result, desStr, info, issueDes, ref issueDic);
            }

            // This runs whether or not the alarm check above ran, so both clause-"0" components
            // can appear.
            if (BuildingInfoUtils.IsSeperateFireControlBuilding(info))
            {
                var desStr = "单独建造的消防控制室，其耐火等级不应低于二级";
                var issueDes = new Description(desStr, false);
                var result = BuildingInfoUtils.CheckFireResistantLevel(info, FireResistantLevel.Level2);
                SetIssueDic(result, desStr, info, issueDes, ref issueDic);
            }
            else
            {
                // The indexer below needs every FireRoom space's Id as a key in this dictionary.
                var spaceToWallDic = CheckUtils.GetSpaceToWallDic();
                var storeys = StoreyUtils.GetStoreys();
                // Street spaces are kept out of the room set used to work out outer walls.
                var rooms = _data.GetRooms().FindAll(o => !o.Is(SpaceCategory.Street));
                var wallsInRoom = _data.Get<Wall>();
                var outerWalls = WallUtils.GetOuterWalls(storeys, wallsInRoom, rooms);

                var firstStorey = StoreyUtils.GetFirstStorey();
                // The storey numbered -1 is the one accepted as the first underground storey.
                var firstUndergroundStorey = storeys.Find(s => StoreyUtils.GetStoreyNo(s) == -1);
                var issueDes = new Description("附设在建筑内的消防控制室，宜设置在建筑内首层或地下一层，并宜布置在靠外墙部位", false);
                foreach (var space in spaces)
                {
                    var isInFirstStorey = StoreyUtils.IsOnStorey(space, firstStorey) ||
                                          StoreyUtils.IsOnStorey(space, firstUndergroundStorey);
                    var roomWallIds = spaceToWallDic[space.Id];
                    // A room is next to an outer wall when any of its wall ids matches an outer
                    // wall.
                    var isNearOuterWall = outerWalls.FindAll(o => roomWallIds.Contains(o.Id)).Any();
                    var des = new Description("附设在建筑内的消防控制室", true);
                    var tmpStr = isInFirstStorey ? "有" : "未";
                    // EndLine is used only when the description already holds text; otherwise no
                    // separator is put in.
                    des.Append($"{tmpStr}设置在建筑内首层或地下一层", (des.IsValid() ? Separator.EndLine : Separator.None));
                    tmpStr = isNearOuterWall ? "有" : "未";
                    des.Append($"{tmpStr}布置在靠外墙部位", (des.IsValid() ? Separator.EndLine : Separator.None));
                    // Both placement conditions must hold. Example: a room on storey -1 with no
                    // outer wall gets "有…", "未…" and "不满足要求", and the result is InvalidMeasure.
                    var result = isInFirstStorey && isNearOuterWall;
                    var res = result ? ComponentResult.OK : ComponentResult.InvalidMeasure;
                    var resultExtraDes = result ? "" : "不";
                    des.Append(resultExtraDes + "满足要求", Separator.EndLine);
                    var component = IssueModelUtils.GetComponent(res, space, des);
                    issueDic.AddComponent(new IssueCaseInfo("1", issueDes), component);
                }
            }


            var desStr1 = "消防控制室不应设置在电磁场干扰较强及其他可能影响消防控制设备正常工作的房间附近";
            CheckUtils.IsFireControlRoomNearElectromagneticRoom(spaces, desStr1, "0", ref issueDic);
            var desStr2 = "消防控制室的疏散门应直通室外或安全出口";
            CheckUtils.IsEvacuationDoorToOutsideOrSafetyDoor(spaces, desStr2, ref issueDic);
            return new IssueModel(issueDic, null);
        }

        /// <summary>
        /// Alarms count only when both FireAlarm and FireSensor objects exist. Any sprinkler alone
        /// is enough.
        /// </summary>
        private bool HasFireAlarmSystemOrLinkageControl(IDataFilter data)
        {
            var fireAlarms = data.Get<FireAlarm>();
            var sensors = data.Get<FireSensor>();
            var hasSensors = fireAlarms.Any() && sensors.Any();
            var sprinklers = data.Get<Sprinkler>();
            var hasSprinkler = sprinklers.Any();
            return hasSensors || hasSprinkler;
        }

        /// <summary>
        /// Writes the rule text, a Chinese comma, an optional "不" and "满足要求". The component goes on
        /// mainObj under clause "0", which both building-level checks share.
        /// </summary>
        private void SetIssueDic(bool isOk, string desStr, IDBObject mainObj, Description issueDes, ref IssueDic issueDic)
        {
            var res = isOk ? ComponentResult.OK : ComponentResult.InvalidMeasure;
            var resultExtraDes = isOk ? "" : "不";
            var des = new Description(desStr + "，" + resultExtraDes + "满足要求", false);
            var component = IssueModelUtils.GetComponent(res, mainObj, des);
            issueDic.AddComponent(new IssueCaseInfo("0", issueDes), component);
        }
    }
}
