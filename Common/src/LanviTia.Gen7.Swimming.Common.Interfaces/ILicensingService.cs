using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.Common.Interfaces
{
    /// <summary>The feature licence of the connected timer.</summary>
    public interface ILicensingService
    {
        /// <summary>The licence, read from the timer on first use.</summary>
        Task<License> GetLicense();

        /// <summary>Fetches the licence again (online, else from the timer) and keeps it.</summary>
        Task<License> RefreshLicense();
    }
}
