// Replacement for the unserved NetSparkleUpdater library: checks the app cast for a version newer than the running one.
using System.Diagnostics;
using System.Reflection;
using NetSparkleUpdater.Downloaders;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    /// <summary>
    /// A check downloads the app cast, reads its releases and compares the newest with the entry
    /// assembly's version; any failure (no network, bad app cast) gives CouldNotDetermine. An
    /// accepted update is opened in the user's browser; the stand-in installs nothing itself.
    /// </summary>
    public class SparkleUpdater : IDisposable
    {
        private static readonly TimeSpan checkFrequency = TimeSpan.FromHours(24);

        // Versions the user chose to skip, for the rest of this run of the program.
        private static readonly HashSet<string> skippedVersions = new();

        private readonly string _appCastUrl;
        private List<AppCastItem> _latestUpdates = new();
        private string _lastShownVersion;
        private bool _isShowingUpdateUI;
        private CancellationTokenSource _loopCancellation;
        private SynchronizationContext _uiContext;

        public SparkleUpdater(string appCastUrl, ISignatureVerifier signatureVerifier)
        {
            _appCastUrl = appCastUrl;
        }

        /// <summary>Raised when the updater needs the application closed to install; the stand-in installs nothing.</summary>
        public event Action CloseApplication;

        public IUIFactory UIFactory { get; set; }

        public IAppCastDataDownloader AppCastDataDownloader { get; set; } = new WebRequestAppCastDataDownloader();

        public WebFileDownloader UpdateDownloader { get; set; } = new WebFileDownloader();

        /// <summary>Checks without showing anything.</summary>
        public Task<UpdateInfo> CheckForUpdatesQuietly(bool ignoreSkippedVersions = false)
        {
            return CheckForUpdates(ignoreSkippedVersions);
        }

        /// <summary>Checks and shows the outcome: the update offer, "up to date", or that the check failed.</summary>
        public async Task<UpdateInfo> CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false)
        {
            var info = await CheckForUpdates(ignoreSkippedVersions);
            switch (info.Status)
            {
                case UpdateStatus.UpdateAvailable:
                case UpdateStatus.UserSkipped:
                    ShowUpdateNeededUI(false);
                    break;
                case UpdateStatus.UpdateNotAvailable:
                    UIFactory?.ShowVersionIsUpToDate();
                    break;
                case UpdateStatus.CouldNotDetermine:
                    UIFactory?.ShowCannotDownloadAppcast(_appCastUrl);
                    break;
            }

            return info;
        }

        /// <summary>
        /// Offers the newest release found by the last check, unless the offer is already open.
        /// Install opens its download link in the browser; Skip keeps it from being offered again in this run.
        /// </summary>
        public void ShowUpdateNeededUI(bool isUpdateAlreadyDownloaded = false)
        {
            var update = _latestUpdates.FirstOrDefault();
            if (update == null || UIFactory == null || _isShowingUpdateUI)
            {
                return;
            }

            _isShowingUpdateUI = true;
            _lastShownVersion = update.Version;
            try
            {
                switch (UIFactory.ShowUpdateAvailable(update, InstalledVersion))
                {
                    case UpdateAvailableResult.InstallUpdate:
                        if (Uri.TryCreate(update.DownloadLink, UriKind.Absolute, out var link) &&
                            (link.Scheme == Uri.UriSchemeHttps || link.Scheme == Uri.UriSchemeHttp))
                        {
                            Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true });
                        }

                        break;
                    case UpdateAvailableResult.SkipUpdate:
                        lock (skippedVersions)
                        {
                            skippedVersions.Add(update.Version);
                        }

                        break;
                }
            }
            finally
            {
                _isShowingUpdateUI = false;
            }
        }

        /// <summary>
        /// Checks in the background every 24 hours (first at once if asked) and offers a newly found
        /// release on the calling thread's context, once per version. Dispose stops it.
        /// </summary>
        public void StartLoop(bool doInitialCheck)
        {
            StopLoop();
            _uiContext = SynchronizationContext.Current;
            _loopCancellation = new CancellationTokenSource();
            _ = RunLoopAsync(doInitialCheck, _loopCancellation.Token);
        }

        public void Dispose()
        {
            StopLoop();
            GC.SuppressFinalize(this);
        }

        private static Version InstalledVersion =>
            AppCastReader.Normalize(Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0));

        private async Task<UpdateInfo> CheckForUpdates(bool ignoreSkippedVersions)
        {
            List<(AppCastItem Item, Version Version)> releases;
            try
            {
                var appCast = await AppCastDataDownloader.DownloadAndGetAppCastDataAsync(_appCastUrl).ConfigureAwait(false);
                releases = AppCastReader.Read(appCast);
            }
            catch (Exception)
            {
                return new UpdateInfo(UpdateStatus.CouldNotDetermine);
            }

            var installed = InstalledVersion;
            var updates = releases.Where(r => r.Version > installed)
                .OrderByDescending(r => r.Version)
                .Select(r => r.Item)
                .ToList();
            _latestUpdates = updates;
            if (updates.Count == 0)
            {
                return new UpdateInfo(UpdateStatus.UpdateNotAvailable);
            }

            bool skipped;
            lock (skippedVersions)
            {
                skipped = skippedVersions.Contains(updates[0].Version);
            }

            return new UpdateInfo(!ignoreSkippedVersions && skipped ? UpdateStatus.UserSkipped : UpdateStatus.UpdateAvailable, updates);
        }

        private async Task RunLoopAsync(bool checkNow, CancellationToken token)
        {
            try
            {
                if (!checkNow)
                {
                    await Task.Delay(checkFrequency, token).ConfigureAwait(false);
                }

                while (!token.IsCancellationRequested)
                {
                    var info = await CheckForUpdates(false).ConfigureAwait(false);
                    if (info.Status == UpdateStatus.UpdateAvailable)
                    {
                        OnUiContext(() =>
                        {
                            if (!token.IsCancellationRequested && _lastShownVersion != info.Updates[0].Version)
                            {
                                ShowUpdateNeededUI(false);
                            }
                        });
                    }

                    await Task.Delay(checkFrequency, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnUiContext(Action action)
        {
            if (_uiContext == null)
            {
                action();
            }
            else
            {
                _uiContext.Post(_ => action(), null);
            }
        }

        private void StopLoop()
        {
            _loopCancellation?.Cancel();
            _loopCancellation?.Dispose();
            _loopCancellation = null;
        }
    }
}
