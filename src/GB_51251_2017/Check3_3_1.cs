/*
 * Checks that, in buildings taller than 100 m, each mechanical pressurized air supply system spans
 * no more than 100 m vertically. Systems are picked by a name marker and their ducts are matched
 * by system id. The vertical extent comes from the storeys of the highest and lowest duct.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    [ClauseIndex(Number = "GB 51251-2017-3.3.1" )]
    public class Check3_3_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var defaultDic = new IssueDic();
            var height = 100.0;
            // At 100 m or below the clause does not apply, and null is returned instead of an
            // empty result.
            if (BuildingInfoUtils.GetDefaultBuildingInfo(_data).BuildingHeight.IsNotGreater(height))
            {
                return null;
            }

            var mepSystems = _data.Get<MepSystem>().FindAll(s => s.Name.Contains("机械加压送风系统"));
            var allAirDucts = _data.Get<AirDuct>();
            var description = new Description($"建筑高度大于{100}m的建筑，其机械加压送风系统应竖向分段独立设置，且每段高度不应超过100m");
            foreach (var mepSys in mepSystems)
            {
                var airDuctsOfCurSystem = allAirDucts.FindAll(x => x.MepSystemId == mepSys.Id);
                // Systems without ducts get no result, which also keeps First and Last in the
                // height helper from running on an empty list.
                if (airDuctsOfCurSystem.Count == 0)
                {
                    continue;
                }
                var systemHeight = GetAirductSystemHeight(airDuctsOfCurSystem, out var airDucts);
                
                var result = systemHeight.IsNotGreater(height) ? ComponentResult.Passed : ComponentResult.NotPassed;
                var s = result == ComponentResult.Passed ? "满足" : "不满足";
                var des = new Description($"建筑高度大于{UnitUtils.ToMString(height)}的建筑内的{mepSys.Name}应竖向分段独立设置，其高度为{UnitUtils.ToMString(systemHeight)}，高度不应超过{UnitUtils.ToMString(height)}，{s}要求");
                var component = IssueModelUtils.GetComponent(result, mepSys, des, airDucts);
                defaultDic.AddComponent(new IssueCaseInfo("0", description), component);
            }

            return new IssueModel(defaultDic);
        }

        /// <summary>
        /// Ducts are ranked by the mean Z of their first and last location points. The height runs
        /// from the lowest duct's storey elevation to the top of the highest duct's storey,
        /// converted from millimetres to metres. For example, a lowest storey at 0 and a highest
        /// storey at elevation 96000 with height 4000 give 100 m, which still passes. The highest
        /// and lowest ducts are returned as related objects; with one duct it appears twice.
        /// </summary>
        private double GetAirductSystemHeight(List<AirDuct> airDucts, out List<AirDuct> relatedAirDucts)
        {
            relatedAirDucts = new List<AirDuct>();
            
            var orderAirDucts = airDucts.OrderByDescending(a => {
                var points = a.StrLocation.ToPoint3ds();
                return (points.First().Z + points.Last().Z) / 2;
            }).ToList();
            var topAirDuct = orderAirDucts.First();
            var lowerAirDuct = orderAirDucts.Last();
            var topStorey = topAirDuct.GetStorey();
            var lowerStorey = lowerAirDuct.GetStorey();
            relatedAirDucts.Add(topAirDuct);
            relatedAirDucts.Add(lowerAirDuct);
            return UnitUtils.Mm2M(topStorey.Height + topStorey.Elevation - lowerStorey.Elevation);
        }
    }
}
