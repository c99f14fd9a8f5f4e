/*
 * Maps a governing body and a setting name, passed as the converter parameter, to a boolean, and
 * cannot convert back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Converters
{
    public class GoverningBodySettingsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var setting = parameter as string;
            // A value that is not a GoverningBody falls back to the enum's default value.
            var governingBody = (value as GoverningBody?).GetValueOrDefault();
            // The result is false only for AutomaticallyAdjustLaneMalfunction with
            // NasaGroupFitness or NasaAdaptive, so NasaAdaptive with any other setting gives true.
            return (setting == null || governingBody == GoverningBody.AquaticInternational) ||
                            (setting != "AutomaticallyAdjustLaneMalfunction" || !(governingBody == GoverningBody.NasaGroupFitness || governingBody == GoverningBody.NasaAdaptive));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
