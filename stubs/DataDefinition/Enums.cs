// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the categories and
// levels of the building model. Where src compares values by order (fire-proof levels, combustion
// performance, door categories), a lower value is the stronger or safer one.
using System.ComponentModel;

namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>What a space is used as. The names are the ones the model files use.</summary>
    public enum SpaceCategory
    {
        AirShaft,
        Aisle,
        Architecture,
        ArtsStudyRoom,
        Atrium,
        BackStairs,
        BalcnyPlatform,
        Balcony,
        BalconyRoom,
        BalconySpace,
        Bathroom,
        BathRoom,
        Bathtub,
        Bedroom,
        BedRoom,
        BedroomAndLivingRoom,
        BuildEntrancePlace,
        BuildingEntrance,
        BuildingUnit,
        BuiltInFirePump,
        CareRoom,
        CIRCULATION,
        CivilCirculate,
        Classroom,
        ClassroomZone,
        COMMUNITY,
        ComputerAppliedClassroom,
        Control,
        CoreTubeTemp,
        Corridor,
        Dining,
        DistributionSpace,
        dwelling_entry,
        ElectricalShaft,
        Elevator,
        ELEVATOR,
        ElevatorMachineRoom,
        ElevatorShaft,
        ElevatorSpace,
        EmergencyGeneratorRoom,
        EMRoom,
        Entrance,
        EntranceHall,
        ErgoRoute,
        EXTERIORCORRIDOR_DOOR,
        ExternalCorridor,
        FILT_AREA,
        FineArtsClassroom,
        FireArea,
        FireCompartment,
        FireControlCenter,
        FireControlRoom,
        FireDutyRoom,
        FireElevator,
        FireElevatorRoom,
        FireLift,
        FireProofZone,
        FireProtect,
        FIREPROTECT,
        FireProtection,
        FireprotectionElevator,
        FireprotectionElevatorEquipment,
        FirePumpRoom,
        FireRoom,
        FireStation,
        FireWaterPumpsRoom,
        FlueShaft,
        Front,
        FrontRoom,
        GeneralRoom,
        GRANULE,
        HALL_STAIRS,
        HealthActivityLearningRoom,
        HealthClassRoom,
        HideInCKJ,
        HVAC,
        hydrant,
        HydrantChamber,
        IndoorFirePool,
        IndustryStorey,
        INHABITABLE,
        Janitor,
        Kitchen,
        KITCHEN,
        LandParcel,
        LanguageClassroom,
        LivingBuildingFireComplexBuilding,
        LivingRoom,
        LivingSpace,
        MachineRoom,
        Mechenical,
        MessRoom,
        Module,
        MusicClassroom,
        NaturalScienceResearchRoom,
        NonElevator,
        NORMAL,
        NormalRoom,
        Open,
        OpenEvacStair,
        OpenOutsideAisle,
        OpenStaircase,
        OpenStaircasePass,
        OrdinaryClassRoom,
        OtherClassroom,
        OtherLivingSpace,
        OutsideCorridor,
        Pantry,
        ParkingCar,
        ParkingRoom,
        ParkingSpace,
        PersonalCirculate,
        PlantRoom,
        PlatformSpace,
        PoliceStation,
        PoolWaterPumpRoom,
        PowerDistributionRoom,
        PressurizedUnit,
        PrimaryBedroom,
        PrivateSuiteType,
        PubicArea,
        Public,
        PublicCorridor,
        PublicEntrance,
        PublicService,
        PublicSpace,
        Pump,
        PUMP_ROOM,
        PumpRoom,
        Repartition,
        ResidentialSuite,
        Roadway,
        Roof,
        RoofWalkableArea,
        Room,
        ROOM,
        RoomInWaterPump,
        RoomNotPublicSpace,
        SC_Corridor,
        SC_EmergencyPlatform,
        SC_Refuge,
        SC_WirewayShaft,
        ScriptTreatmentRoom,
        SemiBasement,
        Service,
        Shaft,
        SHAFT,
        Shelter,
        SmokeArea,
        SmokeControlFanRoom,
        SmokePipePassageWells,
        SparedSpace,
        Stair,
        Staircase,
        StairCase,
        STAIRCASE,
        StaircaseEntrance,
        StairHall,
        StairSpace,
        Stilt,
        STKITCHEN,
        STLAVATORY,
        StorageRoom,
        STRECEPTION,
        Street,
        STROOM,
        Suite,
        SUITE,
        SuiteT,
        SuiteType,
        TechnologyClassroom,
        toilet,
        Toilet,
        ToiletRoom,
        UnknownFanRoom,
        waterEquipment,
        WaterPumpRoom,
        WaterSupply,
        WaterTank,
        WC,
        中小学__教室,
        公共走道,
        卧室,
        厨房,
        地下室,
        地下室商业,
        室内消防水池,
        室外消防水池,
        屋面层,
        机动车停车位,
        楼梯间,
        消防控制室,
        生活水泵房,
        生活给水泵房,
        电梯厅,
        电管井,
        疏散走道,
        起居室,
        阳台,
        MechanicalAndElectrical,
        PowerDistribution
    }

    public enum BuildingCategory
    {
        公共建筑,
        居住建筑,
    }

    /// <summary>Civil building class by height and use (GB 50016 table 5.1.1).</summary>
    public enum CivilBuildingCategory
    {
        [Description("单、多层民用建筑")]
        Public,
        L1Public = Public,
        高度大于24米的公共建筑 = Public,
        Residence,
        L1House = Residence,
        于建筑总高度高于27米的居住建筑 = Residence,
        [Description("一类高层民用建筑")]
        FirstClassHighRise,
        HighClass1 = FirstClassHighRise,
        HighCivilBuilding1 = FirstClassHighRise,
        H1Public = FirstClassHighRise,
        建筑高度大于50米的公共建筑 = FirstClassHighRise,
        H1House,
        于建筑总高度为54米及54米以上的居住建筑 = H1House,
        [Description("二类高层民用建筑")]
        SecondClassHighRise,
        HighClass2 = SecondClassHighRise,
        HighCivilBuilding2 = SecondClassHighRise,
        H2Public = SecondClassHighRise,
        高度24米到50米的公共建筑 = SecondClassHighRise,
        H2House,
        于建筑总高度在27米至54米以下的居住建筑 = H2House,
    }

    public enum MainFunctionCategory
    {
        住宅,
        宿舍,
        医院及疗养院,
        ClinicBuilding = 医院及疗养院,
        老年人照料设施,
        EducationStudyBuilding,
        SchoolBuilding = EducationStudyBuilding,
        Hotel,
        OfficeBuilding,
        PublicFacilities,
        OtherPublicBuildings,
        FireTruck,
        R8,
    }

    public enum SubFunctionCategory
    {
        Nursery,
        Kindergarden,
        Kindergarten = Kindergarden,
        PrimarySchool,
        JuniorSchool,
        MiddleSchool,
        MIDDLE_SCHOOL_BUILDING = MiddleSchool,
        SecondarySchool = MiddleSchool,
        HighSchool,
        SENIOR_MIDDLE_SCHOOL_BUILDING = HighSchool,
        CommonSchool,
        AccommodationAndMedicalTreatment,
        OldAgeCare,
        老年人照料设施 = OldAgeCare,
        Hotel,
        EntertainmentCinemaRecreationalAmusementLocations,
        ExhibitionBuildings,
        N3,
        N8,
        N9,
        R81,
        R82,
        R85,
        R86,
    }

    /// <summary>The building's fire-resistance rating (耐火等级).</summary>
    [Description("耐火等级")]
    public enum FireResistantLevel
    {
        NoSpecified,
        Unknown = NoSpecified,
        [Description("一级")]
        One,
        one = One,
        [Description("二级")]
        Two,
        two = Two,
        Level2 = Two,
        LevelTwo = Two,
        Secondary = Two,
        [Description("三级")]
        Three,
        three = Three,
        [Description("四级")]
        Four,
        four = Four,
    }

    /// <summary>A door's fire-proof class (防火门等级); none: not known or not required.</summary>
    public enum FireProofLevel
    {
        [Description("无")]
        none,
        None = none,
        unspecified = none,
        无 = none,
        无要求 = none,
        [Description("甲级")]
        FirstLevel,
        Class1 = FirstLevel,
        甲 = FirstLevel,
        [Description("乙级")]
        B,
        Class2 = B,
        second = B,
        LEVEL_B_FIRE_RESISTANCE = B,
        乙 = B,
        乙级 = B,
        [Description("非防火门")]
        NonFirepro,
    }

    /// <summary>The fire-proof levels under the platform's older name.</summary>
    public static class EnumFireProofLevel
    {
        public const FireProofLevel NonFirepro = FireProofLevel.NonFirepro;
    }

    /// <summary>A material's reaction to fire (燃烧性能).</summary>
    public enum CombustionPerformance
    {
        [Description("未知")]
        none,
        [Description("不燃")]
        A,
        NonCombustible = A,
        [Description("难燃")]
        Tenacity,
    }

    /// <summary>Door kinds; the ones up to SCREENDOOR hinder evacuation.</summary>
    public enum DoorCategory
    {
        NDEF,
        [Description("卷帘门")]
        RollerShutterDoor,
        [Description("大玻璃门")]
        SCREENDOOR,
        [Description("平开门")]
        Swing,
        [Description("分隔门")]
        Division,
        [Description("百叶门")]
        Shutter,
    }

    public enum WindowType
    {
        Normal,
        [Description("百叶窗")]
        BladeWindow,
    }

    /// <summary>Kinds of buildings a clause applies to.</summary>
    public enum ApplicableKind
    {
        Residence,
    }
}
