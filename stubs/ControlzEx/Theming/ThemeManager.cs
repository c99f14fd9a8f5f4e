// Replacement for the unserved ControlzEx library: keeps, detects and changes an application's theme.
using System.Windows;
using System.Windows.Media;

namespace ControlzEx.Theming
{
    /// <summary>
    /// An application's theme is the theme whose resource dictionary is merged into
    /// Application.Resources; changing it swaps that dictionary and raises ThemeChanged.
    /// </summary>
    public class ThemeManager
    {
        public const string BaseColorLight = "Light";
        public const string BaseColorDark = "Dark";

        private static readonly Lazy<ThemeManager> current = new(() => new ThemeManager());

        private static readonly (string Name, Color Color)[] colorSchemes =
        {
            ("Amber", Color.FromRgb(0xF0, 0xA3, 0x0A)),
            ("Blue", Color.FromRgb(0x11, 0x7D, 0xD6)),
            ("Brown", Color.FromRgb(0x82, 0x5A, 0x2C)),
            ("Cobalt", Color.FromRgb(0x00, 0x50, 0xEF)),
            ("Crimson", Color.FromRgb(0xA2, 0x00, 0x25)),
            ("Cyan", Color.FromRgb(0x1B, 0xA1, 0xE2)),
            ("Emerald", Color.FromRgb(0x00, 0x8A, 0x00)),
            ("Green", Color.FromRgb(0x60, 0xA9, 0x17)),
            ("Indigo", Color.FromRgb(0x6A, 0x00, 0xFF)),
            ("Lime", Color.FromRgb(0xA4, 0xC4, 0x00)),
            ("Magenta", Color.FromRgb(0xD8, 0x00, 0x73)),
            ("Mauve", Color.FromRgb(0x76, 0x60, 0x8A)),
            ("Olive", Color.FromRgb(0x6D, 0x87, 0x64)),
            ("Orange", Color.FromRgb(0xFA, 0x68, 0x00)),
            ("Pink", Color.FromRgb(0xF4, 0x72, 0xD0)),
            ("Purple", Color.FromRgb(0x65, 0x50, 0xB8)),
            ("Red", Color.FromRgb(0xE5, 0x14, 0x00)),
            ("Sienna", Color.FromRgb(0xA0, 0x52, 0x2D)),
            ("Steel", Color.FromRgb(0x64, 0x76, 0x87)),
            ("Taupe", Color.FromRgb(0x87, 0x79, 0x4E)),
            ("Teal", Color.FromRgb(0x00, 0xAB, 0xA9)),
            ("Violet", Color.FromRgb(0xAA, 0x00, 0xFF)),
            ("Yellow", Color.FromRgb(0xE3, 0xC8, 0x00))
        };

        private ThemeManager()
        {
            Themes = new[] { BaseColorLight, BaseColorDark }
                .SelectMany(baseColor => colorSchemes.Select(scheme => new Theme(baseColor, scheme.Name, scheme.Color)))
                .ToList();
        }

        public static ThemeManager Current => current.Value;

        /// <summary>Every theme: each base colour with each colour scheme.</summary>
        public List<Theme> Themes { get; }

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        /// <summary>The theme merged into the application's resources, or null if none is.</summary>
        public Theme DetectTheme(Application application)
        {
            if (application == null)
            {
                return null;
            }

            return application.Resources.MergedDictionaries
                .Select(dictionary => Themes.FirstOrDefault(theme => theme.Resources == dictionary))
                .LastOrDefault(theme => theme != null);
        }

        /// <summary>Applies the theme with this name (for example "Dark.Blue"); null if there is none.</summary>
        public Theme ChangeTheme(Application application, string themeName)
        {
            var theme = Themes.FirstOrDefault(t => string.Equals(t.Name, themeName, StringComparison.OrdinalIgnoreCase));
            return theme == null ? null : ChangeTheme(application, theme);
        }

        /// <summary>Keeps the colour scheme and switches to this base colour ("Light" or "Dark").</summary>
        public Theme ChangeThemeBaseColor(Application application, string baseColorScheme)
        {
            var theme = CurrentOrDefault(application);
            return ChangeTheme(application, $"{baseColorScheme}.{theme.ColorScheme}");
        }

        /// <summary>Keeps the base colour and switches to this colour scheme (for example "Blue").</summary>
        public Theme ChangeThemeColorScheme(Application application, string colorScheme)
        {
            var theme = CurrentOrDefault(application);
            return ChangeTheme(application, $"{theme.BaseColorScheme}.{colorScheme}");
        }

        private Theme ChangeTheme(Application application, Theme newTheme)
        {
            ArgumentNullException.ThrowIfNull(application);

            var oldTheme = DetectTheme(application);
            if (oldTheme == newTheme)
            {
                return newTheme;
            }

            var merged = application.Resources.MergedDictionaries;
            foreach (var dictionary in merged.Where(d => Themes.Any(t => t.Resources == d)).ToList())
            {
                merged.Remove(dictionary);
            }

            merged.Add(newTheme.Resources);
            ThemeChanged?.Invoke(this, new ThemeChangedEventArgs());
            return newTheme;
        }

        /// <summary>The application's theme; before any is applied, Light.Blue.</summary>
        private Theme CurrentOrDefault(Application application)
        {
            return DetectTheme(application) ?? Themes.First(t => t.Name == $"{BaseColorLight}.Blue");
        }
    }
}
