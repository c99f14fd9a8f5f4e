using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LanviTia.Gen7.Swimming.Common;
using FirmwareUpdateTypes = LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Converters
{
    /// <summary>
    /// Used for the UpdateApp cards to determine when to make visible.
    /// On Top of the default settings we need to hide certain widgets when supported firmware needs to be updated.
    /// </summary>
    public class UpdateVisibilityConverter : IValueConverter
    {
        public bool IsReversed { get; set; }
        public bool UseHidden { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FirmwareUpdateTypes.FirmwareUpdateStatus)
            {
                var status = (FirmwareUpdateTypes.FirmwareUpdateStatus)value;
                switch (status)
                {
                    // These statuses are hidden normally and visible when reversed.
                    case FirmwareUpdateTypes.FirmwareUpdateStatus.OutDated:
                    case FirmwareUpdateTypes.FirmwareUpdateStatus.OutDatedWithRampFailures:
                    case FirmwareUpdateTypes.FirmwareUpdateStatus.UnableToUpdateForUnknownReason:
                    case FirmwareUpdateTypes.FirmwareUpdateStatus.VersionConflict:
                        // UseHidden keeps the card's layout space, and Collapsed frees it.
                        return IsReversed ? Visibility.Visible : (UseHidden ? Visibility.Hidden : Visibility.Collapsed);
                }
            }
            // Any other status, or a value that is not a FirmwareUpdateStatus, is visible normally
            // and hidden when reversed.
            return IsReversed ? (UseHidden ? Visibility.Hidden : Visibility.Collapsed) : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes the parameter back only for a non-null value other than false, so an
            // unchecked control leaves the source untouched.
            return value == null || value.Equals(false) ? Binding.DoNothing : parameter;
        }
    }
}
