// Replacement for the unserved MahApps.Metro library: a themed window that can hold flyouts over its content.
using System.Windows;
using ControlzEx.Theming;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(
            nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        /// <summary>
        /// The window's brushes come from the application's theme, so an application that has none
        /// yet gets the default one (Light.Blue).
        /// </summary>
        public MetroWindow()
        {
            var application = Application.Current;
            if (application != null && application.Dispatcher.CheckAccess() && ThemeManager.Current.DetectTheme(application) == null)
            {
                ThemeManager.Current.ChangeTheme(application, $"{ThemeManager.BaseColorLight}.Blue");
            }
        }

        /// <summary>The flyouts shown above the window's content.</summary>
        public FlyoutsControl Flyouts
        {
            get => (FlyoutsControl)GetValue(FlyoutsProperty);
            set => SetValue(FlyoutsProperty, value);
        }
    }
}
