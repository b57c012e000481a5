using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// Filters the shared _data pump collection by PumpType. GetPumpByType does the actual
    /// filtering, and each named getter simply passes it one fixed type: drain, water supply,
    /// pressure stabilization, diesel-engine fire, or fire-work. Because FindAll builds a new list
    /// on every call, callers may modify the returned list without touching _data. No state is kept
    /// between calls, so repeated calls reflect the current contents of _data.
    /// </summary>
    class PumpUtils : GlobalDataFilter
    {

        /// <summary>
        /// 获取水泵设备
        /// </summary>
        /// <param name="pumpType"></param>
        /// <returns></returns>
        public static List<Pump> GetPumpByType(PumpType pumpType)
        {
            return _data.Get<Pump>().FindAll(x => x.PumpType == pumpType);
        }

        /// <summary>
        /// 获取排水泵设备集合
        /// </summary>
        /// <returns></returns>
        public static List<Pump> GetDrainPump()
        {
            return GetPumpByType(PumpType.Drain);
        }

        /// <summary>
        /// 获取给水泵设备集合
        /// </summary>
        /// <returns></returns>
        public static List<Pump> GetFeedWaterPump()
        {
            return GetPumpByType(PumpType.WaterSupply);
        }

        /// <summary>
        /// 获取稳压泵设备集合
        /// </summary>
        /// <returns></returns>
        public static List<Pump> GetStabilizedPressurePump()
        {
            return GetPumpByType(PumpType.VoltageStabilization);
        }

        /// <summary>
        /// 获取消防柴油机水泵设备集合
        /// </summary>
        /// <returns></returns>
        public static List<Pump> GetDieselEngineFirePump()
        {
            return GetPumpByType(PumpType.DieselEngineFire);
        }

        /// <summary>
        /// 获取消防泵设备 火灾时候需要运行的设备
        /// </summary>
        /// <returns></returns>
        public static List<Pump> GetFirePump()
        {
            return GetPumpByType(PumpType.FireWork);
        }

    }
}
