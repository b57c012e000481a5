/*
 * Checks that each parking garage has a pedestrian entrance separate from its vehicle entrance,
 * reporting issues in three passes over the model's spaces and doors. GetGarageExitDoorsDic first
 * maps each garage id to the doors that touch that garage, and the later checks share this map.
 * Garages off the first storey must reach a safety exit door. First-storey garages must have a
 * door that CheckUtils.IsOutside accepts, and first-storey staircases lying within a first-storey
 * garage must have a door reaching that garage. All findings go under one case keyed "0" with a
 * common description.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    [ClauseIndex(Number = "JGJ 100-2015-4.2.8")]
    public class Check4_2_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();

            // Without a first storey the storey comparisons below have no reference, so the clause
            // is not checked and null is returned instead of an empty IssueModel.
            Storey firstStorey = StoreyUtils.GetFirstStorey();
            if (firstStorey == null)
            {
                return null;
            }

            //获取机动车库
            List<Space> garageList = _data.GetSpaces(SpaceCategory.ParkingSpace);

            //如果没有机动车库，则返回null
            if (!garageList.Any())
            {
                return null;
            }

            //获取房间
            List<Space> roomList = _data.GetRooms();

            //获取门
            List<Door> doorsList = _data.Get<Door>();

            //获取楼梯
            List<Space> staircaseList = _data.GetSpaces(SpaceCategory.Staircase);

            //获取机动车库对外出口的门
            Dictionary<long, List<Door>> garageExitDoorsDic;
            // When no garage touches any door the map is empty, and the whole clause yields null
            // even though garages exist.
            if (!GetGarageExitDoorsDic(doorsList, garageList, out garageExitDoorsDic))
            {
                return null;
            }

            //获取安全出口门
            List<Door> safetyDoorList = CheckUtils.GetSafetyDoors(doorsList, roomList);

            // Every issue below is filed under this one description and case "0", so the three
            // kinds of finding are grouped together; each component carries its own detailed
            // message.
            Description desc = new Description("机动车库的人员出入口与车辆出入口未分开设置");

            //车库不在第一层，且没有安全出口门连通车库
            foreach (Space garage in garageList)
            {
                //没有安全出口门连通车库
                //且车库不在第一层
                if (!CheckSafetyDoorConnectGarage(garage, safetyDoorList, garageExitDoorsDic) &&
                    !StoreyUtils.IsOnStorey(garage, firstStorey))
                {
                    // The message names the garage's storey and the garage itself; only garages
                    // off the first storey land here, since first-storey garages are judged by the
                    // two later passes.
                    Description d = new Description(StoreyUtils.GetStorey(garage).StoreyName + "的" + garage.Name + "没有设置通向楼梯间的人员出入口，因而未将人员出入口与车辆出入口分开设置");
                    Component c = IssueModelUtils.GetComponent(garage, d, null);

                    issueDic.AddComponent(new IssueCaseInfo("0", desc), c);
                }
            }

            //第一层未设置安全出口门
            List<long> noSafetyExitGarage;
            // First-storey garages that have doors, but none that IsOutside accepts, come back in
            // noSafetyExitGarage; the list is only read when the method returns false, which is
            // exactly when it is non-empty.
            if (!CheckFirstStoreySafetyExit(firstStorey, garageExitDoorsDic, garageList, out noSafetyExitGarage))
            {
                foreach (long garageId in noSafetyExitGarage)
                {
                    // The ids come from the door map, which was built from garageList, so this
                    // lookup finds a garage.
                    Space garage = garageList.Find(g => g.Id == garageId);

                    Description d = new Description(StoreyUtils.GetStorey(garage).StoreyName + "的" + garage.Name + "未设置对外的人员出入口，因而未将人员出入口与车辆出入口分开设置");
                    Component c = IssueModelUtils.GetComponent(garage, d, null);
                    issueDic.AddComponent(new IssueCaseInfo("0", desc), c);
                }
            }

            //获取第一层的楼梯间
            List<Space> firstStoreyStaircaseList = staircaseList.FindAll(s => StoreyUtils.IsOnStorey(s, firstStorey));

            //获取第一层的车库
            List<Space> firstStoreyGarageList = garageList.FindAll(s => StoreyUtils.IsOnStorey(s, firstStorey));

            // For each first-storey staircase, the doors touching it stand in for safety doors. A
            // garage containing the staircase passes if one of these doors touches the garage or
            // touches the same space as one of the garage's doors.
            foreach (Space firstStoreyStaircase in firstStoreyStaircaseList)
            {
                //获取与第一层楼梯间连接的门
                List<Door> staircaseDoorList = doorsList.Where(d => d.ConnectToSpace(firstStoreyStaircase)).ToList();

                foreach (Space firstStoreyGarage in firstStoreyGarageList)
                {
                    //存在不连通的
                    if (CheckStaircaseInGarage(firstStoreyStaircase, firstStoreyGarage) &&
                        !CheckSafetyDoorConnectGarage(firstStoreyGarage, staircaseDoorList, garageExitDoorsDic))
                    {
                        Storey storey = StoreyUtils.GetStorey(firstStoreyGarage);

                        Description d = new Description(storey.StoreyName + "的" + firstStoreyGarage.Name + "中的" + firstStoreyStaircase.Name + "未设置进入车库的人员出入口");
                        // The staircase is passed as an extra element so it is shown alongside the
                        // garage.
                        Component c = IssueModelUtils.GetComponent(firstStoreyGarage, d, new List<GraphicElement>() { firstStoreyStaircase });
                        issueDic.AddComponent(new IssueCaseInfo("0", desc), c);
                    }
                }
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 获取机动车库对外出口的门的字典对象
        /// </summary>
        public static bool GetGarageExitDoorsDic(List<Door> doorsList, List<Space> garageList, out Dictionary<long, List<Door>> garageExitDoorsDic)
        {
            garageExitDoorsDic = new Dictionary<long, List<Door>>();

            // Garages that no door touches get no entry, so later lookups treat them as having no
            // doors; for example, three garages where one has no door give a map of two entries.
            foreach (Space garage in garageList)
            {
                //获取直接连接机动车库的门
                List<Door> garageDoors = doorsList.FindAll(d => d.ConnectToSpace(garage));
                if (garageDoors.Any())
                {
                    garageExitDoorsDic.Add(garage.Id, garageDoors);
                }
            }

            // True when at least one garage has a door.
            return garageExitDoorsDic.Any();
        }

        /// <summary>
        /// 判断某机动车库是否存在连接对外门的连通的人员出入门
        /// </summary>
        public static bool CheckSafetyDoorConnectGarage(Space garage, List<Door> safetyDoorList, Dictionary<long, List<Door>> garageExitDoorsDic)
        {
            // A garage with no entry in the map has no doors to link through, so it fails at once.
            if (!garageExitDoorsDic.ContainsKey(garage.Id))
            {
                return false;
            }

            // Only doors on the garage's storey count, and both StoreyId values must be set, since
            // .Value on an empty one throws. A door passes by touching the garage itself, or by
            // touching the same space as one of the garage's doors, such as a stair door and a
            // garage door that both open onto one lobby.
            foreach (Door safetyDoor in safetyDoorList)
            {
                //须与机动车库在同一层
                if (safetyDoor.StoreyId.Value == garage.StoreyId.Value)
                {
                    //安全出口直接连通车库时为true
                    if (safetyDoor.ConnectToSpace(garage))
                    {
                        return true;
                    }

                    //安全出口通过与车库直接连接的门间接连通车库时为true
                    if (garageExitDoorsDic[garage.Id].Any(c => c.ConnectToSameSpace(safetyDoor)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 判断第一层机动车库是否设置安全出口门
        /// </summary>
        public static bool CheckFirstStoreySafetyExit(Storey firstStorey, Dictionary<long, List<Door>> garageExitDoorsDic, List<Space> garageList, out List<long> noSafetyExitGarage)
        {
            // Only map entries whose garage sits on the first storey are kept. A first-storey
            // garage with no door is absent from the map, so it is never listed as lacking an
            // outside door.
            Dictionary<long, List<Door>> firstStoreyExitDictionary = new Dictionary<long, List<Door>>();

            foreach (KeyValuePair<long, List<Door>> garageExitDoorPair in garageExitDoorsDic)
            {
                if (firstStorey.Id == garageList.Find(g => g.Id == garageExitDoorPair.Key).StoreyId)
                {
                    firstStoreyExitDictionary.Add(garageExitDoorPair.Key, garageExitDoorPair.Value);
                }
            }

            bool isSafetyExit = false;
            noSafetyExitGarage = new List<long>();

            foreach (KeyValuePair<long, List<Door>> pair in firstStoreyExitDictionary)
            {
                //判断是否存在安全出口门
                isSafetyExit = pair.Value.Any(o => CheckUtils.IsOutside(o));
                // isSafetyExit is overwritten for each garage; a garage is listed when
                // CheckUtils.IsOutside accepts none of its doors.
                if (!isSafetyExit)
                {
                    noSafetyExitGarage.Add(pair.Key);
                }
            }

            // True only when every first-storey garage in the map has an outside door.
            return noSafetyExitGarage.Count == 0;
        }

        /// <summary>
        /// 判断楼梯间是否在车库中
        /// </summary>
        public static bool CheckStaircaseInGarage(Space staircase, Space garage)
        {
            //判断参照楼梯间顶部点集是否在参照车库范围内
            List<Point3d> staircaseTopPointList = BoundingBox3dUtils.GetTopSurfacePoints(IDBGeometryUtils.GetBoundingBox(staircase));
            List<Point3d> refGarageTopPointList = BoundingBox3dUtils.GetTopSurfacePoints(IDBGeometryUtils.GetBoundingBox(garage));

            // The test uses bounding boxes, not the real outlines. The staircase counts as inside
            // when any corner of its box top lies in the polygon of the garage box top, and the
            // first such corner ends the search, so a staircase that only partly overlaps the
            // garage box still counts.
            foreach (Point3d point in staircaseTopPointList)
            {
                if (CurveUtils.IsPointInPolygon(point, refGarageTopPointList.ToList()))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
