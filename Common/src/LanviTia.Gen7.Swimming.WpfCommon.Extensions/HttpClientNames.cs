namespace LanviTia.Gen7.Swimming.WpfCommon.Extensions
{
    /// <summary>
    /// Names of the HttpClient registrations made by AddFirmwareUpdateServiceHttpClient and
    /// AddHubTimerClientHttpClient; IHttpClientFactory.CreateClient(name) and
    /// IHttpMessageHandlerFactory.CreateHandler(name) give the client or handler configured under the name.
    /// </summary>
    public static class HttpClientNames
    {
        /// <summary>BaseAddress: the firmware update URL.</summary>
        public const string FirmwareUpdateService = "FirmwareUpdateService";

        /// <summary>Primary handler: HttpClientHandler carrying the client certificate and the server certificate check (unless disabled).</summary>
        public const string HubTimerClient = "HubTimerClient";
    }
}
