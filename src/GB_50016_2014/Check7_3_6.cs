/*
 * Checks the fire separation between each elevator or machine-room space and the neighbouring
 * elevator shafts or non-elevator spaces that share a wall with it. For each pair of neighbour and
 * wall, it checks whether the wall is a fire wall rated for at least 2 hours and whether the doors
 * joining the two spaces pass the Class1 fire-door check. Descriptions are built up for each pair,
 * and a component is recorded only when the related description is reported valid.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-7.3.6")]
    public class Check7_3_6 : ClauseInspector
    {
        /// <summary>
        /// 执行检查
        /// GB 50016-2014-7.3.6 消防电梯的井、机房防火分隔
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_rule"></param>
        /// <returns></returns>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var concernedFirelifts = new List<Space>();
            concernedFirelifts.AddRange(_data.GetSpaces(SpaceCategory.Elevator, SpaceCategory.MachineRoom));
            var concernedElevators = new List<Space>();
            concernedElevators.AddRange(_data.GetSpaces(SpaceCategory.ElevatorShaft,SpaceCategory.NonElevator));
            var walls = _data.Get<Wall>();
            var doors = _data.Get<Door>();

            
            // The wall-to-space map is held in roomWallDic and the space-to-wall map in
            // wallRoomDic, and both are passed in that order to GetNearbySpacesCntWalls.
            var roomWallDic = CheckUtils.GetWallToSpaceDic();
            var wallRoomDic = CheckUtils.GetSpaceToWallDic();
            foreach (var firelift in concernedFirelifts)
            {
                //电梯
                if (CheckUtils.GetNearbySpacesCntWalls(firelift, concernedElevators, walls, roomWallDic, wallRoomDic,out var spaceWallTupleLists))
                {
                    
                    // Each tuple pairs a shared wall (Item1) with the neighbouring space (Item2),
                    // and these tuples are only read when the call above returned true.
                    foreach (var spaceWallTuple in spaceWallTupleLists)
                    {
                        var wall = spaceWallTuple.Item1;
                        var targetElevator = spaceWallTuple.Item2;
                        // New descriptions are created for each pair so that text from one
                        // neighbour does not carry over to the next.
                        var issueDes=new Description("消防电梯井、机房与相邻电梯井、机房之间", true);
                        var realtedesDes = new Description(firelift.Name + "与相邻" + targetElevator.Name + "之间", true);
                        if (!wall.IsFireWall)
                        {
                        
                            issueDes.Append("防火隔墙设置不符合要求");
                            realtedesDes.Append("并未设置防火隔墙");
                        }
                        else
                        {
                            // A fire wall without a rating gets only an explanatory note in the
                            // related description, not the fire-resistance issue text.
                            if (!wall.FireResistanceRating.HasValue)
                            {
                                realtedesDes.Append("设置的防火隔墙，无法判断其燃烧性能","");
                            }
                            else
                            {
                                // The rating is divided by 3600, treating it as seconds, so 3600
                                // gives 1 h and is flagged as below 2 h, while 7200 gives 2 h and
                                // passes.
                                if ((wall.FireResistanceRating / 3600).HasValue &&
                                    (wall.FireResistanceRating / 3600).Value < 2)
                                {
                                    realtedesDes.Append(string.Format("设置的防火隔墙，耐火极限为{0}h，小于2h规范要求",
                                        wall.FireResistanceRating / 3600), default(Separator));
                                }
                               
                            }

                            // The fire-resistance issue text is added only when
                            // realtedesDes.IsValid() reports true after the rating checks above.
                            if (realtedesDes.IsValid())
                            {
                                issueDes.Append("防火隔墙耐火极限不符合要求");
                            }
                            
                        }

                        //检查门
                        var targetDoors = doors
                            .FindAll(p => p.ConnectToSpace(targetElevator) && p.ConnectToSpace(firelift))
                            .FindAll(d => !d.CheckFireProofLevel(FireProofLevel.Class1));
                        // Collects the related elements, starting with any doors joining both
                        // spaces that fail the Class1 check.
                        var tempList = new List<GraphicElement>();
                        if (targetDoors.Any())
                        {
                            tempList.AddRange(targetDoors);
                            issueDes.Append("防火隔墙上设置的防火门不符合要求");
                            realtedesDes.Append("防火隔墙上未采用甲级防火门");
                        }
                       

                        // A component is recorded only when IsValid() holds, with the wall and the
                        // neighbouring space attached alongside any failing doors under case key
                        // 0.
                        if (realtedesDes.IsValid())
                        {
                            tempList.AddRange(new List<GraphicElement> {wall, targetElevator});
                            var component = IssueModelUtils.GetComponent(firelift, realtedesDes, tempList);
                            issueDic.AddComponent(new IssueCaseInfo("0", issueDes) , component);
                        }
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
