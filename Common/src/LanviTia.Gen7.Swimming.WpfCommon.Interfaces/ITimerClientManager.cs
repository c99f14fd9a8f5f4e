using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>Holds the connection to the current timer and hands it out under its client interfaces.</summary>
    public interface ITimerClientManager
    {
        /// <summary>The current connection as ITimerClient, ISwimmingTimerClient or IPaceClockTimerClient (null when none).</summary>
        T GetCurrentConnection<T>() where T : class;

        /// <summary>Sends a firmware file saved on disk to a device through the timer, reporting the device's progress.</summary>
        Task UpdateDeviceFirmwareAsync(string firmwareFile, Gen7DeviceNodeFirmwareUpdate device,
            IProgress<Gen7DeviceNodeFirmwareUpdate> progress, CancellationToken cancellationToken);
    }
}
