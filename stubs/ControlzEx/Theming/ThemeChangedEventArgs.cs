// Replacement for the unserved ControlzEx library: what a theme change reports.
namespace ControlzEx.Theming
{
    public class ThemeChangedEventArgs : EventArgs
    {
    }
}
