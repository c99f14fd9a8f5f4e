/*
 * Turns a firmware-update device node into a one-line display label whose layout depends on the
 * node's product type. For hubs, voltage meters, receivers, harnesses and walls the label starts
 * with the bracketed node address. Most of those labels then give a product name from an
 * EnumToString helper shared by every instance. Receivers and walls add plug or hub state, and
 * interface harnesses show end, primary or backup role and lane range. Conversion runs one way
 * only.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.Models;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Converters
{
    public class Gen7DeviceNodeConverter : IValueConverter
    {
        /// <summary>
        /// Built once in the static constructor and used by every converter instance and every
        /// call.
        /// </summary>
        private static readonly EnumToString _enumToString;

        static Gen7DeviceNodeConverter()
        {
            _enumToString = new EnumToString();
        }

        [ExcludeFromCodeCoverage]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a Gen7DeviceNodeFirmwareUpdate, including null, yields an empty
            // string rather than an exception.
            if (!(value is Gen7DeviceNodeFirmwareUpdate node))
            {
                return string.Empty;
            }

            var productName = _enumToString.GetString(node.ProductType, false);
            // A product type without a case here falls to the default branch.
            switch (node.ProductType)
            {
                    case ProductTypeGen7.Hub10:
                    case ProductTypeGen7.VoltageMeter:
                        // X2 pads the address to two uppercase hex digits, so address 10 shows as
                        // [0A] and 255 as [FF].
                        return $"[{node.Address:X2}]: {productName}";
                    case ProductTypeGen7.WallReceiver:
                    case ProductTypeGen7.WallReceiverBackup:
                    case ProductTypeGen7.LaneReceiver:
                    case ProductTypeGen7.LaneReceiverBackup:
                    case ProductTypeGen7.LaneReceiverWifi:
                    case ProductTypeGen7.LaneReceiverBackupWifi:
                        // Only a value equal to true reads Connected; any other value shows
                        // Disconnected.
                        return $"[{node.Address:X2}]: {productName} - Plug: {(node.IsPlugConnected == true ? "Connected" : "Disconnected")}";
                    case ProductTypeGen7.InterfaceHarnessTouch:
                    case ProductTypeGen7.InterfaceHarnessBuzzer:
                    case ProductTypeGen7.InterfaceHarnessTouchWifi:
                    case ProductTypeGen7.InterfaceHarnessBuzzerWifi:
                        var startLane = node.StartingLaneNumber;
                        // The range is inclusive: StartingLaneNumber 3 with LaneCount 4 gives 3 +
                        // 4 - 1 = 6, shown as Lanes 3 - 6, and a LaneCount of 1 gives 3 - 3.
                        var endLane = node.LaneCount + startLane - 1;
                        // Harness labels use the node's End and backup flag instead of
                        // productName; IsBackup shows Backup only when it equals true.
                        return $"[{node.Address:X2}]: {node.End} End {(node.IsBackup == true ? "Backup" : "Primary")} Harness Lanes {startLane} - {endLane}";

                    case ProductTypeGen7.Wall:
                    case ProductTypeGen7.WallBackup:
                        return $"[{node.Address:X2}]: {productName} Lane {node.LaneNumber}: Hub: {(node.IsPlugConnected == true ? "Connected" : "Disconnected")}";

                // These two types, like the group below, show only the product name with no
                // address prefix.
                case ProductTypeGen7.OfficialsLine:
                case ProductTypeGen7.IndependentJudge:
                    return productName;

                case ProductTypeGen7.LaneReceiverAce:
                case ProductTypeGen7.LaneReceiverBackupAce:
                case ProductTypeGen7.InterfaceHarnessAce:
                case ProductTypeGen7.InterfaceHarnessBuzzerAce:
                case ProductTypeGen7.WallAce:
                case ProductTypeGen7.WallBackupAce:
                case ProductTypeGen7.WallReceiverAce:
                case ProductTypeGen7.WallReceiverBackupAce:
                case ProductTypeGen7.Hub10Ace:
                case ProductTypeGen7.VoltageMeterAce:
                case ProductTypeGen7.HubCloudCore500:
                case ProductTypeGen7.PcInterface:
                case ProductTypeGen7.PcInterfaceBackup:
                    return productName;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns UnsetValue, so a two-way binding pushes nothing back to its source.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            DependencyProperty.UnsetValue;
    }
}
