// Replacement for the unserved NetSparkleUpdater.UI.WPF library: the updater's user interface as plain WPF message boxes.
using System.Windows;
using System.Windows.Media;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.UI.WPF
{
    public class UIFactory : IUIFactory
    {
        private const string Caption = "Software Update";

        /// <summary>The application's icon is accepted for the callers' sake; a message box cannot show it.</summary>
        public UIFactory(ImageSource applicationIcon)
        {
        }

        public bool HideSkipButton { get; set; }

        /// <summary>Yes installs (opens the download), No asks again later, Cancel (if shown) skips this version.</summary>
        public UpdateAvailableResult ShowUpdateAvailable(AppCastItem update, Version installedVersion)
        {
            var text = $"Version {update.Version} is available; you have version {installedVersion}." +
                       $"{Environment.NewLine}{Environment.NewLine}Download it now?";
            if (!HideSkipButton)
            {
                text += $"{Environment.NewLine}(Cancel skips this version.)";
            }

            var answer = Show(text, HideSkipButton ? MessageBoxButton.YesNo : MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
            return answer switch
            {
                MessageBoxResult.Yes => UpdateAvailableResult.InstallUpdate,
                MessageBoxResult.Cancel => UpdateAvailableResult.SkipUpdate,
                _ => UpdateAvailableResult.RemindMeLater
            };
        }

        public void ShowVersionIsUpToDate()
        {
            Show("You have the latest version.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowCannotDownloadAppcast(string appcastUrl)
        {
            Show($"Could not check for updates at {appcastUrl}.", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private static MessageBoxResult Show(string text, MessageBoxButton buttons, MessageBoxImage image)
        {
            var owner = Application.Current?.MainWindow;
            return owner is { IsVisible: true }
                ? MessageBox.Show(owner, text, Caption, buttons, image)
                : MessageBox.Show(text, Caption, buttons, image);
        }
    }
}
