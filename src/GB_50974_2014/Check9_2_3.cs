/*
 * Checks the drainage at the bottom of each fire lift. For each bottom space from
 * SpaceUtils.GetBottomSpace, CheckUtils tests the collecting wells against a minimum capacity of 2
 * m3 and the drain pumps against a minimum flow of 10 L/s. Both tests use case "0" and add
 * findings to the shared dictionary by ref.
 */
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50974_2014
{
    [ClauseIndex(Number = "GB 50974-2014-9.2.3")]
    public class Check9_2_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issue = new IssueDic();
            //集水井
            List<CollectingWell> well = _data.Get<CollectingWell>();
            //排水泵
            List<Pump> pump = PumpUtils.GetDrainPump();
            //消防电梯的井底
            List<Space> fireLiftBottoms = SpaceUtils.GetBottomSpace(_data.GetSpaces(SpaceCategory.FireLift));

            // These integers are also written into the messages. The well limit reads 2.00 only
            // because of the literal .00 that follows it.
            var WellLimit = 2;
            var PumpLimit = 10;
            var ruleid = "0";
            var descriptionWell = new Description($"消防电梯的井底设置的排水泵集水井的有效容量不应小于{WellLimit}.00m3");
            var descriptionPump = new Description($"消防电梯的井底设置的排水泵的排水量不应小于{PumpLimit}L/s");
            foreach (Space temp in fireLiftBottoms)
            {
                CheckUtils.CheckSpaceBottomCollectingWellVolumeLimit(temp, well, WellLimit, descriptionWell, ruleid, ref issue);
                CheckUtils.CheckSpaceBottomDrainPumpVolumeLimit(temp, pump, PumpLimit, descriptionPump, ruleid, ref issue);
            }
            return new IssueModel(issue);
        }
    }
}
