// Replacement for the licence server's client (plain stand-in): the look-up of a device's licensed features.
using LanviTia.TenDukeClients.Models;

namespace LanviTia.TenDukeClients.Services.Interfaces
{
    public interface IDeviceFeatureService
    {
        Task<List<LicensedItem>> GetLicensedFeaturesForHardwareId(string hardwareId, CancellationToken token);
    }
}
