// Stand-in for the timer's hardware side: the timer hub's connection, race, settings, licence and hardware operations.
using System.IO.Compression;
using System.Runtime.CompilerServices;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.SemVer;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.AspNetCore.SignalR;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    /// <summary>
    /// The timer's hub: one method per timer-client operation under the same name. Pushes go to every client
    /// under the name of the client-side event they become.
    /// </summary>
    public partial class TimerHub : Hub
    {
        private const int CourseCount = SwimmingSettings.MaxCourses;
        private readonly InputService _inputs;
        private readonly PaceClockService _paceClock;
        private readonly RaceService _race;
        private readonly TimerStore _store;

        public TimerHub(TimerStore store, RaceService race, PaceClockService paceClock, InputService inputs)
        {
            _inputs = inputs;
            _store = store;
            _race = race;
            _paceClock = paceClock;
        }

        private static Version Version => typeof(TimerHub).Assembly.GetName().Version;

        /// <summary>A new client learns the current race of each course.</summary>
        public override async Task OnConnectedAsync()
        {
            foreach (var heat in _race.CurrentHeats())
            {
                await Clients.Caller.SendAsync(nameof(CurrentRaceChangedEvent), heat);
            }
        }

        public ServerInfo GetServerInfoAsync() =>
            new() { BackplaneType = _store.BackplaneType, SerialNumber = $"STANDIN-{Environment.MachineName}" };

        public string GetServerSemanticVersionAsync() => Version.ToString(3);

        public List<Gen7DeviceNode> GetConnectedDevicesAsync() =>
            new() { new Gen7DeviceNode { ProductType = ProductTypeGen7.Gen7Server, FirmwareVersion = Version, FirmwareSemanticVersion = Version.ToString(3) } };

        /// <summary>The courses with a race or session count as connected (the demo meet's two), those racing as active.</summary>
        public SystemCourseStatus GetSystemCourseStatusAsync()
        {
            var inUse = _race.CoursesInUse();
            return new()
            {
                MaxSimultaneousCourses = CourseCount,
                CourseStatus = Enumerable.Range(1, CourseCount)
                    .Select(c => new CourseStatus { CourseId = c, IsActive = inUse.GetValueOrDefault(c), IsConnected = inUse.ContainsKey(c) }).ToList()
            };
        }

        public bool GetRaceRunningStatusAsync() => _race.IsAnyRaceRunning;

        #region Race

        public Task SimulatorInjectStartAsync(SimulatorInjectStartInfo info) =>
            info.StartSignal ? _race.StartAsync(info.CourseId, info.StartEnd, info.MmClockTime) : Task.CompletedTask;

        public Task SimulatorInjectEventAsync(SimulatorInjectEventInfo info)
        {
            _inputs.Press(info);
            return _race.InjectEventAsync(info);
        }

        /// <summary>The operator's manual start (the client's ManualStartEvent).</summary>
        public Task ManualStartAsync(int courseId) => _race.StartAsync(courseId, TimingEventEnd.Course, null);

        /// <summary>The operator's reset (the client's SendRaceResetToServerEvent).</summary>
        public Task RaceResetAsync(RaceResetEventInfo info) => _race.ResetAsync(info);

        public SwimHeat GetCurrentSwimHeatAsync(int courseId) => _race.GetCurrentHeat(courseId);

        public Task ChangeCurrentSessionAsync(int courseId, int sessionId) => _race.ChangeCurrentHeatAsync(courseId, () =>
            _store.FindSession(sessionId)?.Events.OrderBy(e => e.Order).SelectMany(e => e.Heats.OrderBy(h => h.HeatNumber)).FirstOrDefault(), sessionId);

        public Task ChangeCurrentEventHeatAsync(int courseId, int swimEventId, int heatNumber) =>
            _race.ChangeCurrentHeatAsync(courseId, () => _store.FindEvent(swimEventId)?.Heats.FirstOrDefault(h => h.HeatNumber == heatNumber));

        public Task ResolveUnexpectedStartAsync(UnexpectedStartInfo info) => _race.ResolveUnexpectedStartAsync(info);

        public Task SetLaneTurnedOffAsync(int courseId, int laneNumber, bool isTurnedOff) => _race.SetLaneTurnedOffAsync(courseId, laneNumber, isTurnedOff);

        public Task ArmSplitAsync(int courseId, int laneNumber) => _race.ArmAsync(courseId, laneNumber, false);

        public Task ArmFinishAsync(int courseId, int laneNumber) => _race.ArmAsync(courseId, laneNumber, true);

        public Task PlusTouchAsync(int courseId, int laneNumber) => _race.PlusTouchAsync(courseId, laneNumber);

        public Task MinusTouchAsync(int courseId, int laneNumber) => _race.MinusTouchAsync(courseId, laneNumber);

        public void ClearScoreboardLanesAsync(int courseId) => Acknowledge(courseId);

        /// <summary>The raw log of a race as a zip holding one text file (empty when the race is not known).</summary>
        public async IAsyncEnumerable<DataPacket> GetRawLogForEventHeatAsync(GetRawLogForEventHeatInfo info,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            var lines = _race.RaceLog(info.CourseId, info.RaceNumber);
            var zip = new MemoryStream();
            if (lines != null)
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                await using (var writer = new StreamWriter(archive.CreateEntry($"race_{info.CourseId}_{info.RaceNumber}.log").Open()))
                {
                    lines.ForEach(writer.WriteLine);
                }

                zip.Position = 0;
            }

            await foreach (var packet in zip.ToAsyncEnumerable(cancellationToken: cancellationToken))
            {
                yield return packet;
            }
        }

        #endregion

        #region Settings

        public SwimmingSettings GetSwimmingSettingsAsync(string[] includes) => Locked(() => _store.Copy(_store.Settings));

        public SwimmingSettings GetFactoryDefaultsAsync() => new();

        public SwimmingSettings GetUserDefaultsAsync() => Locked(() => _store.Copy(_store.UserDefaults));

        public void SetSettingsAsDefaultsAsync(SwimmingSettings settings) => Locked(() => _store.UserDefaults = settings);

        public async Task UpdateSwimmingSettingsAsync(SwimmingSettings settings)
        {
            Locked(() => _store.Settings = settings);
            await Clients.All.SendAsync(nameof(SettingsChangedEvent), nameof(SwimmingSettings));
        }

        #endregion

        #region Licence and files

        public async IAsyncEnumerable<DataPacket> GetLicenseFileAsync()
        {
            await foreach (var packet in new MemoryStream(Locked(() => _store.LicenseFile) ?? Array.Empty<byte>()).ToAsyncEnumerable())
            {
                yield return packet;
            }
        }

        public async Task UpdateLicenseFileAsync(IAsyncEnumerable<DataPacket> data)
        {
            var file = await ReadAllAsync(data);
            Locked(() => _store.LicenseFile = file);
            await Clients.All.SendAsync(nameof(LicenseChangedEvent));
        }

        public async IAsyncEnumerable<DataPacket> GetCurrentSerialConfigFileAsync()
        {
            await foreach (var packet in new MemoryStream(Locked(() => _store.SerialConfigFile) ?? Array.Empty<byte>()).ToAsyncEnumerable())
            {
                yield return packet;
            }
        }

        public async Task<bool> UpdateSerialConfigFileAsync(IAsyncEnumerable<DataPacket> data, SerialConfigFileInfo info)
        {
            var file = await ReadAllAsync(data);
            Locked(() => _store.SerialConfigFile = file);
            return true;
        }

        /// <summary>Receives a firmware file; flashing it is the hardware's part.</summary>
        public async Task UpdateDeviceFirmwareAsync(IAsyncEnumerable<DataPacket> data, Gen7DeviceNodeFirmwareUpdate device) =>
            Acknowledge((await ReadAllAsync(data)).Length, $"{nameof(UpdateDeviceFirmwareAsync)}:{device?.DeviceId}");

        #endregion

        #region Hardware (acknowledged; the state they name is kept)

        /// <summary>The serial configuration file's course configurations: each can be used (every node answers), by the course that names it.</summary>
        public List<SerialCourseConfig> GetAllSerialCourseConfigsAsync() => _inputs.SerialCourses().Select(c => new SerialCourseConfig
        {
            Id = c.Id, Name = c.Name, NearEndSegmentId = c.NearEndSegmentId, FarEndSegmentId = c.FarEndSegmentId, IsValidUnderCurrentConfig = true,
            AssignedCourseId = Enumerable.Range(1, CourseCount).Where(course => GetCurrentSerialCourseConfigAsync(new(course)) == c.Id).Cast<int?>().FirstOrDefault()
        }).ToList();

        /// <summary>The segments the file's course configurations wire, each under the id its configuration gives it.</summary>
        public List<Gen7SerialSegment> GetAllSerialSegmentsAsync() => _inputs.SerialCourses()
            .SelectMany(c => new[] { (Id: c.NearEndSegmentId, Segment: c.NearEndSegment), (Id: c.FarEndSegmentId, Segment: c.FarEndSegment) })
            .Where(s => s.Segment != null).DistinctBy(s => s.Id).Select(s => new Gen7SerialSegment { Id = s.Id, LaneMappings = s.Segment.LaneMappings }).ToList();

        /// <summary>The configuration the course's current session names (0: none).</summary>
        public int GetCurrentSerialCourseConfigAsync(GetCurrentCourseSerialCourseConfigInfo info) =>
            _race.CurrentSession(info.CourseId)?.GetSerialCourseConfigId(info.CourseId) ?? 0;

        public List<LaneInputDetectionStatus> GetLaneDetectionStatusAsync(int courseId) => _inputs.DetectLanes(courseId);

        public FlashSpeedlightSegmentResult FlashSpeedlightSegmentAsync(byte segmentId) => _inputs.FlashSegment(segmentId);

        public async Task ClearAdcLaneAsync(ClearAdcLaneInfo info)
        {
            Acknowledge(info);
            await Clients.All.SendAsync(nameof(AdcClearValuesEvent), new AdcClearValuesEventInfo());
        }

        public void ClearAdcLaneTypeAsync(ClearAdcLaneTypeInfo info) => Acknowledge(info);

        public void CycleMmPortAsync() => Acknowledge(true);

        public void ScanTimerHardwareAsync() => Acknowledge(DateTime.Now);

        public void SetMeasureModeAsync(MeasureModeInfo info) => Acknowledge(info, $"{nameof(SetMeasureModeAsync)}:{info.CourseId}");

        public void RefreshStartNodePlugStatesAsync(int courseId) => Acknowledge(courseId);

        public void StartAdcStreamsAsync(StartAdcStreamsInfo info) => _inputs.StartStreams(info);

        public void StopAdcStreamsAsync(StopAdcStreamsInfo info) => _inputs.StopStreams(info.CourseId);

        public void StartStepResponseAsync(StartStepResponseInfo info) => Acknowledge(info);

        public void TestBeeperAsync(byte volume) => Acknowledge(volume);

        public void SetScoreboardIntensityAsync(int intensity) => Acknowledge(intensity);

        public void SetScoreboardSelfTestModeAsync(ScoreboardSelfTestModeInfo info) => Acknowledge(info);

        public void SetTimeOfDayOptions(int courseId, bool use24HourClock, bool showSecondsOnTimeOfDay) =>
            Acknowledge((use24HourClock, showSecondsOnTimeOfDay), $"{nameof(SetTimeOfDayOptions)}:{courseId}");

        public void SetWirelessScoreboardRssiModeAsync(WirelessScoreboardRssiModeInfo info) => Acknowledge(info);

        public void ShowDefsOnScoreboardAsync(ShowDefsOnScoreboardInfo info) => Acknowledge(info);

        public void SyncTimeOfDayToServerAsync(SyncTimeOfDayToServerInfo info) => Acknowledge(info);

        public void UnlockIh232Async(UnlockIh232Info info) => Acknowledge(info);

        public void UpdateWirelessSettings(WirelessSettingsInfo info) => Acknowledge(info);

        public void PostByLaneForHeatAsync(PostByLaneForHeatInfo info) => Acknowledge(info, "Scoreboard");

        public void PostByPlaceForHeatAsync(PostByPlaceForHeatInfo info) => Acknowledge(info, "Scoreboard");

        #endregion

        private T Acknowledge<T>(T state, [CallerMemberName] string command = null)
        {
            Locked(() => _store.HardwareState[command] = state);
            return state;
        }

        private T Locked<T>(Func<T> read)
        {
            lock (_store.Sync)
            {
                return read();
            }
        }

        private void Locked(Action change)
        {
            lock (_store.Sync)
            {
                change();
            }
        }

        private static async Task<byte[]> ReadAllAsync(IAsyncEnumerable<DataPacket> data)
        {
            var packets = new List<DataPacket>();
            await foreach (var packet in data)
            {
                packets.Add(packet);
            }

            return packets.OrderBy(p => p.Index).SelectMany(p => p.Data).ToArray();
        }
    }
}
