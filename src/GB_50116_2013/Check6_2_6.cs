/*
 * Applies the same 500 mm clearance check as clause 6.2.5, but for clause 6.2.6. Each point-type
 * fire detector is tested against a wider set of obstacles: walls, beams, lighting, air ducts and
 * cable trays. GetAllObstacles builds that list and returns false when it is empty, which makes
 * Inspect return null. Detectors hosted on vertical objects are skipped. Every other detector is
 * passed to the shared CheckUtils range check, which writes into one IssueDic.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.2.6")]
    public class Check6_2_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var fireSensors = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.PointTypeFireDetector);
            if (!fireSensors.Any()) return null;
            if (!GetAllObstacles(_data, out var obstacles))
                return null;
            var verticalObjects = CheckUtils.GetAllVerticalObjs();

            const double safetyRange = 500;
            var issueDic = new IssueDic();
            var ds = new Description("点型探测器周围" + UnitUtils.Mm2MString(safetyRange) + "内，不应有遮挡物");
            var des = new Description("点型探测器至周围遮挡物");
            foreach (var fireSensor in fireSensors)
            {
                // Membership is tested by matching HostId against the Id of each vertical object,
                // so the search is linear in the number of vertical objects for every detector.
                var isVertical = verticalObjects.Any(o => o.Id == fireSensor.HostId);
                if (isVertical)
                    continue;

                CheckUtils.CheckFireSensorSafetyRangeForObstacles(fireSensor, obstacles, safetyRange, ds, des, ref issueDic);
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 获取全部障碍物
        /// </summary>
        bool GetAllObstacles(IDataFilter _data, out List<GraphicElement> obstacles)
        {
            obstacles = new List<GraphicElement>();
            obstacles.AddRange(_data.Get<Wall>());
            obstacles.AddRange(_data.Get<Beam>());
            obstacles.AddRange(_data.Get<Lighting>());
            obstacles.AddRange(_data.Get<AirDuct>());
            obstacles.AddRange(_data.Get<CableTray>());

            return obstacles.Any();
        }
    }
}
