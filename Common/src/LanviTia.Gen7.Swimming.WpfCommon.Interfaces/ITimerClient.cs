using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.SemVer;
using LanviTia.Gen7.Swimming.Common.Settings;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>A connection to a timer: what every client needs, whatever the sport.</summary>
    public interface ITimerClient
    {
        /// <summary>What the timer reported about itself when the connection was made.</summary>
        ServerInfo ServerInfo { get; }

        bool IsConnected { get; }

        Task<List<Gen7DeviceNode>> GetConnectedDevicesAsync();

        Task<bool> GetRaceRunningStatusAsync();

        Task<string> GetServerSemanticVersionAsync();

        /// <summary>The global settings; includes name the related data to load with them (e.g. "ScoreboardMappings").</summary>
        Task<SwimmingSettings> GetSwimmingSettingsAsync(params string[] includes);

        Task<SystemCourseStatus> GetSystemCourseStatusAsync();

        /// <summary>Makes the timer look for its devices again; they report in over the following seconds.</summary>
        Task ScanTimerHardwareAsync();

        Task SetMeasureModeAsync(MeasureModeInfo info);

        /// <summary>Uploads a serial lane-mapping (configuration) file; true when the timer accepted it.</summary>
        Task<bool> UpdateSerialConfigFileAsync(IAsyncEnumerable<DataPacket> data, SerialConfigFileInfo info);
    }
}
