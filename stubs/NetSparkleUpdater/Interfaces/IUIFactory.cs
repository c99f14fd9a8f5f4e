// Replacement for the unserved NetSparkleUpdater library: the user interface the updater shows.
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Interfaces
{
    public interface IUIFactory
    {
        /// <summary>When set, the user cannot skip an offered version.</summary>
        bool HideSkipButton { get; set; }

        UpdateAvailableResult ShowUpdateAvailable(AppCastItem update, Version installedVersion);

        void ShowVersionIsUpToDate();

        void ShowCannotDownloadAppcast(string appcastUrl);
    }
}
