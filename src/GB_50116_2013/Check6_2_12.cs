/*
 * Checks plant rooms against the clause on point detectors in lift shafts. It first collects the
 * detection-type fire sensors. For each plant room, it takes the horizontal elements at the
 * elevation of the room's boundary, narrows them to those inside the boundary, and picks the
 * lowest one. It then finds the non-public rooms above the plant room. Any upper room that holds
 * no sensor hosted on that lowest element is reported.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.2.12")]
    public class Check6_2_12 : ClauseInspector
    {
        /// <summary>
        /// 对数据 data 进行 rule 规则下的检查
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var detectors = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.Detect);
            // With no detection sensors, the whole check is skipped and null is returned instead
            // of an issue model.
            if (!detectors.Any())
            {
                return null;
            }

            var spaces = _data.GetSpaces(SpaceCategory.PlantRoom);

            var allHorizontalObjs = CheckUtils.GetAllHorizontalObjs();

            var allUpperSpaces = _data.GetSpaces(SpaceCategory.RoomNotPublicSpace);

            IssueDic dic = new IssueDic();
            Description description = new Description("在电梯井、升降机井设置点型探测器时，其位置宜在井道上方的机房顶棚上");

            foreach (var space in spaces)
            {
                //获取开间中房间边界的3维坐标
                if (space.GetSpaceBoundarySegment3ds(out List<FENBEVO.GeomAlgoWrapper.Segment3d> segment3ds))
                {
                    //检查房间高度1500mm范围内的构件
                    if (!CheckUtils.CheckObjsElevationInSpace(segment3ds.First().StartPoint.Z, 0, 0, allHorizontalObjs, out List<GraphicElement> eleObjsInSpace))
                        continue;

                    if (!CheckUtils.GetElevationObjsInSpace(segment3ds, eleObjsInSpace, out List<GraphicElement> downEleObjsInSpace))
                        continue;

                    // Each helper signals failure by returning false, which skips the current room
                    // without reporting it.
                    if (!FindLowestEleObj(downEleObjsInSpace, out GraphicElement obj))
                        continue;

                    //检查可能的上层开间
                    if (!CheckUtils.FindDownUpRooms(space, allUpperSpaces.ConvertAll(o => o), out var upperSpaces, rejectRatio: 0.35))
                        continue;

                    // Only sensors whose HostId equals the lowest element's Id count here, so a
                    // sensor hosted elsewhere does not clear an upper room.
                    var fireSensorInDownEleObj = detectors.FindAll(o => o.HostId == obj.Id);
                    var offSpaces = upperSpaces.FindAll(o => !fireSensorInDownEleObj.Any(x => x.IsInSpace(o)));

                    var hostElement = new List<IDBObject> { obj };

                    foreach (var upperSpace in offSpaces)
                    {
                        Description description1 = new Description($"在{upperSpace.Name}设置点型探测器时，其位置未设置在井道上方的机房顶棚上");
                        Component component = upperSpace.GetComponent(description1, hostElement);
                        // Every reported room goes under the same case "3" and the shared clause
                        // description, while the room-specific text travels in the component.
                        dic.AddComponent(new IssueCaseInfo("3", description, default(LegendId), default(ViewType)), component);
                    }
                }
            }
            // An issue model is returned even when no room was reported.
            return new IssueModel(dic);
        }

        /// <summary>
        /// 获取元素列表中最底部的元素
        /// </summary>
        private bool FindLowestEleObj(List<GraphicElement> eleObjs, out GraphicElement lowObj)
        {
            // Orders by each bounding box's minimum Z. For example, minima of 3.0 and 0.5 select
            // the 0.5 element. On an empty list, First throws.
            lowObj = eleObjs.OrderBy(o => o.GetBoundingBox().Min.Z).First(); ;
            return lowObj != null;
        }
    }
}
