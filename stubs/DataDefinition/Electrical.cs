// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): electrical and
// communication devices, as the model file carries them.
namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>
    /// Electrical and communication devices held as plain settable properties: a kind enum on each,
    /// and for some a power, duration, host or room id, with no behaviour of their own.
    /// </summary>
    public class Lighting : GraphicElement
    {
        public LightingType LightingType { get; set; }

        public double EmergencyPowerSupplyTime { get; set; }

        public long? HostId { get; set; }

        public long? RoomId { get; set; }
    }

    public class StreetLamp : GraphicElement
    {
    }

    public class Socket : GraphicElement
    {
        public ProngType ProngType { get; set; }

        public UsedDeviceType UsedDeviceType { get; set; }

        public bool IsSafetySocket { get; set; }

        public bool IsSplashProofSocket { get; set; }

        public long? RoomId { get; set; }
    }

    public class Switch : HostedElement
    {
        public SwitchType SwitchType { get; set; }
    }

    public class Broadcast : HostedElement
    {
        public BroadcastType BroadcastType { get; set; }

        public DeviceErectionType DeviceErectionType { get; set; }

        public double Power { get; set; }
    }

    public class Telephone : HostedElement
    {
        public TelephoneType TelephoneType { get; set; }
    }

    public class Monitor : HostedElement
    {
        public MonitorType MonitorType { get; set; }
    }

    public class ElectricDistributionBoard : GraphicElement
    {
        public ElectricDistributionBoardType ElectricDistributionBoardType { get; set; }

        public string ProtectionClass { get; set; }

        public long? RoomId { get; set; }
    }

    public class Transformer : GraphicElement
    {
        public TransformerType TransformerType { get; set; }
    }
}
