// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the building's
// architectural and structural elements (doors, windows, walls, slabs, stairs, railings, ...), as
// the model file carries them. Lengths are in millimetres, fire resistance in seconds.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBModel.DataDefinition
{
    public class Door : RoomSideGraphicElement
    {
        public long HostId { get; set; }

        public DoorCategory DoorCategory { get; set; }

        public FireProofLevel FireProofLevel { get; set; }

        public double Width { get; set; }

        /// <summary>Clear width of the opening.</summary>
        public double OpeningWidth { get; set; }

        public double Area { get; set; }

        /// <summary>Height of the door's bottom above the floor (a threshold).</summary>
        public double BottomHeight { get; set; }

        public bool HasThreshold { get; set; }

        /// <summary>The direction the door faces: "(x,y,z)".</summary>
        public string FacingOrientation { get; set; }

        /// <summary>Whether the door is a fire door at least as strong as the required level.</summary>
        public bool CheckFireProofLevel(FireProofLevel required)
        {
            return FireProofLevel != FireProofLevel.none && FireProofLevel <= required;
        }
    }

    public class Window : RoomSideGraphicElement
    {
        public long HostId { get; set; }

        public WindowType WindowType { get; set; }

        public double Width { get; set; }

        public double Area { get; set; }
    }

    public class Wall : GraphicComponent
    {
        public double Thickness { get; set; }

        public double Height { get; set; }

        public bool IsFireWall { get; set; }

        public double? FireResistanceRating { get; set; }

        public CombustionPerformance CombustionPerformance { get; set; }

        /// <summary>Heights of the wall's dados: "[h1,h2,...]".</summary>
        public string DadoHeights { get; set; }
    }

    /// <summary>A hole in a wall or slab.</summary>
    public class Opening : HostedElement
    {
    }

    public class CurtainWall : ComplexElement
    {
    }

    public class Slab : GraphicComponent
    {
        public double Thickness { get; set; }

        public bool IsPrestressed { get; set; }

        public double? FireResistanceRating { get; set; }
    }

    public class Ceiling : GraphicElement
    {
    }

    [DisplayName("屋顶")]
    public class Roof : GraphicComponent
    {
        public double? FireResistanceRating { get; set; }
    }

    public class Beam : GraphicElement
    {
    }

    public class Column : GraphicElement
    {
    }

    [DisplayName("楼梯")]
    public class Stair : GraphicElement
    {
        public bool IsShell { get; set; }

        public bool IsEvacuation { get; set; }

        public int StairHeight { get; set; }

        public double LeftCarriage { get; set; }

        public double RightCarriage { get; set; }
    }

    /// <summary>A flight of steps of a stair (its host).</summary>
    public class Step : HostedElement
    {
        [DisplayName("踏步级数")]
        public int TreadNumber { get; set; }

        [DisplayName("踏步深度")]
        [Parameter(ParameterType.Length)]
        public double TreadDepth { get; set; }

        public double TreadHeight { get; set; }

        /// <summary>Clear width of the flight.</summary>
        public double? TrdClearance { get; set; }

        public double RiserThickness { get; set; }

        public double? FireResistanceRating { get; set; }

        public CombustionPerformance CombustionPerformance { get; set; }
    }

    /// <summary>A landing of a stair (its host).</summary>
    [DisplayName("平台")]
    public class Platform : HostedElement
    {
        public double? FireResistanceRating { get; set; }

        public CombustionPerformance CombustionPerformance { get; set; }

        /// <summary>The landing's stair among <paramref name="stairs"/>.</summary>
        public Stair GetStair(List<Stair> stairs)
        {
            return HostId.HasValue ? stairs.FirstOrDefault(s => s.Id == HostId.Value) : null;
        }
    }

    public class Railing : HostedElement
    {
        public double HandrailHeight { get; set; }

        public double HandrailProjection { get; set; }

        /// <summary>Clear distance between the vertical bars.</summary>
        public double? DistofVerticalBars { get; set; }

        public double PlacementOffset { get; set; }

        /// <summary>The railing's path: JSON text of loops of curves.</summary>
        public string PathLoops { get; set; }
    }

    public class Handrail : HostedElement
    {
    }

    public class Ramp : GraphicElement
    {
        public bool IsShell { get; set; }

        public double Height { get; set; }

        /// <summary>Rise over run.</summary>
        public double Slope { get; set; }
    }

    public class Elevator : GraphicElement
    {
        public double CageLength { get; set; }

        public double CageWidth { get; set; }

        /// <summary>The elevator's shaft room.</summary>
        public long? RoomId { get; set; }
    }
}
