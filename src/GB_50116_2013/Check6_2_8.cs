/*
 * Checks the horizontal distance from each point-type fire detector to the air terminals of
 * supply-air systems against a 1500 mm minimum. Supply-air systems are picked by a text match on
 * their UserLabel. Air terminals are then kept only when their MepSystemId matches one of those
 * systems. Unlike clauses 6.2.5 and 6.2.6, detectors hosted on vertical objects are not skipped
 * here.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    [ClauseIndex(Number = "GB 50116-2013-6.2.8")]
    public class Check6_2_8 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var airconditionSystems = _data.Get<MepSystem>().FindAll(s => s.UserLabel.Contains("空调送风"));

            var fireSensors = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.PointTypeFireDetector);
            // A terminal whose MepSystemId matches no selected system is dropped, so when no
            // system label matches, this list is empty and the method returns null below.
            var airterminals = _data.Get<AirTerminal>().FindAll(o => airconditionSystems.Exists(s => s.Id == o.MepSystemId));
            if (!fireSensors.Any() || !airterminals.Any())
                return null;
            const double safetyRange = 1500;
            var issueDic = new IssueDic();
            var aconditioner = "空调送风口";
            var ds = new Description("点型探测器至" + aconditioner + "的水平距离，不应小于" + UnitUtils.Mm2MString(safetyRange));
            var des = new Description("点型探测器至" + aconditioner);
            foreach (var fireSensor in fireSensors)
                CheckUtils.CheckFireSensorSafetyRangeForObstacles(fireSensor,
                    airterminals.ConvertAll(o => (GraphicElement)o),
                    safetyRange, ds, des, ref issueDic);

            return new IssueModel(issueDic);
        }
    }
}
