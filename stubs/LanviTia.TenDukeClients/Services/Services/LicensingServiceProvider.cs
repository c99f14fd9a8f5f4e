// Replacement for the licence server's client (plain stand-in): builds the refusing device feature service.
using LanviTia.TenDukeClients.Services.Interfaces;
using Microsoft.Extensions.Logging;

namespace LanviTia.TenDukeClients.Services.Services
{
    public class LicensingServiceProvider
    {
        /// <summary>
        /// The credentials and scope are accepted for the callers' sake and not kept: the stand-in
        /// signs in nowhere and its service refuses every look-up.
        /// </summary>
        public IDeviceFeatureService CreateDeviceFeatureService(string serviceUrl, string clientId, string clientSecret,
            string userName, string clientName, ILogger<DeviceFeatureService> logger, string scope)
        {
            return new DeviceFeatureService(serviceUrl, logger);
        }
    }
}
