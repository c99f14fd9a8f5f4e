/*
 * Pairs a display text with a byte value, both settable after construction.
 */
namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class IntensityMap
    {
        public IntensityMap(string display, byte value)
        {
            Display = display;
            Value = value;
        }

        public string Display { get; set; }

        /// <summary>
        /// Its byte type limits the value to 0 through 255.
        /// </summary>
        public byte Value { get; set; }
    }
}
