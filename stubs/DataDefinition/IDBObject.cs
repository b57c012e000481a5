// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the building model's
// objects, as the model file carries them, and the building-wide records.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>Anything a rule can be evaluated on.</summary>
    public class UnifiedObject
    {
    }

    /// <summary>Base of every object of the building model.</summary>
    public class IDBObject : UnifiedObject
    {
        public long Id { get; set; }

        public string Guid { get; set; }

        public string UserLabel { get; set; }

        /// <summary>The id under which the platform shows the object: its Id as text.</summary>
        public string GetComponentId()
        {
            return Id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The id of the object in the viewer: its Guid, else its component id.</summary>
        public string GetViewableId()
        {
            return string.IsNullOrEmpty(Guid) ? GetComponentId() : Guid;
        }

        public virtual string GetDisplayName()
        {
            return UserLabel;
        }
    }

    /// <summary>An object of the model with a label of its own.</summary>
    public class IDBRoot : IDBObject
    {
    }

    /// <summary>Where the model comes from.</summary>
    public class IDBInformation : NonGraphicElement
    {
        public string SoftwareName { get; set; }

        /// <summary>The version of the model format, e.g. "1.0.16.0".</summary>
        public string IDBVersionNo { get; set; }

        /// <summary>The unit of the model's coordinates and lengths.</summary>
        public LengthCategory VerticesUnitType { get; set; }

        /// <summary>The model's own default units: the length unit its VerticesUnitType names.</summary>
        public List<MeasureUnit> GetDefaultMeasureUnits()
        {
            var units = new List<MeasureUnit>();
            var length = MeasureUnitFactory.GetUnit(VerticesUnitType);
            if (length != null)
            {
                units.Add(length);
            }
            return units;
        }
    }

    /// <summary>Project-wide settings.</summary>
    public class Projects : NonGraphicElement
    {
        /// <summary>Whether the evacuation is one-directional.</summary>
        public bool Direction { get; set; }
    }

    /// <summary>The building's data: category, height, storeys, fire rating.</summary>
    [DisplayName("建筑单体")]
    public class BuildingInformation : NonGraphicElement
    {
        public string BuildingName { get; set; }

        public BuildingCategory BuildingCategory { get; set; }

        public string MajorCategory { get; set; }

        public MainFunctionCategory? MainFunctionCategory { get; set; }

        public SubFunctionCategory? SubFunctionCategory { get; set; }

        public OccupancyCategory OccupancyCategory { get; set; }

        public CivilBuildingCategory CivilRating { get; set; }

        public int CivilLevel { get; set; }

        [DisplayName("耐火等级")]
        public FireResistantLevel OvergroundFireRating { get; set; }

        public bool IsImportantPublicBuilding { get; set; }

        /// <summary>Height in metres.</summary>
        [DisplayName("建筑高度")]
        [Parameter(ParameterType.Length, "m")]
        public double BuildingHeight { get; set; }

        /// <summary>Height of the roof in metres.</summary>
        public double RoofHeight { get; set; }

        /// <summary>Height of the underground part in metres.</summary>
        public double? UndergroundHeight { get; set; }

        public int GroundElevation { get; set; }

        public long OverallStoreys { get; set; }

        public long OvergroundFloor { get; set; }

        public long? UndergroundFloor { get; set; }

        public int? TotalArea { get; set; }

        public AreaUnit AreaUnit { get; set; }

        public long? LandBlockId { get; set; }

        public string BoundaryLoops { get; set; }

        /// <summary>The automatic fire-fighting systems the building has.</summary>
        public List<AutoFireDistinguishSystem> AutoFireDistinguishSystems { get; set; } = new List<AutoFireDistinguishSystem>();

        public bool HasSomeAutoFireDistinguishSys(AutoFireDistinguishSystem system)
        {
            return AutoFireDistinguishSystems.Contains(system);
        }

        public override string GetDisplayName()
        {
            return BuildingName ?? UserLabel;
        }
    }

    /// <summary>The building information the platform hands out as the default one.</summary>
    public class BuildingInfo : BuildingInformation
    {
    }
}
