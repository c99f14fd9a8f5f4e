/*
 * Wraps one SignalR HubConnection to a timer and exposes the timer's operations as typed methods.
 * Most operations go through Call or Call<T>, which invoke the hub method that has the same name
 * as the C# method and pass the arguments in order. The streaming reads use StreamAsyncCore, and
 * the uploads pass an IAsyncEnumerable of packets as a streamed argument. Hub messages are bound
 * to Prism events in the constructor, so listeners receive the timer's pushes through the event
 * aggregator. Hub calls work only once ConnectAsync has started the connection. After that call,
 * and after each automatic reconnect, ServerInfo is read again and TimerConnectedEvent is
 * published.
 */
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.SemVer;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// The connection to a timer over its SignalR hub: every interface method is one hub call under its own name,
    /// the timer's pushes are published as the events of the same name on the event aggregator, and the client's
    /// manual start and reset requests (events) are sent to the timer.
    /// </summary>
    public sealed class HubTimerClient : ISwimmingTimerClient, IPaceClockTimerClient, ITimerRaceFunctions, IAsyncDisposable
    {
        /// <summary>Where the timing server maps the timer hub.</summary>
        public const string HubPath = "/timerhub";

        /// <summary>The port the timing server listens on unless the address names another.</summary>
        public const int DefaultPort = 5000;

        /// <summary>The UDP port where the timing server answers a search for timers (a datagram holding the hub path) with its address.</summary>
        public const int DiscoveryPort = 5002;

        /// <summary>
        /// Built once in the constructor and kept for the client's lifetime; handlers registered on
        /// it with On stay in place across automatic reconnects.
        /// </summary>
        private readonly HubConnection _connection;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        /// <summary>
        /// Kept so that DisposeAsync can unsubscribe. Both subscriptions hold strong references, so
        /// without unsubscribing the aggregator would keep this client reachable and keep routing
        /// requests to it.
        /// </summary>
        private readonly SubscriptionToken _manualStartToken;
        private readonly SubscriptionToken _resetToken;

        /// <param name="createHandler">The HTTP handler to connect with (null: SignalR's own).</param>
        public HubTimerClient(Uri timerUri, IEventAggregator eventAggregator, Func<HttpMessageHandler> createHandler = null,
            ILogger logger = null)
        {
            // TimerUri is also the base of the hub address. new Uri(timerUri, HubPath) resolves
            // the rooted path "/timerhub" against it, so any path in timerUri is replaced and only
            // its scheme, host and port are kept.
            TimerUri = timerUri;
            _eventAggregator = eventAggregator;
            // A missing logger becomes NullLogger.Instance, so SendRequest can log without a null
            // check.
            _logger = logger ?? NullLogger.Instance;
            // The connection is only built here, not started; no hub call can succeed until
            // ConnectAsync starts it.
            _connection = new HubConnectionBuilder()
                .WithUrl(new Uri(timerUri, HubPath), options =>
                {
                    // createHandler is called again for each HTTP request handler and each
                    // WebSocket, so it must return a new, usable handler every time.
                    if (createHandler != null)
                    {
                        // The WebSocket is opened through the handler too, so it carries the same certificate and check.
                        options.HttpMessageHandlerFactory = _ => createHandler();
                        options.WebSocketFactory = async (context, cancellationToken) =>
                        {
                            var webSocket = new ClientWebSocket();
                            // This ConnectAsync overload connects through the given invoker rather
                            // than the socket's own handler; a fresh handler is made for every
                            // connection attempt, including each reconnect.
                            await webSocket.ConnectAsync(context.Uri, new HttpMessageInvoker(createHandler()), cancellationToken);
                            return webSocket;
                        };
                    }
                })
                .WithAutomaticReconnect(new RetryForever())
                .Build();
            // After an automatic reconnect, the server info is read again and TimerConnectedEvent
            // is published again, so listeners can reload their state just as they did after the
            // first connect.
            _connection.Reconnected += async _ => await OnConnectedAsync();

            // Each Forward binds the hub message named after the event type, such as
            // "RaceStartedEvent", to publishing its payload. The payload type given here must
            // match what the timer sends, or that message cannot be deserialized.
            Forward<RaceStartedEvent, RaceStartedEventInfo>();
            Forward<RunningTimeUpdatedEvent, RunningTimeUpdatedEventInfo>();
            Forward<RaceFinishedEvent, RaceFinishedEventInfo>();
            Forward<RaceResetEvent, RaceResetEventInfo>();
            Forward<UnexpectedStartEvent, UnexpectedStartInfo>();
            Forward<CurrentRaceChangedEvent, SwimHeat>();
            Forward<CurrentEventHeatChangedEvent, CurrentEventHeatChangeEventInfo>();
            Forward<CurrentRaceOptionsChangedEvent, CurrentRaceOptionsChangedEventInfo>();
            Forward<CourseConfigChangedEvent, CourseConfigInfo>();
            Forward<SavedRaceUpdatedEvent, SavedRaceUpdatedEventInfo>();
            Forward<SessionSettingsChangedEvent, SessionSettingsChangedEventInfo>();
            Forward<EventSequenceUpdatedEvent, EventSequenceUpdatedEventInfo>();
            Forward<SettingsChangedEvent, string>();
            Forward<AdcStreamValuesEvent, AdcStreamValuesEventInfo>();
            Forward<AdcClearValuesEvent, AdcClearValuesEventInfo>();
            Forward<PaceClockWorkoutStatusChangedEvent, PaceClockWorkoutStatus>();
            Forward<PaceClockNewDataLoadedEvent, PaceClockNewDataInfo>();
            // LicenseChangedEvent carries no payload, so it is bound with the parameterless On
            // overload instead of Forward.
            _connection.On(nameof(LicenseChangedEvent), () => _eventAggregator.GetEvent<LicenseChangedEvent>().Publish());

            // The client asks for a manual start and a reset through events; they go to the timer for the client's course.
            _manualStartToken = _eventAggregator.GetEvent<ManualStartEvent>()
                .Subscribe(_ => SendRequest("ManualStartAsync", ClientConstants.CurrentCourseId), ThreadOption.PublisherThread, true);
            // Both requests are handled on the publisher's thread. Because SendRequest is async
            // void, the publisher does not wait for the hub call, and a failure is only logged.
            // The manual start reads ClientConstants.CurrentCourseId when the event is published,
            // so it follows a later course switch.
            _resetToken = _eventAggregator.GetEvent<SendRaceResetToServerEvent>()
                .Subscribe(info => SendRequest("RaceResetAsync", info), ThreadOption.PublisherThread, true);
        }

        /// <summary>The timer's address (scheme, host and port).</summary>
        public Uri TimerUri { get; }

        /// <summary>
        /// Starts as an empty ServerInfo, so it is never null before the first connect;
        /// OnConnectedAsync replaces it.
        /// </summary>
        public ServerInfo ServerInfo { get; private set; } = new();

        /// <summary>
        /// Only the Connected state counts; Connecting and Reconnecting both give false.
        /// </summary>
        public bool IsConnected => _connection.State == HubConnectionState.Connected;

        /// <summary>Connects to the timer (unless connected), reads what it tells about itself and tells the client it is connected.</summary>
        public async Task ConnectAsync(CancellationToken cancellationToken = default)
        {
            // Only a Disconnected connection is started, because SignalR refuses to start a
            // connection in any other state. While connecting or reconnecting, this goes straight
            // to OnConnectedAsync, whose hub call fails if the connection is not yet up.
            if (_connection.State == HubConnectionState.Disconnected)
            {
                await _connection.StartAsync(cancellationToken);
            }

            // This also runs when the client is already connected, so a repeated ConnectAsync
            // reads ServerInfo again and publishes TimerConnectedEvent again.
            await OnConnectedAsync();
        }

        public async ValueTask DisposeAsync()
        {
            // Unsubscribing first keeps new manual start and reset requests away from the
            // connection while it is being disposed.
            _eventAggregator.GetEvent<ManualStartEvent>().Unsubscribe(_manualStartToken);
            _eventAggregator.GetEvent<SendRaceResetToServerEvent>().Unsubscribe(_resetToken);
            await _connection.DisposeAsync();
        }

        /// <summary>Sends a firmware file to a device through the timer, reporting the device's progress.</summary>
        public async Task UpdateDeviceFirmwareAsync(string firmwareFile, Gen7DeviceNodeFirmwareUpdate device,
            IProgress<Gen7DeviceNodeFirmwareUpdate> progress, CancellationToken cancellationToken)
        {
            const int packetSize = 1024;
            // Rounds the file length up to whole 1024-byte packets, with a floor of 1. For
            // example, 2500 bytes gives (2500 + 1023) / 1024 = 3, and an empty file gives 1.
            var packets = (int)Math.Max(1, (new FileInfo(firmwareFile).Length + packetSize - 1) / packetSize);
            // A PacketCount already set by the caller is kept. Reporting scales progress to it, so
            // progress still ends at PacketCount when the caller's count differs from the file's
            // packet count.
            if (device.PacketCount <= 0)
            {
                device.PacketCount = packets;
            }

            device.Progress = 0;
            device.UpdateStatus = FirmwareUpdateStatus.UploadingFile;
            progress?.Report(device);
            // The file is streamed to the hub as packets, wrapped by Reporting so that progress
            // moves as each packet is handed to SignalR. The await ends only when the timer's hub
            // method returns.
            await Call(nameof(UpdateDeviceFirmwareAsync), cancellationToken,
                Reporting(File.OpenRead(firmwareFile).ToAsyncEnumerable(packetSize, cancellationToken), device, packets, progress),
                new Gen7DeviceNodeFirmwareUpdate(device));
            // Runs only after the hub call returns. Listeners see CommandSent, then Completed with
            // Progress forced to PacketCount. If the call throws, none of this runs, and the
            // device stays in UploadingFile with partial progress.
            device.UpdateStatus = FirmwareUpdateStatus.CommandSent;
            progress?.Report(device);
            device.Progress = device.PacketCount;
            device.UpdateStatus = FirmwareUpdateStatus.Completed;
            progress?.Report(device);
        }

        #region ITimerClient

        public Task<List<Gen7DeviceNode>> GetConnectedDevicesAsync() => Call<List<Gen7DeviceNode>>(nameof(GetConnectedDevicesAsync));

        /// <summary>
        /// ClientRaceController.LoadAsync uses this answer to choose between the reset and running
        /// states.
        /// </summary>
        public Task<bool> GetRaceRunningStatusAsync() => Call<bool>(nameof(GetRaceRunningStatusAsync));

        public Task<string> GetServerSemanticVersionAsync() => Call<string>(nameof(GetServerSemanticVersionAsync));

        /// <summary>
        /// The cast makes the includes array one hub argument. Without it, the array would bind to
        /// Call's params array itself, and each include would be sent as a separate argument.
        /// </summary>
        public Task<SwimmingSettings> GetSwimmingSettingsAsync(params string[] includes) =>
            Call<SwimmingSettings>(nameof(GetSwimmingSettingsAsync), (object)includes);

        public Task<SystemCourseStatus> GetSystemCourseStatusAsync() => Call<SystemCourseStatus>(nameof(GetSystemCourseStatusAsync));

        public Task ScanTimerHardwareAsync() => Call(nameof(ScanTimerHardwareAsync));

        public Task SetMeasureModeAsync(MeasureModeInfo info) => Call(nameof(SetMeasureModeAsync), info);

        /// <summary>
        /// The packets travel as a client-to-server stream; the bool result arrives once the timer
        /// has consumed the stream and answered.
        /// </summary>
        public Task<bool> UpdateSerialConfigFileAsync(IAsyncEnumerable<DataPacket> data, SerialConfigFileInfo info) =>
            Call<bool>(nameof(UpdateSerialConfigFileAsync), data, info);

        #endregion

        #region ISwimmingTimerClient

        public Task SimulatorInjectEventAsync(SimulatorInjectEventInfo info) => Call(nameof(SimulatorInjectEventAsync), info);

        public Task SimulatorInjectStartAsync(SimulatorInjectStartInfo info) => Call(nameof(SimulatorInjectStartAsync), info);

        public Task AddAthleteAsync(Athlete athlete, int teamId) => Call(nameof(AddAthleteAsync), athlete, teamId);

        public Task AddTeamAsync(Team team, int swimMeetId) => Call(nameof(AddTeamAsync), team, swimMeetId);

        public Task ClearAdcLaneAsync(ClearAdcLaneInfo info) => Call(nameof(ClearAdcLaneAsync), info);

        public Task ClearAdcLaneTypeAsync(ClearAdcLaneTypeInfo info) => Call(nameof(ClearAdcLaneTypeAsync), info);

        public Task ClearScoreboardNamesAsync(int sessionId) => Call(nameof(ClearScoreboardNamesAsync), sessionId);

        public Task CycleMmPortAsync() => Call(nameof(CycleMmPortAsync));

        public Task<FlashSpeedlightSegmentResult> FlashSpeedlightSegmentAsync(byte segmentId) =>
            Call<FlashSpeedlightSegmentResult>(nameof(FlashSpeedlightSegmentAsync), segmentId);

        public Task<List<SerialCourseConfig>> GetAllSerialCourseConfigsAsync() =>
            Call<List<SerialCourseConfig>>(nameof(GetAllSerialCourseConfigsAsync));

        public Task<List<Gen7SerialSegment>> GetAllSerialSegmentsAsync() => Call<List<Gen7SerialSegment>>(nameof(GetAllSerialSegmentsAsync));

        public Task<List<SwimMeet>> GetAllSwimMeetsAsync() => Call<List<SwimMeet>>(nameof(GetAllSwimMeetsAsync));

        public Task<List<Athlete>> GetAthletesForTeamAsync(int teamId) => Call<List<Athlete>>(nameof(GetAthletesForTeamAsync), teamId);

        /// <summary>
        /// Not sent through Call: the timer answers with a stream of packets, which the caller
        /// reads with await foreach.
        /// </summary>
        public IAsyncEnumerable<DataPacket> GetCurrentSerialConfigFileAsync() =>
            _connection.StreamAsyncCore<DataPacket>(nameof(GetCurrentSerialConfigFileAsync), Array.Empty<object>());

        public Task<int> GetCurrentSerialCourseConfigAsync(GetCurrentCourseSerialCourseConfigInfo info) =>
            Call<int>(nameof(GetCurrentSerialCourseConfigAsync), info);

        public Task<SwimmingSettings> GetFactoryDefaultsAsync() => Call<SwimmingSettings>(nameof(GetFactoryDefaultsAsync));

        public Task<List<LaneInputDetectionStatus>> GetLaneDetectionStatusAsync(int courseId) =>
            Call<List<LaneInputDetectionStatus>>(nameof(GetLaneDetectionStatusAsync), courseId);

        public IAsyncEnumerable<DataPacket> GetLicenseFileAsync() =>
            _connection.StreamAsyncCore<DataPacket>(nameof(GetLicenseFileAsync), Array.Empty<object>());

        public Task<List<string>> GetLogFileNamesAsync(int courseId) => Call<List<string>>(nameof(GetLogFileNamesAsync), courseId);

        /// <summary>
        /// The token goes to the stream, so cancelling it stops the raw log transfer.
        /// </summary>
        public IAsyncEnumerable<DataPacket> GetRawLogForEventHeatAsync(GetRawLogForEventHeatInfo info, CancellationToken cancellationToken) =>
            _connection.StreamAsyncCore<DataPacket>(nameof(GetRawLogForEventHeatAsync), new object[] { info }, cancellationToken);

        /// <summary>
        /// No cast is needed here. The arguments are sessionId and includes, so the params array
        /// holds two items and the string array stays a single hub argument.
        /// </summary>
        public Task<Session> GetSessionAsync(int sessionId, params string[] includes) =>
            Call<Session>(nameof(GetSessionAsync), sessionId, includes);

        public Task<SwimEvent> GetSwimEventAsync(int swimEventId, params string[] includes) =>
            Call<SwimEvent>(nameof(GetSwimEventAsync), swimEventId, includes);

        public Task<List<SwimEvent>> GetSwimEventsForSessionAsync(int sessionId, params string[] includes) =>
            Call<List<SwimEvent>>(nameof(GetSwimEventsForSessionAsync), sessionId, includes);

        public Task<SwimHeat> GetSwimHeatAsync(int swimHeatId, params string[] includes) =>
            Call<SwimHeat>(nameof(GetSwimHeatAsync), swimHeatId, includes);

        public Task<List<SwimHeat>> GetSwimHeatsForEventAsync(int swimEventId, params string[] includes) =>
            Call<List<SwimHeat>>(nameof(GetSwimHeatsForEventAsync), swimEventId, includes);

        public Task<SwimMeet> GetSwimMeetAsync(int swimMeetId, params string[] includes) =>
            Call<SwimMeet>(nameof(GetSwimMeetAsync), swimMeetId, includes);

        public Task<List<Team>> GetTeamsForMeetAsync(int swimMeetId, params string[] includes) =>
            Call<List<Team>>(nameof(GetTeamsForMeetAsync), swimMeetId, includes);

        public Task<SwimmingSettings> GetUserDefaultsAsync() => Call<SwimmingSettings>(nameof(GetUserDefaultsAsync));

        public Task PostByLaneForHeatAsync(PostByLaneForHeatInfo info) => Call(nameof(PostByLaneForHeatAsync), info);

        public Task PostByPlaceForHeatAsync(PostByPlaceForHeatInfo info) => Call(nameof(PostByPlaceForHeatAsync), info);

        public Task RefreshStartNodePlugStatesAsync(int courseId) => Call(nameof(RefreshStartNodePlugStatesAsync), courseId);

        public Task RemoveAthleteAsync(int athleteId) => Call(nameof(RemoveAthleteAsync), athleteId);

        public Task RemoveTeamAsync(int teamId) => Call(nameof(RemoveTeamAsync), teamId);

        public Task ReplayLogFileAsync(int courseId, string fileName) => Call(nameof(ReplayLogFileAsync), courseId, fileName);

        public Task RequestCompleteResultsAsync(CompleteResultsUpdatedEventInfo info) => Call(nameof(RequestCompleteResultsAsync), info);

        public Task RequestTeamScoresAsync(TeamScoresUpdatedEventInfo info) => Call(nameof(RequestTeamScoresAsync), info);

        public Task SetBackstrokeStartReactionAsync(SetBackstrokeStartReactionInfo info) => Call(nameof(SetBackstrokeStartReactionAsync), info);

        public Task SetFalseStartAsync(SetFalseStartInfo info) => Call(nameof(SetFalseStartAsync), info);

        public Task SetScoreboardIntensityAsync(int intensity) => Call(nameof(SetScoreboardIntensityAsync), intensity);

        public Task SetScoreboardSelfTestModeAsync(ScoreboardSelfTestModeInfo info) => Call(nameof(SetScoreboardSelfTestModeAsync), info);

        public Task SetSettingsAsDefaultsAsync(SwimmingSettings settings) => Call(nameof(SetSettingsAsDefaultsAsync), settings);

        public Task SetSwimMeetArchiveAsync(int swimMeetId, bool isArchived) => Call(nameof(SetSwimMeetArchiveAsync), swimMeetId, isArchived);

        /// <summary>
        /// This name and UpdateWirelessSettings lack the Async suffix. Since the hub method name
        /// comes from nameof, the timer's hub methods must be named exactly this way.
        /// </summary>
        public Task SetTimeOfDayOptions(int courseId, bool use24HourClock, bool showSecondsOnTimeOfDay) =>
            Call(nameof(SetTimeOfDayOptions), courseId, use24HourClock, showSecondsOnTimeOfDay);

        public Task SetWirelessScoreboardRssiModeAsync(WirelessScoreboardRssiModeInfo info) => Call(nameof(SetWirelessScoreboardRssiModeAsync), info);

        public Task ShowDefsOnScoreboardAsync(ShowDefsOnScoreboardInfo info) => Call(nameof(ShowDefsOnScoreboardAsync), info);

        public Task StartAdcStreamsAsync(StartAdcStreamsInfo info) => Call(nameof(StartAdcStreamsAsync), info);

        public Task StartStepResponseAsync(StartStepResponseInfo info) => Call(nameof(StartStepResponseAsync), info);

        public Task StopAdcStreamsAsync(StopAdcStreamsInfo info) => Call(nameof(StopAdcStreamsAsync), info);

        public Task SyncTimeOfDayToServerAsync(SyncTimeOfDayToServerInfo info) => Call(nameof(SyncTimeOfDayToServerAsync), info);

        public Task TestBeeperAsync(byte volume) => Call(nameof(TestBeeperAsync), volume);

        public Task UnlockIh232Async(UnlockIh232Info info) => Call(nameof(UnlockIh232Async), info);

        public Task UpdateAthleteAsync(Athlete athlete) => Call(nameof(UpdateAthleteAsync), athlete);

        public Task UpdateCompleteResultsAsync(CompleteResultsUpdatedEventInfo info) => Call(nameof(UpdateCompleteResultsAsync), info);

        public Task UpdateEventsSequenceForSessionAsync(UpdateEventsSequenceForSessionInfo info) =>
            Call(nameof(UpdateEventsSequenceForSessionAsync), info);

        /// <summary>
        /// The license file travels as a client-to-server stream; the task completes when the timer
        /// answers after reading it.
        /// </summary>
        public Task UpdateLicenseFileAsync(IAsyncEnumerable<DataPacket> data) => Call(nameof(UpdateLicenseFileAsync), data);

        public Task UpdateRaceLaneBackupDiscardsAsync(UpdateRaceLaneBackupDiscardsInfo info) => Call(nameof(UpdateRaceLaneBackupDiscardsAsync), info);

        public Task UpdateRaceLaneSplitTimeAsync(UpdateRaceLaneSplitTimeInfo info) => Call(nameof(UpdateRaceLaneSplitTimeAsync), info);

        public Task UpdateRaceLaneTimeAsync(UpdateRaceLaneTimeInfo info) => Call(nameof(UpdateRaceLaneTimeAsync), info);

        public Task UpdateRacePlaceAdjustmentFlagAsync(UpdateRaceLanePlaceAdjustmentInfo info) =>
            Call(nameof(UpdateRacePlaceAdjustmentFlagAsync), info);

        public Task UpdateRacePromoteBackupAsync(UpdateRacePromoteBackupInfo info) => Call(nameof(UpdateRacePromoteBackupAsync), info);

        public Task UpdateRaceRestoreOriginalPadAsync(UpdateRaceRestoreOriginalPadInfo info) => Call(nameof(UpdateRaceRestoreOriginalPadAsync), info);

        public Task UpdateRecordTagsAsync(UpdateRecordTagsInfo info) => Call(nameof(UpdateRecordTagsAsync), info);

        public Task UpdateSessionAsync(UpdateSessionInfo info) => Call(nameof(UpdateSessionAsync), info);

        public Task UpdateSessionSettingsAsync(UpdateSessionSettingsInfo info) => Call(nameof(UpdateSessionSettingsAsync), info);

        /// <summary>
        /// ClientRaceController.LoadScoreboardNamesAsync sends one of these per start list and
        /// awaits each before sending the next.
        /// </summary>
        public Task UpdateStartListAsync(UpdateStartListInfo info) => Call(nameof(UpdateStartListAsync), info);

        public Task UpdateSwimMeetAsync(UpdateSwimMeetInfo info) => Call(nameof(UpdateSwimMeetAsync), info);

        public Task UpdateSwimmingSettingsAsync(SwimmingSettings settings) => Call(nameof(UpdateSwimmingSettingsAsync), settings);

        public Task UpdateTeamAsync(Team team) => Call(nameof(UpdateTeamAsync), team);

        public Task UpdateTeamScoresAsync(TeamScoresUpdatedEventInfo info) => Call(nameof(UpdateTeamScoresAsync), info);

        public Task UpdateWirelessSettings(WirelessSettingsInfo info) => Call(nameof(UpdateWirelessSettings), info);

        #endregion

        #region ITimerRaceFunctions

        /// <summary>
        /// The answer can be null; ClientRaceController then clears its race view.
        /// </summary>
        public Task<SwimHeat> GetCurrentSwimHeatAsync(int courseId) => Call<SwimHeat>(nameof(GetCurrentSwimHeatAsync), courseId);

        public Task ChangeCurrentSessionAsync(int courseId, int sessionId) => Call(nameof(ChangeCurrentSessionAsync), courseId, sessionId);

        public Task ChangeCurrentEventHeatAsync(int courseId, int swimEventId, int heatNumber) =>
            Call(nameof(ChangeCurrentEventHeatAsync), courseId, swimEventId, heatNumber);

        public Task ResolveUnexpectedStartAsync(UnexpectedStartInfo info) => Call(nameof(ResolveUnexpectedStartAsync), info);

        public Task SetLaneTurnedOffAsync(int courseId, int laneNumber, bool isTurnedOff) =>
            Call(nameof(SetLaneTurnedOffAsync), courseId, laneNumber, isTurnedOff);

        /// <summary>
        /// ClientRaceController sends lane number 0 for its arm-all commands, here and in
        /// ArmFinishAsync.
        /// </summary>
        public Task ArmSplitAsync(int courseId, int laneNumber) => Call(nameof(ArmSplitAsync), courseId, laneNumber);

        public Task ArmFinishAsync(int courseId, int laneNumber) => Call(nameof(ArmFinishAsync), courseId, laneNumber);

        public Task PlusTouchAsync(int courseId, int laneNumber) => Call(nameof(PlusTouchAsync), courseId, laneNumber);

        public Task MinusTouchAsync(int courseId, int laneNumber) => Call(nameof(MinusTouchAsync), courseId, laneNumber);

        public Task ClearScoreboardLanesAsync(int courseId) => Call(nameof(ClearScoreboardLanesAsync), courseId);

        public Task SetLaneRaceDistanceAsync(int courseId, int laneNumber, int distance) =>
            Call(nameof(SetLaneRaceDistanceAsync), courseId, laneNumber, distance);

        public Task SetScoreboardStateAsync(int courseId, ScoreboardState state) => Call(nameof(SetScoreboardStateAsync), courseId, state);

        #endregion

        #region IPaceClockTimerClient

        public Task PaceClockAddGroupAsync(PaceClockAddGroupRequest request) => Call(nameof(PaceClockAddGroupAsync), request);

        public Task PaceClockAdvanceSetAsync(PaceClockAdvanceSetRequest request) => Call(nameof(PaceClockAdvanceSetAsync), request);

        public Task<int> PaceClockCreateNewWorkoutAsync(PaceClockCreateNewWorkoutRequest request) =>
            Call<int>(nameof(PaceClockCreateNewWorkoutAsync), request);

        public Task PaceClockDeleteGroupAsync(PaceClockDeleteGroupRequest request) => Call(nameof(PaceClockDeleteGroupAsync), request);

        public Task PaceClockDeleteWorkoutAsync(PaceClockDeleteWorkoutRequest request) => Call(nameof(PaceClockDeleteWorkoutAsync), request);

        public Task<bool> PaceClockEnableDisableAsync(PaceClockEnableDisableRequest request) =>
            Call<bool>(nameof(PaceClockEnableDisableAsync), request);

        public Task<int> PaceClockGetCurrentWorkoutIdAsync() => Call<int>(nameof(PaceClockGetCurrentWorkoutIdAsync));

        public Task<PaceClockWorkout> PaceClockGetWorkoutAsync(PaceClockGetWorkoutRequest request) =>
            Call<PaceClockWorkout>(nameof(PaceClockGetWorkoutAsync), request);

        public Task<List<PaceClockWorkout>> PaceClockGetWorkoutsAsync(PaceClockGetWorkoutsRequest request) =>
            Call<List<PaceClockWorkout>>(nameof(PaceClockGetWorkoutsAsync), request);

        public Task PaceClockLoadWorkoutAsync(PaceClockLoadWorkoutRequest request) => Call(nameof(PaceClockLoadWorkoutAsync), request);

        public Task PaceClockReverseSetAsync(PaceClockReverseSetRequest request) => Call(nameof(PaceClockReverseSetAsync), request);

        public Task PaceClockStartGroupsAsync(PaceClockStartGroupsRequest request) => Call(nameof(PaceClockStartGroupsAsync), request);

        public Task PaceClockStopGroupsAsync(PaceClockStopGroupsRequest request) => Call(nameof(PaceClockStopGroupsAsync), request);

        public Task PaceClockUpdateGroupAsync(PaceClockUpdateGroupRequest request) => Call(nameof(PaceClockUpdateGroupAsync), request);

        public Task PaceClockUpdateWorkoutAsync(PaceClockUpdateWorkoutRequest request) => Call(nameof(PaceClockUpdateWorkoutAsync), request);

        #endregion

        /// <summary>Turns the timer's push named after the event into a publication of that event.</summary>
        private void Forward<TEvent, TPayload>() where TEvent : PubSubEvent<TPayload>, new() =>
            _connection.On<TPayload>(typeof(TEvent).Name, payload => _eventAggregator.GetEvent<TEvent>().Publish(payload));

        // Each argument is one parameter of the hub method (an array argument is passed as one, not spread).
        private Task<T> Call<T>(string method, params object[] args) => _connection.InvokeCoreAsync<T>(method, args);

        /// <summary>
        /// The task completes when the timer's hub method returns. An error reported by the hub, or
        /// a connection that is not up, surfaces as an exception from the task.
        /// </summary>
        private Task Call(string method, params object[] args) => _connection.InvokeCoreAsync(method, args);

        /// <summary>
        /// Used only by the firmware upload, so that the caller's token can cancel that invocation.
        /// </summary>
        private Task Call(string method, CancellationToken cancellationToken, params object[] args) =>
            _connection.InvokeCoreAsync(method, args, cancellationToken);

        private async Task OnConnectedAsync()
        {
            // Called by ConnectAsync and by the Reconnected handler. A null answer becomes an
            // empty ServerInfo, so ServerInfo never turns null. TimerConnectedEvent is published
            // only after ServerInfo is set, so listeners read the new value; if the hub call
            // throws, nothing is published.
            ServerInfo = await Call<ServerInfo>("GetServerInfoAsync") ?? new ServerInfo();
            _eventAggregator.GetEvent<TimerConnectedEvent>().Publish();
        }

        /// <summary>
        /// async void lets this serve as an aggregator callback with no task to return. The catch
        /// is needed because an exception escaping an async void method is rethrown on the captured
        /// synchronization context instead of being logged.
        /// </summary>
        private async void SendRequest(string method, object arg)
        {
            try
            {
                await Call(method, arg);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "{Method} could not be sent to the timer", method);
            }
        }

        /// <summary>
        /// Passes each packet through unchanged. The progress update after yield return runs only
        /// when the consumer asks for the next packet or finishes, so each packet is reported after
        /// it has been taken.
        /// </summary>
        private static async IAsyncEnumerable<DataPacket> Reporting(IAsyncEnumerable<DataPacket> packets,
            Gen7DeviceNodeFirmwareUpdate device, int packetCount, IProgress<Gen7DeviceNodeFirmwareUpdate> progress,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var sent = 0;
            await foreach (var packet in packets.WithCancellation(cancellationToken))
            {
                yield return packet;
                // Progress is scaled from packets sent to device.PacketCount, and the long cast
                // keeps the product from overflowing int. With 3 packets and a PacketCount of 6,
                // the values are 2, 4, 6. With 3 packets and a PacketCount of 2, integer division
                // gives 0, 1, 2. packetCount is at least 1, so the division is always defined.
                device.Progress = (int)((long)++sent * device.PacketCount / packetCount);
                progress?.Report(device);
            }
        }

        /// <summary>After a lost connection, tries again every few seconds for as long as the client lives.</summary>
        private sealed class RetryForever : IRetryPolicy
        {
            /// <summary>
            /// The delay grows by one second per failed attempt up to five: 1, 2, 3, 4, 5, 5 and so
            /// on. It never returns null, so reconnect attempts never stop.
            /// </summary>
            public TimeSpan? NextRetryDelay(RetryContext retryContext) =>
                TimeSpan.FromSeconds(Math.Min(5, retryContext.PreviousRetryCount + 1));
        }
    }
}
