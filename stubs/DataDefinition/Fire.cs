// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): fire protection
// devices and the fire pool data, as the model file carries them.
using System.ComponentModel;

namespace FENBEVO.IDBModel.DataDefinition
{
    public class FireAlarm : HostedElement
    {
        public FireAlarmType FireAlarmType { get; set; }

        public bool CanVoicePrompt { get; set; }

        public bool HasVoiceSynchronizer { get; set; }
    }

    public class FireSensor : GraphicElement
    {
        public SensorDetectionType SensorDetectionType { get; set; }

        public SensorDeviceType SensorDeviceType { get; set; }

        public long? HostId { get; set; }
    }

    public class FireController : HostedElement
    {
        public FireControllerType FireControllerType { get; set; }

        public CurrentType CurrentType { get; set; }

        public double OutputVoltage { get; set; }
    }

    public class FireExtinguisher : GraphicElement
    {
        public long? RoomId { get; set; }
    }

    [DisplayName("消火栓")]
    public class Hydrant : GraphicComponent
    {
        public bool IsTestHydrant { get; set; }

        public bool HasPressureGauge { get; set; }
    }

    public class Sprinkler : GraphicElement
    {
    }

    public class FirePumpAdapter : GraphicElement
    {
        public long? MepSystemId { get; set; }
    }

    public class HighFireWaterTank : GraphicElement
    {
        public double EffectiveVolume { get; set; }
    }

    public class EndTestDevice : GraphicElement
    {
    }

    public class SmokeScreen : GraphicElement
    {
    }

    public class FireSuppressionGasoloid : GraphicElement
    {
        public double? DuringOfSpraying { get; set; }

        public double VentTemperature { get; set; }
    }

    public class FireSuppressionHeptalfluoropropane : GraphicElement
    {
        public double? DesignGushTime { get; set; }
    }

    /// <summary>Extension data of an outdoor fire pool room.</summary>
    public class FirePoolInfo
    {
        public double EffectiveWaterDepth { get; set; }

        public double HydrantDesignFlow { get; set; }

        public double HydrantFireDuration { get; set; }

        public double ReplenishmentTime { get; set; }
    }

    /// <summary>Extension data of an indoor fire pool room.</summary>
    public class IndoorFirePoolInfo
    {
        public double EffectiveWaterDepth { get; set; }

        public double HydrantDesignFlow { get; set; }

        public double HydrantFireDuration { get; set; }

        public double SprinklerDesignFlow { get; set; }

        public double SprinklerFireDuration { get; set; }

        public double FoamFireDuration { get; set; }
    }
}
