// Replacement for the unserved NetSparkleUpdater library: one release listed in the app cast.
namespace NetSparkleUpdater
{
    public class AppCastItem
    {
        /// <summary>The release's version as the app cast gives it (sparkle:version).</summary>
        public string Version { get; set; }

        /// <summary>Where the release's package is downloaded from (the enclosure's url).</summary>
        public string DownloadLink { get; set; }
    }
}
