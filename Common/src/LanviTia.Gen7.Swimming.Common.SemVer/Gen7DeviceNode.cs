using System.Text.Json.Serialization;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.Common.SemVer
{
    /// <summary>A device found on the timer's buses, with its firmware version.</summary>
    [JsonPolymorphic]
    [JsonDerivedType(typeof(Gen7DeviceNode), "node")]
    [JsonDerivedType(typeof(Gen7DeviceNodeSerialHarness), "serialHarness")]
    [JsonDerivedType(typeof(Gen7DeviceNodeSerialConnect), "serialConnect")]
    [JsonDerivedType(typeof(Gen7DeviceNodeFirmwareUpdate), "firmwareUpdate")]
    public class Gen7DeviceNode : ModelBase
    {
        private Version _firmwareVersion;
        private string _firmwareSemanticVersion;

        public int DeviceId { get; set; }

        public int Bus { get; set; }

        /// <summary>Address on the bus (null for devices that have none, such as the timer itself).</summary>
        public int? Address { get; set; }

        public ProductTypeGen7 ProductType { get; set; }

        public Version FirmwareVersion { get => _firmwareVersion; set => SetProperty(ref _firmwareVersion, value); }

        /// <summary>Full version text, e.g. "2.4.1-beta.2".</summary>
        public string FirmwareSemanticVersion { get => _firmwareSemanticVersion; set => SetProperty(ref _firmwareSemanticVersion, value); }

        /// <summary>Pool end the device serves.</summary>
        public TimingEventEnd End { get; set; }

        public bool IsBackup { get; set; }

        /// <summary>Whether the device's lane or start plug is plugged in.</summary>
        public bool IsPlugConnected { get; set; }

        /// <summary>Lane the device serves (lane devices).</summary>
        public int LaneNumber { get; set; }

        /// <summary>The product whose firmware the device runs: variants (backup, wireless, start node) share their base product's.</summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ProductTypeGen7 ProductGroup => ProductType switch
        {
            ProductTypeGen7.LaneReceiverBackup or ProductTypeGen7.LaneReceiverWifi or ProductTypeGen7.LaneReceiverBackupWifi => ProductTypeGen7.LaneReceiver,
            ProductTypeGen7.LaneReceiverBackupAce => ProductTypeGen7.LaneReceiverAce,
            ProductTypeGen7.WallReceiverBackup => ProductTypeGen7.WallReceiver,
            ProductTypeGen7.WallReceiverBackupAce => ProductTypeGen7.WallReceiverAce,
            ProductTypeGen7.WallBackup => ProductTypeGen7.Wall,
            ProductTypeGen7.WallBackupAce => ProductTypeGen7.WallAce,
            ProductTypeGen7.InterfaceHarnessTouchWifi => ProductTypeGen7.InterfaceHarnessTouch,
            ProductTypeGen7.InterfaceHarnessBuzzerWifi => ProductTypeGen7.InterfaceHarnessBuzzer,
            ProductTypeGen7.PcInterfaceBackup => ProductTypeGen7.PcInterface,
            ProductTypeGen7.LanviTiaGen7TouchWallStartNode => ProductTypeGen7.LanviTiaGen7TouchpadNode,
            _ => ProductType
        };
    }
}
