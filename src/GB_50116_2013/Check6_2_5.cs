/*
 * Checks each point-type fire detector against the walls and beams in the data, using a 500 mm
 * horizontal clearance under GB 50116-2013 clause 6.2.5. Detectors whose host is a vertical object
 * are skipped, and each remaining detector goes to the shared CheckUtils range check, which
 * records findings into one IssueDic that becomes the returned IssueModel.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.2.5")]
    public class Check6_2_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var fireSensors = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.PointTypeFireDetector);
            // Returning null here, before any obstacle is gathered, means a model with no point
            // detectors yields no result at all rather than an empty IssueModel.
            if (!fireSensors.Any()) return null;
            var obstacles = new List<GraphicElement>();
            obstacles.AddRange(_data.Get<Wall>());
            obstacles.AddRange(_data.Get<Beam>());
            if (!obstacles.Any())
                return null;
            var verticalObjects = CheckUtils.GetAllVerticalObjs();

            // The value is in millimetres, as its formatting through Mm2MString shows.
            const double safetyRange = 500;
            var issueDic = new IssueDic();
            var ds = new Description("点型探测器至墙壁、梁边的水平距离，不应小于" + UnitUtils.Mm2MString(safetyRange));
            var des = new Description("点型探测器至墙壁、梁边");
            foreach (var fireSensor in fireSensors)
            {
                // A detector counts as wall-mounted when its HostId equals the Id of any vertical
                // object, and such detectors are left out of the clearance check.
                var isVertical = verticalObjects.Any(o => o.Id == fireSensor.HostId);
                if (isVertical)
                    continue;

                CheckUtils.CheckFireSensorSafetyRangeForObstacles(fireSensor, obstacles, safetyRange, ds, des, ref issueDic);
            }

            return new IssueModel(issueDic);
        }
    }
}
