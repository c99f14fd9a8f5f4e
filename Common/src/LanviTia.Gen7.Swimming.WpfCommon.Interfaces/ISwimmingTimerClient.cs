using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>
    /// The swimming functions of a timer connection. Get methods take the names of the related data to load
    /// with the result (navigation paths such as "Lanes.SplitTimes").
    /// </summary>
    public interface ISwimmingTimerClient : ITimerClient, ITimerSwimmingFunctions
    {
        Task AddAthleteAsync(Athlete athlete, int teamId);

        Task AddTeamAsync(Team team, int swimMeetId);

        Task ClearAdcLaneAsync(ClearAdcLaneInfo info);

        Task ClearAdcLaneTypeAsync(ClearAdcLaneTypeInfo info);

        /// <summary>Takes the swimmers' names off the lanes of the session's heats (the scoreboard shows none).</summary>
        Task ClearScoreboardNamesAsync(int sessionId);

        /// <summary>Closes and reopens the timer's meet-management port.</summary>
        Task CycleMmPortAsync();

        /// <summary>Flashes every speed light of a (zero-based) serial segment and reports which lanes answered.</summary>
        Task<FlashSpeedlightSegmentResult> FlashSpeedlightSegmentAsync(byte segmentId);

        Task<List<SerialCourseConfig>> GetAllSerialCourseConfigsAsync();

        Task<List<Gen7SerialSegment>> GetAllSerialSegmentsAsync();

        Task<List<SwimMeet>> GetAllSwimMeetsAsync();

        Task<List<Athlete>> GetAthletesForTeamAsync(int teamId);

        /// <summary>The serial system configuration file (JSON) in use, in packets.</summary>
        IAsyncEnumerable<DataPacket> GetCurrentSerialConfigFileAsync();

        /// <summary>The id of the serial course configuration a course uses (0 for none).</summary>
        Task<int> GetCurrentSerialCourseConfigAsync(GetCurrentCourseSerialCourseConfigInfo info);

        Task<SwimmingSettings> GetFactoryDefaultsAsync();

        /// <summary>The input types the last step response detected, per lane and end.</summary>
        Task<List<LaneInputDetectionStatus>> GetLaneDetectionStatusAsync(int courseId);

        /// <summary>The licence file stored on the timer (JSON), in packets; empty when none was written.</summary>
        IAsyncEnumerable<DataPacket> GetLicenseFileAsync();

        /// <summary>The names of the course's race log files.</summary>
        Task<List<string>> GetLogFileNamesAsync(int courseId);

        /// <summary>The raw log of a race as a zip file, in packets.</summary>
        IAsyncEnumerable<DataPacket> GetRawLogForEventHeatAsync(GetRawLogForEventHeatInfo info, CancellationToken cancellationToken);

        Task<Session> GetSessionAsync(int sessionId, params string[] includes);

        Task<SwimEvent> GetSwimEventAsync(int swimEventId, params string[] includes);

        Task<List<SwimEvent>> GetSwimEventsForSessionAsync(int sessionId, params string[] includes);

        Task<SwimHeat> GetSwimHeatAsync(int swimHeatId, params string[] includes);

        Task<List<SwimHeat>> GetSwimHeatsForEventAsync(int swimEventId, params string[] includes);

        Task<SwimMeet> GetSwimMeetAsync(int swimMeetId, params string[] includes);

        Task<List<Team>> GetTeamsForMeetAsync(int swimMeetId, params string[] includes);

        Task<SwimmingSettings> GetUserDefaultsAsync();

        Task PostByLaneForHeatAsync(PostByLaneForHeatInfo info);

        Task PostByPlaceForHeatAsync(PostByPlaceForHeatInfo info);

        Task RefreshStartNodePlugStatesAsync(int courseId);

        Task RemoveAthleteAsync(int athleteId);

        Task RemoveTeamAsync(int teamId);

        /// <summary>Races a logged race again on the course's current heat: its start, then its inputs at their race times.</summary>
        Task ReplayLogFileAsync(int courseId, string fileName);

        /// <summary>Asks meet management (through the timer) for the results of an event.</summary>
        Task RequestCompleteResultsAsync(CompleteResultsUpdatedEventInfo info);

        /// <summary>Asks meet management (through the timer) for the team scores.</summary>
        Task RequestTeamScoresAsync(TeamScoresUpdatedEventInfo info);

        Task SetBackstrokeStartReactionAsync(SetBackstrokeStartReactionInfo info);

        Task SetFalseStartAsync(SetFalseStartInfo info);

        Task SetScoreboardIntensityAsync(int intensity);

        Task SetScoreboardSelfTestModeAsync(ScoreboardSelfTestModeInfo info);

        /// <summary>Makes these settings the user defaults.</summary>
        Task SetSettingsAsDefaultsAsync(SwimmingSettings settings);

        Task SetSwimMeetArchiveAsync(int swimMeetId, bool isArchived);

        Task SetTimeOfDayOptions(int courseId, bool use24HourClock, bool showSecondsOnTimeOfDay);

        Task SetWirelessScoreboardRssiModeAsync(WirelessScoreboardRssiModeInfo info);

        Task ShowDefsOnScoreboardAsync(ShowDefsOnScoreboardInfo info);

        Task StartAdcStreamsAsync(StartAdcStreamsInfo info);

        Task StartStepResponseAsync(StartStepResponseInfo info);

        Task StopAdcStreamsAsync(StopAdcStreamsInfo info);

        Task SyncTimeOfDayToServerAsync(SyncTimeOfDayToServerInfo info);

        Task TestBeeperAsync(byte volume);

        Task UnlockIh232Async(UnlockIh232Info info);

        Task UpdateAthleteAsync(Athlete athlete);

        /// <summary>Hands event results received from meet management to the timer.</summary>
        Task UpdateCompleteResultsAsync(CompleteResultsUpdatedEventInfo info);

        Task UpdateEventsSequenceForSessionAsync(UpdateEventsSequenceForSessionInfo info);

        /// <summary>Stores a licence file (JSON) on the timer, in packets.</summary>
        Task UpdateLicenseFileAsync(IAsyncEnumerable<DataPacket> data);

        Task UpdateRaceLaneBackupDiscardsAsync(UpdateRaceLaneBackupDiscardsInfo info);

        Task UpdateRaceLaneSplitTimeAsync(UpdateRaceLaneSplitTimeInfo info);

        Task UpdateRaceLaneTimeAsync(UpdateRaceLaneTimeInfo info);

        Task UpdateRacePlaceAdjustmentFlagAsync(UpdateRaceLanePlaceAdjustmentInfo info);

        Task UpdateRacePromoteBackupAsync(UpdateRacePromoteBackupInfo info);

        Task UpdateRaceRestoreOriginalPadAsync(UpdateRaceRestoreOriginalPadInfo info);

        Task UpdateRecordTagsAsync(UpdateRecordTagsInfo info);

        Task UpdateSessionAsync(UpdateSessionInfo info);

        Task UpdateSessionSettingsAsync(UpdateSessionSettingsInfo info);

        /// <summary>Hands a start list received from meet management to the timer.</summary>
        Task UpdateStartListAsync(UpdateStartListInfo info);

        Task UpdateSwimMeetAsync(UpdateSwimMeetInfo info);

        Task UpdateSwimmingSettingsAsync(SwimmingSettings settings);

        Task UpdateTeamAsync(Team team);

        /// <summary>Hands team scores received from meet management to the timer.</summary>
        Task UpdateTeamScoresAsync(TeamScoresUpdatedEventInfo info);

        Task UpdateWirelessSettings(WirelessSettingsInfo info);
    }
}
