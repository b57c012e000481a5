// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the kinds of the
// MEP, fire, electrical, site and furniture elements, as the model file carries them.
using System.ComponentModel;

namespace FENBEVO.IDBModel.DataDefinition
{
    public enum MEPSystemType
    {
        None,
        DirectlyDrink,
        DomesticColdWater,
        DomesticHotWater,
        ExhaustDuctSystem,
        FireHydrantSystem,
        FireProtectionSystem,
        FreshDuctSystem,
        InternalFireHydrantSystem,
        MechanicalSupplySmoke,
        SMOKE_PRESSURIZATION_DUCT = MechanicalSupplySmoke,
        SupplyAir = MechanicalSupplySmoke,
        机械加压送风系统 = MechanicalSupplySmoke,
        MechanismSmokeExhaustSystem,
        空气调节排烟风管 = MechanismSmokeExhaustSystem,
        MidWaterSys,
        PipeDrain,
        PipeVent2,
        PLUMBING_FIXTURE,
        ReplenishAirStopAndSmoke,
        空气调节补风风管 = ReplenishAirStopAndSmoke,
        Sewage,
        Sprinkler,
        WASTE,
        掏室外废水通气系统,
        溢流管,
        给水排水系统,
        通气管,
        通风系统,
        雨水系统,
    }

    public enum PipeFittingType
    {
        None,
        Coupling,
        Cross,
        EndCap,
        ExpansionJoint,
        HPipe,
        PipeElbowDJ,
        SlopeElbow,
        Tee,
        Transition,
        Union,
    }

    public enum PipeFittingConnectModel
    {
        None,
        FLANGE_CONNECTION,
        RESTRAINED_CONNECTION,
    }

    public enum DuctFittingType
    {
        None,
        Cross,
        Damper,
        EndCap,
        SlopeElbow,
        Tee,
        Union,
    }

    public enum CableTrayType
    {
        None,
        FlexibleBarTrunking,
    }

    public enum CableTrayFittingType
    {
        None,
        Cross,
        ReducerAndEndCap,
        SlopedBend,
        Tee,
    }

    public enum ConduitFittingType
    {
        None,
        Cross,
        EndCap,
        ExpansionJoint,
        Tee,
        Union,
    }

    public enum DamperType
    {
        None,
        FireDamper,
    }

    /// <summary>What a pipe is made of.</summary>
    public enum MaterialType
    {
        None,
        Metal,
    }

    public enum PumpType
    {
        None,
        Diesel,
        DieselEngineFire = Diesel,
        Drain,
        DrainagePump = Drain,
        FireWork,
        消防泵 = FireWork,
        Pressurizing,
        VoltageStabilization = Pressurizing,
        WaterSupply,
    }

    public enum ValveType
    {
        None,
        Alarm,
        ALARM = Alarm,
        BDValve,
        BrightRodGateValve,
        HighPerformanceCheck,
        NoiseCheckValve,
        消声止回阀 = NoiseCheckValve,
        PipeInterface,
        SUBALARM,
        地漏,
        暗杆阀门,
        检查口,
        止回阀,
        水泵出水口,
        水泵控时器,
        水泵进水口,
        蝶阀,
        闸阀,
    }

    public enum VentilatorType
    {
        None,
        AirVent,
        中压离心风机,
        低压离心风机,
        轴流风机,
    }

    public enum SanitaryTerminalType
    {
        None,
        洗脸盆,
        洗涤盆,
        淋浴器,
        浴盆,
        大便器,
    }

    public enum SensorDetectionType
    {
        None,
        [Description("感烟")]
        SMOKE,
        SmokeSensitive = SMOKE,
        SmokeIonic,
        SmokeOptical,
        [Description("感温")]
        TEMPERATURE,
    }

    public enum SensorDeviceType
    {
        None,
        Detect,
        FIRE_SENSOR,
        Point,
        PointTypeFireDetector = Point,
    }

    public enum FireAlarmType
    {
        None,
        BroadcastSpeakers,
        FireAlarm,
        [Description("火灾声光警报器")]
        FireAlarmSpeakers,
        Sirens,
    }

    public enum FireControllerType
    {
        None,
        [Description("消防应急照明和疏散指示系统控制装置")]
        EmergencyLightingAndEvacController,
        [Description("消防应急广播控制装置")]
        EmergencyPABroadcastControl,
        [Description("可燃气体报警控制器")]
        FGAC,
        [Description("火灾报警控制器")]
        FireControlUnit,
        [Description("消防联动控制器")]
        FireLinkageController,
        [Description("气体灭火控制器")]
        GasExtinguishControlPanel,
        家用型火灾报警控制器,
    }

    public enum CurrentType
    {
        None,
        [Description("直流")]
        DirectCurrent,
        [Description("交流")]
        AlternatingCurrent,
    }

    public enum MonitorType
    {
        None,
        FireAlarmElectronicDisplayBoard,
        [Description("消防控制室图形显示装置")]
        FireControlRoomDisplayScreen,
        [Description("防火门监控器")]
        FireDoorMonitor,
        [Description("消防电源监控器")]
        FirePowerSupplyMonitor,
        [Description("区域显示器")]
        ZoneMonitor,
    }

    public enum BroadcastType
    {
        None,
        EmergencyBroadcast,
        FireLspeak = EmergencyBroadcast,
        Speaker = EmergencyBroadcast,
    }

    public enum DeviceErectionType
    {
        None,
        WallHanging,
    }

    public enum ElectricDistributionBoardType
    {
        None,
        ElectricBox,
        ElectricPowerBox,
        LoadDistributionBox,
        控制柜,
        控制箱,
        消防水泵控制柜,
        配电柜,
        配电箱,
    }

    public enum LightingType
    {
        None,
        AssemblyPointIndicator,
        Electrical,
        Emergency,
        EmergencyLighting,
        Evacuation,
        EvacuationIlluminationLamp,
        EvacuationSigns,
        ExitSign,
        Firefighting,
        Thunder,
        壁灯,
        疏散口指示灯,
        疏散标志灯,
    }

    public enum ProngType
    {
        None,
        Proper,
        Single,
        SingleAndAround,
        三孔,
    }

    public enum UsedDeviceType
    {
        None,
        AirCirculationDuct,
        AirConditioner,
        RangeHood,
        Refrigerator,
        WashingMachine,
    }

    public enum SwitchType
    {
        None,
        [Description("电动开门器的手动控制按钮")]
        DoorCloseSwitch,
        [Description("手动火灾报警按钮")]
        ManualFireAlarmButton,
    }

    public enum TelephoneType
    {
        None,
        [Description("外线电话")]
        ExternalLine,
        火灾报警直通外线电话 = ExternalLine,
        [Description("消防专用电话总机")]
        PBX,
        消防电话总机 = PBX,
        电话插孔,
    }

    public enum TransformerType
    {
        None,
        DRY,
        DryType = DRY,
        GAS,
        GasInsulated = GAS,
        NONCOMBUSTIBLE_LIQUID,
        NonFlammable = NONCOMBUSTIBLE_LIQUID,
    }

    /// <summary>Kinds of parking space, from the smallest vehicle to the largest (callers compare them).</summary>
    public enum ParkingSpaceType
    {
        None,
        未定义,
        微型车,
        Mini = 微型车,
        小型车,
        Small = 小型车,
        Light,
        MediumBus,
        MediumTruck,
        中型车,
        LargeBus,
        LargeTruck,
        大型车,
        铰接列车,
        三轮车,
        加长型三轮车,
    }

    /// <summary>Vehicle sizes as parking space kinds.</summary>
    public static class VehicleSize
    {
        public const ParkingSpaceType SMALL = ParkingSpaceType.Small;

        public const ParkingSpaceType SmallCar = ParkingSpaceType.小型车;
    }

    public enum ParkingModelType
    {
        未定义,
        垂直式,
        平行式,
        斜列式,
    }

    public enum LaneType
    {
        None,
        Dashed,
        Solid,
    }

    public enum TrafficLaneType
    {
        Car,
        NonMotorVehicle,
    }

    public enum RampEntranceType
    {
        None,
        Straight,
        直线坡道出入口 = Straight,
    }

    public enum VehicleEntrancType
    {
        None,
        CarStorage,
    }

    public enum RoadMaterialSymbol
    {
        None,
        Hf151,
        Hf201,
        Hf301,
        Hf401,
        Hf501,
        Hf701,
    }

    public enum FurnitureType
    {
        None,
        床,
        桌,
        柜,
    }

    public enum SchoolDeskType
    {
        None,
        SchoolDesk,
    }
}
