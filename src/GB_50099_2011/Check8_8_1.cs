/*
 * Checks the evacuation doors of every classroom in primary and middle school projects. Evacuation
 * doors are found once from all doors and rooms, and each classroom's connected doors then choose
 * a branch. With one door, the room is judged against the dead-end exception: position at the end
 * of a cul-de-sac aisle, door width of at least 1.50 m, and no point more than 15 m from the door.
 * Its failing reasons are joined into one message. With two or more doors, each door narrower than
 * 0.90 m is reported on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndexAttribute(Number = "GB 50099-2011-8.8.1")]
    public class Check8_8_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }
            // If classrooms cannot be gathered, the check returns null, as it does for non-school
            // projects.
            if (!SchoolUtils.GetAllClassrooms(out List<Space> rooms))
            {
                return null;
            }

            //防疫验收防火疏散-中小学的教学用房的安全出口和疏散门应符合的规定：
            //每层的教学用房的疏散门不应少于2个，当符合下列条件之一时可设一个：
            //位于走道尽端的房间，建筑面积小于或等于60m²且门的净宽度不小于1.40m。
            //位于走道尽端的房间，当门的净宽度不小于1.50m时，且面积小于或等于75m²时；当门的净宽度不小于1.60m时，且面积小于或等于120m²时
            //疏散门必须能够在紧急情况下从内向外自由开启，并且达到最小尺寸要求（宽度不应小于0.9m）
            var doors = _data.Get<Door>();
            List<Space> spaces = _data.GetRooms();
            var spaces1 = _data.GetSpaces(SpaceCategory.CIRCULATION);

            var evacuationDoors = CheckUtils.GetEvacuationDoors(doors, spaces);
            foreach (var room in rooms)
            {
                // The storey number is only used in the message for the several-doors branch.
                var Storey = StoreyUtils.GetStoreyNo(room);
                var connectedDoors = evacuationDoors.FindAll(x => x.ConnectToSpace(room));
                if (!connectedDoors.Any())
                {
                }
                else if (connectedDoors.Count == 1)
                {
                    var condition2 = false;//疏散门的净宽度不小于1.50m时
                    var condition3 = false;

                    var description = new Description();
                    var door = connectedDoors[0];
                    // A width of exactly 1500 mm satisfies the condition.
                    if (door.Width >= 1500)//疏散门的净宽度>1.50时
                    {
                        condition2 = true;
                    }
                    var roomsInSameStorey = spaces.FindAll(x => StoreyUtils.IsSameStorey(room, x));
                    // Rooms and doors on the same storey give the safety doors used to build the
                    // evacuation aisle below.
                    var doorsInSameStorey = doors.FindAll(x => StoreyUtils.IsSameStorey(room, x));
                    //获取距离门最近的空间疏散区域
                    var nearestSpaceInDoor = spaces1.Find(x => door.ConnectToSpace(x));
                    if (nearestSpaceInDoor != null)
                    {
                        //获取所有距离该疏散区域的疏散门
                        var evacuationAisle = new EvacuationAisle((SpaceGraph)ModelGraph.GetSpaceGraph(nearestSpaceInDoor), CheckUtils.GetSafetyDoors(doorsInSameStorey, roomsInSameStorey));
                        // condition3 holds when the aisle boundary piece split off at the door is
                        // at least as long as the aisle's MinLength.
                        if (CurveUtils.GetSplitSegmentOfPolygonByDoor(door, evacuationAisle.GetOuterVertices()).GetLength() >= evacuationAisle.MinLength()) // 疏散门到较近安全出口的距离不超过双向出口或袋形走道两侧的门至最近安全出口的距离
                        {
                            condition3 = true;
                        }
                    }

                    var spaceGraph = (SpaceGraph)ModelGraph.GetSpaceGraph(room);
                    var doorloaction = spaceGraph.GetDoorLocation(door);
                    // When the door cannot be located on the room's graph, nothing is reported for
                    // this room, whatever the conditions are.
                    if (doorloaction != null)
                    {
                        //面积的要求可以根据验证距离是否满足该要求替代
                        var isNotExceed = !spaceGraph.VerticesBoundary.GetVertices().Any(start =>
                        {
                            if (spaceGraph.Evaluate(start, doorloaction.Value, out List<Point2d> pts))
                            {
                                return pts.CalculateDistance() > 15000;
                            }
                            return false;
                        });// 疏散门至该教室内最远点的距离不大于15m

                        description = new Description("教学用房的疏散门少于2个", false);
                        var description2 = new Description("教学用房的疏散门仅有1个，并且", true);
                        // A room that is not at a dead end gets only that reason. The width and
                        // distance reasons are added only when condition3 holds.
                        if (!condition3)
                        {
                            description2.Append("教室不处于袋形走道尽端", description2.IsValid() ? Separator.breakline : Separator.none);
                        }
                        else
                        {
                            // With condition3, condition2 and isNotExceed all true, nothing is
                            // appended to description2.
                            if (!condition2 || !isNotExceed)
                            {
                                description2.Append("处于袋型走道时", "");//考虑该教室处于袋形走道时
                            }
                            if (!condition2)
                            {
                                description2.Append("门的通行净宽度小于1.50m", description2.IsValid() ? Separator.breakline : Separator.none);
                            }
                            if (!isNotExceed)
                            {
                                description2.Append("教室内至少有一处距教室门超过15.00m", description2.IsValid() ? Separator.breakline : Separator.none);//考虑该门到最远点的距离超过15m
                            }
                        }
                        // The room is recorded only when description2 reports itself valid, with
                        // the door and the nearest circulation space attached.
                        if (description2.IsValid())
                        {
                            var relatedElements = new List<GraphicElement>() { door, nearestSpaceInDoor };
                            var component = IssueModelUtils.GetComponent(room, description2, relatedElements);
                            issueDic.AddComponent(description, 0, component);
                        }
                    }
                }
                else
                {
                    foreach (var item in connectedDoors)
                    {
                        // In the several-doors branch only width is checked, against 900 mm. The
                        // room is attached to each flagged door.
                        if (item.Width < 900)
                        {
                            var description2 = new Description("教学用房疏散门每樘门净宽度小于0.90m", false);
                            var description3 = new Description($"位于{Storey}F的{room.Name}的疏散门每樘门净宽度为{UnitUtils.Mm2MRoundString(item.Width, 2, MidpointRounding.AwayFromZero)}，小于0.90m", false);
                            var component = IssueModelUtils.GetComponent(item, description3, new List<GraphicElement>() { room });
                            issueDic.AddComponent(description2, 0, component);
                        }
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
