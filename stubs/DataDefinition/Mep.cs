// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): pipes, ducts, their
// fittings and the plumbing and HVAC equipment, as the model file carries them.
using System;
using System.Collections.Generic;

namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>A run of pipe, duct, cable tray or conduit between two connected elements.</summary>
    public class DistributionFlowElement : GraphicElement
    {
        /// <summary>Id of the element at the start, if any.</summary>
        public long? FromId { get; set; }

        /// <summary>Id of the element at the end, if any.</summary>
        public long? ToId { get; set; }

        public long? MepSystemId { get; set; }

        public MEPSystemType MepSystemType { get; set; }

        /// <summary>True when either end of this run is the other object, or its run ends at this one.</summary>
        public bool ConnectTo(IDBObject other)
        {
            if (other == null)
            {
                return false;
            }
            if (FromId == other.Id || ToId == other.Id)
            {
                return true;
            }
            return other is DistributionFlowElement run && (run.FromId == Id || run.ToId == Id);
        }
    }

    /// <summary>A fitting joining runs (elbow, tee, cross, ...).</summary>
    public class FlowFittingElement : GraphicElement
    {
        /// <summary>Ids of the elements joined at this fitting.</summary>
        public List<long> ConnectedIds { get; set; } = new List<long>();

        public long? MepSystemId { get; set; }

        public MEPSystemType MepSystemType { get; set; }

        public List<long> GetConnectedIds()
        {
            return new List<long>(ConnectedIds ?? new List<long>());
        }
    }

    public class WaterPipe : DistributionFlowElement
    {
        public int ActualOuterDiameter { get; set; }

        public double NorminalDiameter { get; set; }

        public bool AntiBug { get; set; }

        public bool GravityDrainageSystem { get; set; }

        public double RainfallDuration { get; set; }

        /// <summary>True when only one end is connected.</summary>
        public bool IsEndWaterPipe()
        {
            return FromId.HasValue != ToId.HasValue;
        }

        /// <summary>True when both ends lie at the same height.</summary>
        public bool IsHorizontalPipe()
        {
            var points = ToLocationPoints(StrLocation);
            return points.Count >= 2 && Math.Abs(points[0].Z - points[1].Z) < 1e-6;
        }
    }

    public class AirDuct : DistributionFlowElement
    {
        public double Width { get; set; }

        public double? FireResistanceRating { get; set; }
    }

    public class GasPipe : DistributionFlowElement
    {
        public MaterialType MaterialType { get; set; }
    }

    public class CableTray : DistributionFlowElement
    {
        public CableTrayType CableTrayType { get; set; }

        public double Width { get; set; }
    }

    public class Conduit : DistributionFlowElement
    {
    }

    public class PipeFitting : FlowFittingElement
    {
        public PipeFittingType FittingType { get; set; }

        public PipeFittingConnectModel ConnectModel { get; set; }
    }

    public class DuctFitting : FlowFittingElement
    {
        public DuctFittingType FittingType { get; set; }
    }

    public class CableTrayFitting : FlowFittingElement
    {
        public CableTrayFittingType FittingType { get; set; }
    }

    public class ConduitFitting : FlowFittingElement
    {
        public ConduitFittingType FittingType { get; set; }

        public bool IsJunctionBox { get; set; }
    }

    /// <summary>A pipe or duct system; its elements refer to it by MepSystemId.</summary>
    public class MepSystem : NonGraphicElement
    {
        public string Name { get; set; }
    }

    public class Pump : GraphicElement
    {
        public PumpType PumpType { get; set; }

        public double Flow { get; set; }

        public double Head { get; set; }

        public double Power { get; set; }

        public long? RoomId { get; set; }
    }

    public class PumpFoundation : GraphicElement
    {
    }

    public class Valve : GraphicElement
    {
        public ValveType ValveType { get; set; }

        public double Diameter { get; set; }

        public bool HasOpenTickMark { get; set; }

        public bool HasSelfLock { get; set; }
    }

    public class Damper : GraphicElement
    {
        public DamperType DamperType { get; set; }
    }

    public class Ventilator : GraphicElement
    {
        public VentilatorType VentilatorType { get; set; }

        public long? MepSystemId { get; set; }

        public long? RoomId { get; set; }
    }

    public class AirTerminal : GraphicComponent
    {
        public long? MepSystemId { get; set; }

        public MEPSystemType MepSystemType { get; set; }

        /// <summary>The direction the terminal faces, "(x,y,z)".</summary>
        public string FacingOrientation { get; set; }
    }

    public class Tank : GraphicElement
    {
    }

    public class SanitaryTerminal : GraphicElement
    {
        public SanitaryTerminalType SanitaryTerminalType { get; set; }

        public bool HasTrap { get; set; }

        public int WaterSealHeight { get; set; }

        /// <summary>Ids of the pipes and fittings joined to this terminal.</summary>
        public List<long> ConnectedIds { get; set; } = new List<long>();

        public IEnumerable<long> GetConnectedIds()
        {
            return new List<long>(ConnectedIds ?? new List<long>());
        }
    }

    public class FloorDrain : GraphicElement
    {
        public bool HasTrap { get; set; }

        public bool HasWaterSeal { get; set; }

        public int WaterSealHeight { get; set; }
    }

    public class Trap : GraphicElement
    {
        public int WaterSealHeight { get; set; }
    }

    public class Gutter : GraphicElement
    {
    }

    public class RoofDrain : GraphicElement
    {
        public double RainfallDuration { get; set; }
    }

    public class CollectingWell : GraphicElement
    {
        public double EffectiveVolume { get; set; }
    }

    public class WaterFlowMeter : GraphicElement
    {
    }

    public class PressureMeter : GraphicElement
    {
    }

    public class WashingMachine : GraphicElement
    {
    }
}
