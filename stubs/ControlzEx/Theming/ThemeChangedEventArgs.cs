// Replacement for the unserved ControlzEx library: what a theme change reports.
namespace ControlzEx.Theming
{
    public class ThemeChangedEventArgs : EventArgs
    {
        public ThemeChangedEventArgs(Theme oldTheme, Theme newTheme)
        {
            OldTheme = oldTheme;
            NewTheme = newTheme;
        }

        public Theme OldTheme { get; }

        public Theme NewTheme { get; }
    }
}
