/*
 * Resolves a component name to a list of model objects for the design-rule checks. GetModels
 * builds a name-only ModelEntity key and looks it up in the static m_mapping table; each entry is
 * a query over the IDataFilter or over shared helper utilities. Names not in the table fall back
 * to GetFromInputName, which reads the data filter by name and turns any exception into null.
 * GetModelEntities exposes the table's keys, so the table is the single list of supported entity
 * names and their parent types.
 */
namespace FENBEVO.IDBAlgorithm
{
    using FENBEVO.IDBCommon;
    using FENBEVO.IDBModel.DataDefinition;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 模型辅助工具
    /// </summary>
    public static class ModelUtility
    {
        /// <summary>
        /// 在所有构件中用类型获取构件
        /// </summary>
        /// <param name="name"></param>
        /// <param name="_data"></param>
        /// <returns></returns>
        public static IEnumerable<object> GetModels(string name, IDataFilter _data)
        {
            // ModelEntity rejects null or whitespace names with ArgumentException, so this throws
            // before any lookup. The key has no parent type, but ModelEntity equality and hashing
            // use Name only, so it still matches table entries declared with a parent type.
            ModelEntity key = new ModelEntity(name);
            // Once a name is found here, its delegate's result is final, even if it is empty. The
            // input-name fallback below is not tried for it.
            if (m_mapping.TryGetValue(key, out Func<IDataFilter, IEnumerable<object>> d))
            {
                // A key mapped to a null delegate yields null rather than the fallback. Callers
                // must therefore handle null as well as empty results.
                return d == null ? null : d(_data);
            }
            // The result is null whenever the filter throws, because GetFromInputName swallows the
            // exception.
            return GetFromInputName(_data, name);//如果上面没有读到，直接读取Input节点下的值，和类型没有关系只和Input节点的名称有有关系
        }

        /// <summary>
        /// Built once when the class is first used, then only read. The collection initializer
        /// calls Add, so two entries with the same Name throw while the type initializes, and every
        /// later use of ModelUtility then fails. Several names are aliases that share one query,
        /// such as the four stair-landing and three railing names. Some entries reuse the
        /// input-name fallback with a different node name, for example "屋面板" reads "屋顶".
        /// </summary>
        private static readonly Dictionary<ModelEntity, Func<IDataFilter, IEnumerable<object>>> m_mapping = new Dictionary<ModelEntity, Func<IDataFilter, IEnumerable<object>>>()
        {
            { new ModelEntity("电梯", typeof(Elevator)), _data => VirutalElevatorUtils.GetVirtualElevator() },
            { new ModelEntity("可容纳担架的电梯"),
                    _data => {
                        // Every call rebuilds the virtual elevators. Nothing is cached between
                        // calls.
                        var list = VirutalElevatorUtils.GetVirtualElevator();
                        string keyWord = "担架";
                        // An elevator is kept if at least one of its ElevatorRooms has a Name
                        // containing the keyword. FindAll returns a new list, so the shared
                        // helper's list is not changed.
                        return list.FindAll(x => x.ElevatorRooms.Any(y => y.Name.Contains(keyWord)));
                    }
                },
            { new ModelEntity("电梯井", typeof(Space)), _data => CheckUtils.GetAllElevatorRoom() },
            { new ModelEntity("电梯间", typeof(Space)), _data => CheckUtils.GetAllElevatorRoom() },
            { new ModelEntity("轿厢", typeof(Elevator)), _data => _data.Get<Elevator>() },
            { new ModelEntity("电梯门",typeof(Door)),
                    _data => {
                        // The openings of every virtual elevator are joined in elevator order.
                        // Unlike the lift-hall entries, duplicates are not removed here.
                        List<VirtualElevator> vList = VirutalElevatorUtils.GetVirtualElevator();
                        List<object> result = new List<object>();
                        foreach (var v in vList)
                        {
                            result.AddRange(v.Opening);
                        }
                        return result;
                    }
                },
            { new ModelEntity("侯梯厅",typeof(Space)),
                    _data => {
                        // The lift halls of all elevators are collected. A hall shared by several
                        // elevators appears once.
                        List<VirtualElevator> vList = VirutalElevatorUtils.GetVirtualElevator();
                        List<Space> result = new List<Space>();
                        foreach (var v in vList)
                        {
                            foreach (var s in v.LiftHalls)
                            {
                                // List.Contains uses Space equality, making the de-duplication
                                // quadratic in the number of halls. For example, elevators A and B
                                // both listing hall H give a result of [H].
                                if (!result.Contains(s))
                                {
                                    result.Add(s);
                                }
                            }
                        }
                        return result;
                    }
                },
            { new ModelEntity("候梯厅",typeof(Space)),
                    _data => {
                        // This key has the same body as the previous entry, so both names return
                        // identical hall lists.
                        List<VirtualElevator> vList = VirutalElevatorUtils.GetVirtualElevator();
                        List<Space> result = new List<Space>();
                        foreach (var v in vList)
                        {
                            foreach (var s in v.LiftHalls)
                            {
                                if (!result.Contains(s))
                                {
                                    result.Add(s);
                                }
                            }
                        }
                        return result;
                    }
                },
            { new ModelEntity("起居室（厅）",typeof(Space)),
                _data => _data.GetSpaces(SpaceCategory.LivingSpace)},
            { new ModelEntity("屋面板", typeof(Roof)),
                    _data => GetFromInputName(_data, "屋顶") },
            { new ModelEntity("回车道", typeof(RoadTurnaround)),
                    _data => GetFromInputName(_data, "回车场") },
            { new ModelEntity("室外场地", typeof(LandBlock)),
                    _data => GetFromInputName(_data, "地块") },
            { new ModelEntity("室外机动车停车场", typeof(LandBlock)),
                    _data => GetFromInputName(_data, "地块") },
            { new ModelEntity("道路", typeof(LandBlockRoadArea)),
                    _data => GetFromInputName(_data, "地块道路") },
            { new ModelEntity("消防车道", typeof(LandBlockRoadArea)),
                    _data => GetFromInputName(_data, "地块道路") },
            { new ModelEntity("出入口", typeof(LandBlockEntrance)),
                    _data => GetFromInputName(_data, "地块出入口") },
            { new ModelEntity("阳台", typeof(Space)),
                    _data => GetFromInputName(_data, "阳台空间") },
            { new ModelEntity("屋面", typeof(Space)),
                    _data => GetFromInputName(_data, "屋顶空间") },
            { new ModelEntity("阶梯", typeof(Elevator)),
                    _data => GetFromInputName(_data, "楼梯") },
            { new ModelEntity("楼梯平台", typeof(Platform)),
                    _data => GetFromInputName(_data, "平台") },
            { new ModelEntity("平屋面", typeof(Roof)),
                    _data =>
                    {
                        // A roof is kept if its Name contains either string. For example, "平屋面-1"
                        // matches and "坡屋顶" does not. The same filter serves the key below.
                        List<string> flatRoofNames = new List<string> //屋顶中“平屋顶”和“平屋面”的构件属性检查
                        {
                           "平屋顶",
                           "平屋面"
                        };
                        return _data.Get<Roof>().FindAll(o =>
                        {
                            return flatRoofNames.Any(x => o.Name.Contains(x));
                        });
                    }
                },
            { new ModelEntity("平屋顶", typeof(Roof)),
                    _data =>
                    {
                        // Identical to the filter above, so both flat-roof names select the same
                        // roofs.
                        List<string> flatRoofNames = new List<string> //屋顶中“平屋顶”和“平屋面”的构件属性检查
                        {
                           "平屋顶",
                           "平屋面"
                        };
                        return _data.Get<Roof>().FindAll(o =>
                        {
                            return flatRoofNames.Any(x => o.Name.Contains(x));
                        });
                    }
                },
            { new ModelEntity("疏散楼梯", typeof(Stair)),
                    _data => CheckUtils.GetEvacuationStairs() },
            { new ModelEntity("疏散走道", typeof(Space)),
                _data =>  _data.GetSpaces(SpaceCategory.SparedSpace)},
            { new ModelEntity("户门", typeof(Door)),
                    _data =>  SuiteTypeUtils.GetEntranceDoors() },
            { new ModelEntity("疏散门", typeof(Door)),
                    _data => {
                        // Doors and rooms both come from the same data filter. CheckUtils then
                        // decides which doors count as evacuation doors.
                        var doors = _data.Get<Door>();
                        var rooms = _data.GetRooms();
                        return CheckUtils.GetEvacuationDoors(doors, rooms);
                    }
                },
            { new ModelEntity("疏散外门", typeof(Door)),
                    _data => {
                        // Same inputs as the evacuation-door entry, but the selection is done by
                        // GetEvacuationOutSideDoors.
                        var doors = _data.Get<Door>();
                        var rooms = _data.GetRooms();
                        return CheckUtils.GetEvacuationOutSideDoors(doors, rooms);
                    }
                },
            { new ModelEntity("安全出口"),
                    _data =>  CheckUtils.GetSafetyExits(true) },
            { new ModelEntity("单元",typeof(Space)), _data => BuildingUnitUtils.GetBuildingUnits() },
            { new ModelEntity("建筑单元",typeof(Space)), _data => BuildingUnitUtils.GetBuildingUnits() },
            { new ModelEntity("楼层单元",typeof(Space)), _data => BuildingUnitUtils.GetBuildingUnits() },
            { new ModelEntity("楼层",typeof(Storey)),  _data =>  StoreyUtils.GetBuildingStoreys() },
            { new ModelEntity("信报箱",typeof(Proxy)),
                    _data =>  _data.Get<Proxy>().FindAll(o => o.IsMailbox()) },
            { new ModelEntity("感烟火灾探测器",typeof(FireSensor)),
                    _data =>  _data.Get<FireSensor>().FindAll(o =>o.SensorDetectionType ==  SensorDetectionType.SmokeSensitive) },
            { new ModelEntity("楼层标志灯",typeof(Lighting)),
                    _data =>  _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.AssemblyPointIndicator) },
            { new ModelEntity("排水泵",typeof(Pump)),
                    _data =>  PumpUtils.GetDrainPump() },
            { new ModelEntity("给水泵",typeof(Pump)),
                    _data =>  PumpUtils.GetFeedWaterPump() },
            { new ModelEntity("稳压泵",typeof(Pump)),_data =>  PumpUtils.GetStabilizedPressurePump() },
            { new ModelEntity("柴油机消防泵",typeof(Pump)),_data => PumpUtils.GetDieselEngineFirePump() },
            { new ModelEntity("消防水泵",typeof(Pump)),_data => PumpUtils.GetFirePump() },
            { new ModelEntity("消防控制室图形显示装置",typeof(Monitor)),_data => _data.Get<Monitor>().FindAll(o => o.MonitorType == MonitorType.FireAlarmElectronicDisplayBoard) },
            { new ModelEntity("火灾声警报器",typeof(FireAlarm)),_data => _data.Get<FireAlarm>().Where(o => o.FireAlarmType == FireAlarmType.Sirens || o.FireAlarmType == FireAlarmType.FireAlarm) },
            { new ModelEntity("栏杆",typeof(Railing)),_data => _data.Get<Railing>() },
            { new ModelEntity("栏板或栏杆",typeof(Railing)),_data => _data.Get<Railing>() },
            { new ModelEntity("栏杆栏板",typeof(Railing)),_data => _data.Get<Railing>() },
            { new ModelEntity("台阶",typeof(Step)),_data => _data.Get<Step>() },
            { new ModelEntity("踏步",typeof(Step)),_data => _data.Get<Step>() },
            { new ModelEntity("扇形踏步",typeof(Step)),
                    _data => _data.Get<Step>().FindAll(o =>
                    {
                        // A step is kept only when StairUtils.CheckScallopedStep returns true for
                        // it.
                        return StairUtils.CheckScallopedStep(o); }
                    )
                },
            { new ModelEntity("避难层",typeof(Storey)),
                    _data =>  StoreyUtils.GetRefugeStoreys()},
            { new ModelEntity("架空层",typeof(Storey)),
                    _data =>  StoreyUtils.GetStoreys().Where(o => o.StoreyName == "架空层") },
            { new ModelEntity("入口平台",typeof(Space)),
                    _data => _data.GetSpaces(SpaceCategory.BuildEntrancePlace) },
            { new ModelEntity("入口处地坪",typeof(Space)),
                    _data => _data.GetSpaces(SpaceCategory.BuildEntrancePlace) },
            { new ModelEntity("自动喷水灭火系统",typeof(MepSystem)),
                    _data =>  _data.Get<MepSystem>().FindAll(s => s.Name.Contains("自动喷水灭火系统")) },
            { new ModelEntity("水喷雾灭火系统",typeof(MepSystem)),
                    _data =>  _data.Get<MepSystem>().FindAll(s => s.Name.Contains("水喷雾灭火系统")) },
            { new ModelEntity("泡沫灭火系统",typeof(MepSystem)),
                    _data =>  _data.Get<MepSystem>().FindAll(s => s.Name.Contains("泡沫灭火系统")) },
            { new ModelEntity("固定消防炮灭火系统",typeof(MepSystem)),
                    _data =>  _data.Get<MepSystem>().FindAll(s => s.Name.Contains("固定消防炮灭火系统")) },
            { new ModelEntity("补风管道",typeof(AirDuct)),
                    _data =>  _data.Get<AirDuct>().FindAll(o => o.MepSystemType == MEPSystemType.ReplenishAirStopAndSmoke) },
        };

        /// <summary>
        /// Any exception from _data.GetModels, including an unknown input name, is discarded and
        /// reported as null. A caller cannot tell a failure from a filter that itself returned
        /// null.
        /// </summary>
        private static IEnumerable<object> GetFromInputName(IDataFilter _data, string inputName)
        {
            try
            {
                return _data.GetModels(inputName);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 获取实体清单
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyCollection<ModelEntity> GetModelEntities()
        {
            // Dictionary.KeyCollection implements IReadOnlyCollection, so the keys are returned
            // without copying. Callers cannot add names through it, and the enumeration order is
            // not guaranteed to follow the order the entries were declared in.
            return m_mapping.Keys;
        }
    }
}
