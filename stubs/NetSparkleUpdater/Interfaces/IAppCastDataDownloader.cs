// Replacement for the unserved NetSparkleUpdater library: fetches the app cast's text.
namespace NetSparkleUpdater.Interfaces
{
    public interface IAppCastDataDownloader
    {
        Task<string> DownloadAndGetAppCastDataAsync(string url);
    }
}
