/*
 * For each smoke-exhaust duct shaft space, checks the walls bounding it and the doors connected to
 * it. Each wall whose fire resistance rating is set and is under one hour is recorded as an issue
 * naming the space's storey. Each door that fails the class B fire-proof level check is recorded
 * the same way. Returns null when no such space exists.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    //4.4.11条文
    // 排烟管道的管道井的隔墙的耐火极限不应低于1．00h，井壁上的检修门应采用乙级防火门。
    [ClauseIndexAttribute(Number = "GB 51251-2017-4.4.11")]
    public class Check4_4_11 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //0 检测条目
            var issueDic = new IssueDic();
            var rooms = _data.GetSpaces(SpaceCategory.SmokePipePassageWells);
            if (!rooms.Any())
            {
                return null;
            }

            // The space-to-wall map comes from CheckUtils, not from _data, and walls are then
            // looked up by id. A room missing from the map gets no wall check.
            var roomWallDic = CheckUtils.GetSpaceToWallDic();
            var doors = _data.Get<Door>();
            var wallId2Obj = _data.GetDict<Wall>();
            //1、隔墙的耐火极限低于1．00h
            var strDeLimit1 = new Description("设置排烟管道的管道井的隔墙的耐火极限低于1．00h", false);
            //2、井壁上的检修门不是乙级防火门
            var strDeLimit2 = new Description("设置排烟管道的管道井墙上的检修门不是乙级防火门", false);

            foreach (var room in rooms)
            {
                var storey = StoreyUtils.GetStorey(room);
                if (roomWallDic.ContainsKey(room.Id))
                {
                    foreach (var id in roomWallDic[room.Id])
                    {
                        var wall = wallId2Obj[id];
                        // The rating is divided by 3600 to give hours. A value of 3600 gives 1 and
                        // passes, while any set rating below 3600 gives a level under 1 and is
                        // flagged. An unset rating is skipped.
                        var level = wall.FireResistanceRating / 3600;
                        if (wall.FireResistanceRating.HasValue && level < 1)
                        {
                            var deStrLimit = new Description($"{storey.StoreyName}层的设置排烟管道的管道井隔墙的耐火极限为{level}h，低于1．00h", false);
                            var component = IssueModelUtils.GetComponent(wall, deStrLimit);
                            issueDic.AddComponent(new IssueCaseInfo("1", strDeLimit1), component);
                        }
                    }
                }

                // Every connected door that fails the class B check is reported under case "1",
                // the same case id used for the wall failures.
                foreach (var door in doors.FindAll(x => x.ConnectToSpace(room)))
                {
                    if (!FireProtectionUtils.CheckFireProofLevel(door, FireProofLevel.B))
                    {
                        var deStrLimit = new Description($"{storey.StoreyName}层的设置排烟管道的管道井墙上的检修门为{door.FireProofLevel.ToDescription()}（防火等级），不是乙级防火门", false);
                        var component = IssueModelUtils.GetComponent(door, deStrLimit);
                        issueDic.AddComponent(new IssueCaseInfo("1", strDeLimit2), component);
                    }
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
