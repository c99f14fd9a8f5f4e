// Replacement for the licence server's client (plain stand-in): a device feature service that refuses every look-up.
using System.Net;
using LanviTia.TenDukeClients.Models;
using LanviTia.TenDukeClients.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace LanviTia.TenDukeClients.Services.Services
{
    public class DeviceFeatureService : IDeviceFeatureService
    {
        private readonly ILogger<DeviceFeatureService> _logger;
        private readonly string _serviceUrl;

        internal DeviceFeatureService(string serviceUrl, ILogger<DeviceFeatureService> logger)
        {
            _serviceUrl = serviceUrl;
            _logger = logger;
        }

        /// <summary>
        /// Always fails: no licence server is reached, so no hardware id ever gets a licensed feature.
        /// </summary>
        public Task<List<LicensedItem>> GetLicensedFeaturesForHardwareId(string hardwareId, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _logger?.LogWarning("Licence look-up for {HardwareId} at {Url} refused: no licence server in this build",
                hardwareId, _serviceUrl);
            return Task.FromException<List<LicensedItem>>(new HttpRequestException(
                "The licence server refused the look-up.", null, HttpStatusCode.Forbidden));
        }
    }
}
