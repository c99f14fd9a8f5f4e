/*
 * Firmware update view model for one device, built by copying a Gen7DeviceNode and then adding the
 * latest available version, update status and packet progress. Every added property except
 * LaneCount, StartingLaneNumber, FwUpdateGroup and CancellationTokenSource is set through
 * SetProperty, like the other view models here. FwUpdateGroup is worked out on each read and, like
 * the token source, is left out of JSON.
 */
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.Common.SemVer;
using LanviTia.Gen7.Swimming.WpfCommon.Models;

namespace LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes
{
    /// <summary>A device in the firmware update list: the device, its latest available firmware and its update progress.</summary>
    public class Gen7DeviceNodeFirmwareUpdate : Gen7DeviceNode
    {
        private bool _isCancellable;
        private bool _isExpanded;
        private bool _isSelected;
        private string _latestSemanticVersion;
        private Version _latestVersion;
        private int _packetCount;
        private int _progress;
        private bool _updateAvailable;
        private FirmwareUpdateStatus _updateStatus;

        public Gen7DeviceNodeFirmwareUpdate()
        {
        }

        /// <summary>Copies the device's details (and a harness's lanes).</summary>
        public Gen7DeviceNodeFirmwareUpdate(Gen7DeviceNode node)
        {
            // Copies the node's values one at a time, so a property added to Gen7DeviceNode must
            // also be added here to carry over.
            DeviceId = node.DeviceId;
            Bus = node.Bus;
            Address = node.Address;
            ProductType = node.ProductType;
            FirmwareVersion = node.FirmwareVersion;
            FirmwareSemanticVersion = node.FirmwareSemanticVersion;
            End = node.End;
            IsBackup = node.IsBackup;
            IsPlugConnected = node.IsPlugConnected;
            LaneNumber = node.LaneNumber;
            // Only a serial harness has a lane count and a first lane; for any other node both
            // stay 0.
            if (node is Gen7DeviceNodeSerialHarness harness)
            {
                LaneCount = harness.LaneCount;
                StartingLaneNumber = harness.StartingLaneNumber;
            }
        }

        /// <summary>Lanes of a harness.</summary>
        public int LaneCount { get; set; }

        /// <summary>First lane of a harness.</summary>
        public int StartingLaneNumber { get; set; }

        /// <summary>Timer devices are updated together with the timer; peripherals (remotes, transmitters) on their own.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public FwUpdateGroup FwUpdateGroup =>
            ProductGroup is ProductTypeGen7.Gen7Remote or ProductTypeGen7.Gen7Transmitter ? FwUpdateGroup.Peripheral : FwUpdateGroup.Timer;

        public Version LatestVersion { get => _latestVersion; set => SetProperty(ref _latestVersion, value); }

        public string LatestSemanticVersion { get => _latestSemanticVersion; set => SetProperty(ref _latestSemanticVersion, value); }

        /// <summary>
        /// UpdateAvailable is set from outside; nothing here compares LatestVersion with
        /// FirmwareVersion.
        /// </summary>
        public bool UpdateAvailable { get => _updateAvailable; set => SetProperty(ref _updateAvailable, value); }

        public FirmwareUpdateStatus UpdateStatus { get => _updateStatus; set => SetProperty(ref _updateStatus, value); }

        /// <summary>Progress of the device's update, counted in packets (PacketCount when done).</summary>
        public int Progress { get => _progress; set => SetProperty(ref _progress, value); }

        /// <summary>
        /// Progress 512 with PacketCount 1024 means half the packets are through.
        /// </summary>
        public int PacketCount { get => _packetCount; set => SetProperty(ref _packetCount, value); }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

        /// <summary>
        /// IsCancellable is a flag kept apart from the token source: setting it neither creates nor
        /// cancels CancellationTokenSource.
        /// </summary>
        public bool IsCancellable { get => _isCancellable; set => SetProperty(ref _isCancellable, value); }

        /// <summary>
        /// Ignored by both System.Text.Json and Newtonsoft.Json and never set here, so a
        /// deserialized copy has it null; check for null before cancelling.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
}
