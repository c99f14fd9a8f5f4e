using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.WpfCommon.Records;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>Finds device firmware (online or in an offline .fpk package) and stages it on disk for flashing.</summary>
    public interface IFirmwareUpdateService
    {
        /// <summary>Deletes the staged firmware files.</summary>
        Task CleanupAsync();

        /// <summary>The newest firmware per product found in a firmware package file.</summary>
        Task<List<FirmwareRecord>> GetLatestVersionsFromFileAsync(string packageFile);

        /// <summary>Saves the latest firmware for the device to a file and returns its path.</summary>
        Task<string> SaveFirmwareFileToDiskAsync(Gen7DeviceNodeFirmwareUpdate device, bool usingOfflineFile,
            CancellationToken cancellationToken = default);
    }
}
