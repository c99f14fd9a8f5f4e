using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>
    /// The window shown while the application starts: borderless and centred, with the product name and a busy
    /// bar unless the derived window's XAML gives its own content. AppBase closes it once the shell is shown.
    /// </summary>
    public class SplashScreenBase : Window
    {
        public SplashScreenBase()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            Topmost = true;
            Width = 420;
            Height = 160;

            var assembly = Assembly.GetEntryAssembly();
            var product = assembly?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly?.GetName().Name;
            Content = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(24),
                Children =
                {
                    new TextBlock { Text = product, FontSize = 22, HorizontalAlignment = HorizontalAlignment.Center },
                    new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(0, 16, 0, 0) }
                }
            };
        }
    }
}
