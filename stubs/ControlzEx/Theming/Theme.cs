// Replacement for the unserved ControlzEx library: a theme, i.e. a base colour (Light/Dark) with a colour scheme (accent).
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    public class Theme
    {
        public const string ThemeForegroundKey = "MahApps.Brushes.ThemeForeground";
        public const string ThemeBackgroundKey = "MahApps.Brushes.ThemeBackground";
        public const string AccentKey = "MahApps.Brushes.Accent";

        internal Theme(string baseColorScheme, string colorScheme, Color accent)
        {
            var dark = baseColorScheme == ThemeManager.BaseColorDark;
            BaseColorScheme = baseColorScheme;
            ColorScheme = colorScheme;
            Name = $"{baseColorScheme}.{colorScheme}";
            ShowcaseBrush = Frozen(new SolidColorBrush(accent));
            Resources = new ResourceDictionary
            {
                [ThemeForegroundKey] = dark ? Brushes.White : Brushes.Black,
                [ThemeBackgroundKey] = Frozen(new SolidColorBrush(dark ? Color.FromRgb(0x25, 0x25, 0x25) : Colors.White)),
                [AccentKey] = ShowcaseBrush
            };
        }

        /// <summary>For example "Dark.Blue".</summary>
        public string Name { get; }

        /// <summary>"Light" or "Dark".</summary>
        public string BaseColorScheme { get; }

        /// <summary>The accent's name, for example "Blue".</summary>
        public string ColorScheme { get; }

        /// <summary>The accent colour, to show the theme in a picker.</summary>
        public Brush ShowcaseBrush { get; }

        /// <summary>The brushes that applying the theme merges into the application's resources.</summary>
        public ResourceDictionary Resources { get; }

        private static Brush Frozen(Brush brush)
        {
            brush.Freeze();
            return brush;
        }
    }
}
