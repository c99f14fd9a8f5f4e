/*
 * Pairs a display name with fill and border brushes; its plain auto-properties raise no change
 * notifications.
 */
using System.Windows.Media;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models
{
    public class AccentColorData
    {
        public Brush BorderColorBrush { get; set; }

        public Brush ColorBrush { get; set; }

        public string Name { get; set; }
    }
}
