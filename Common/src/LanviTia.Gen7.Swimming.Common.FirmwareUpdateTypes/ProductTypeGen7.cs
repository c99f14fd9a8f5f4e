/*
 * Enum listing each kind of Gen7 device, each member with a Description attribute holding its
 * display text; EnumDisplayer returns that text and falls back to the member name.
 */
using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes
{
    /// <summary>Kinds of Gen7 devices.</summary>
    public enum ProductTypeGen7
    {
        /// <summary>
        /// No explicit values are given, so members number from 0 in declaration order: Gen7Server
        /// is 0, PcInterface 1 and Gen7Transmitter 34. Inserting a member shifts every later
        /// number, so a number saved or sent earlier would then name a different member.
        /// </summary>
        [Description("Timer server")] Gen7Server,
        [Description("PC interface")] PcInterface,
        [Description("PC interface (backup)")] PcInterfaceBackup,
        [Description("Peripheral power controller")] Gen786IpmPeripheral,
        [Description("Hub 10")] Hub10,
        [Description("Hub 10 (ACE)")] Hub10Ace,
        [Description("Cloud core hub 500")] HubCloudCore500,
        [Description("Voltage meter")] VoltageMeter,
        [Description("Voltage meter (ACE)")] VoltageMeterAce,
        [Description("Lane receiver")] LaneReceiver,
        [Description("Lane receiver (backup)")] LaneReceiverBackup,
        [Description("Lane receiver (wireless)")] LaneReceiverWifi,
        [Description("Lane receiver (backup, wireless)")] LaneReceiverBackupWifi,
        [Description("Lane receiver (ACE)")] LaneReceiverAce,
        [Description("Lane receiver (backup, ACE)")] LaneReceiverBackupAce,
        [Description("Wall receiver")] WallReceiver,
        [Description("Wall receiver (backup)")] WallReceiverBackup,
        [Description("Wall receiver (ACE)")] WallReceiverAce,
        [Description("Wall receiver (backup, ACE)")] WallReceiverBackupAce,
        [Description("Wall")] Wall,
        [Description("Wall (backup)")] WallBackup,
        [Description("Wall (ACE)")] WallAce,
        [Description("Wall (backup, ACE)")] WallBackupAce,
        [Description("Interface harness, touch")] InterfaceHarnessTouch,
        [Description("Interface harness, touch (wireless)")] InterfaceHarnessTouchWifi,
        [Description("Interface harness, buzzer")] InterfaceHarnessBuzzer,
        [Description("Interface harness, buzzer (wireless)")] InterfaceHarnessBuzzerWifi,
        [Description("Interface harness (ACE)")] InterfaceHarnessAce,
        [Description("Interface harness, buzzer (ACE)")] InterfaceHarnessBuzzerAce,
        [Description("Touchpad start node")] LanviTiaGen7TouchpadNode,
        [Description("Touch wall start node")] LanviTiaGen7TouchWallStartNode,
        [Description("Officials line")] OfficialsLine,
        [Description("Independent judge")] IndependentJudge,
        /// <summary>
        /// Gen7Remote and Gen7Transmitter are the only members that
        /// Gen7DeviceNodeFirmwareUpdate.FwUpdateGroup puts in the Peripheral group when
        /// ProductGroup holds them; every other member falls to Timer.
        /// </summary>
        [Description("Remote")] Gen7Remote,
        [Description("Transmitter")] Gen7Transmitter
    }
}
