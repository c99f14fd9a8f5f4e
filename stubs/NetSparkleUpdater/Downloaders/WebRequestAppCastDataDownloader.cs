// Replacement for the unserved NetSparkleUpdater library: downloads the app cast over HTTP(S).
using System.Net.Http;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.Downloaders
{
    public class WebRequestAppCastDataDownloader : IAppCastDataDownloader
    {
        private static readonly HttpClient httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The app cast's text; throws when the server cannot be reached or answers with an error.</summary>
        public Task<string> DownloadAndGetAppCastDataAsync(string url)
        {
            return httpClient.GetStringAsync(url);
        }
    }
}
