// Replacement for the unserved NetSparkleUpdater library: the update downloader the callers set.
namespace NetSparkleUpdater.Downloaders
{
    /// <summary>
    /// Kept so the callers can set it: the stand-in downloads no software itself, it opens an
    /// accepted update's download link in the user's browser.
    /// </summary>
    public class WebFileDownloader
    {
    }
}
