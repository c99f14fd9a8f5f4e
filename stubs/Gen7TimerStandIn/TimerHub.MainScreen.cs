// Stand-in for the timer's hardware side: the race screen's operations (a lane's race distance, the scoreboard's state and names, race log replays).
using System.Globalization;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using Microsoft.AspNetCore.SignalR;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    public partial class TimerHub
    {
        /// <summary>The lane of the course's current heat swims that distance: the race service finishes it there.</summary>
        public async Task SetLaneRaceDistanceAsync(int courseId, int laneNumber, int distance)
        {
            var heatId = _race.GetCurrentHeat(courseId)?.Id ?? throw new HubException("The course has no current heat.");
            Locked(() => _store.FindHeat(heatId).Lanes.Where(l => l.LaneNumber == laneNumber).ToList().ForEach(l => l.RaceDistance = distance));
            await Clients.All.SendAsync(nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = heatId });
        }

        /// <summary>What the course's scoreboard shows; driving the board is the hardware's part, the state is kept.</summary>
        public void SetScoreboardStateAsync(int courseId, ScoreboardState state) => Acknowledge(state, $"{nameof(ScoreboardState)}:{courseId}");

        /// <summary>Takes the swimmers (the scoreboard's names) off every lane of the session's heats.</summary>
        public async Task ClearScoreboardNamesAsync(int sessionId)
        {
            var heatIds = Locked(() =>
            {
                var heats = _store.FindSession(sessionId)?.Events.SelectMany(e => e.Heats).ToList() ?? new();
                foreach (var lane in heats.SelectMany(h => h.Lanes))
                {
                    lane.AthleteId = null;
                    lane.RelayAthletes.Clear();
                }

                return heats.Select(h => h.Id).ToList();
            });
            foreach (var heatId in heatIds)
            {
                await Clients.All.SendAsync(nameof(SavedRaceUpdatedEvent), new SavedRaceUpdatedEventInfo { HeatId = heatId });
            }
        }

        /// <summary>The course's race logs, one file a race, oldest first.</summary>
        public List<string> GetLogFileNamesAsync(int courseId) => Locked(() => LoggedRaces(courseId).Select(r => LogFileName(courseId, r)).ToList());

        /// <summary>Starts the course's race as the log's start did, then gives it each logged input at its race time.</summary>
        public async Task ReplayLogFileAsync(int courseId, string fileName)
        {
            var raceNumber = Locked(() => LoggedRaces(courseId).FirstOrDefault(r => LogFileName(courseId, r) == fileName));
            var lines = _race.RaceLog(courseId, raceNumber)?.Select(l => l.Split('\t')).ToList() ?? throw new HubException($"No race log {fileName}.");
            await _race.StartAsync(courseId, Enum.Parse<TimingEventEnd>(lines[0][3]), TimeSpan.Zero);
            foreach (var fields in lines.Skip(1))
            {
                var time = TimeSpan.ParseExact(fields[1], @"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
                await _race.InjectEventAsync(new SimulatorInjectEventInfo(int.Parse(fields[2]), Enum.Parse<TimingEventEnd>(fields[3]),
                    Enum.Parse<TimingEventType>(fields[4]), bool.Parse(fields[5]), TimeSpan.FromTicks(time.Ticks / RaceService.TicksPerClockUnit), courseId));
            }
        }

        private static string LogFileName(int courseId, int raceNumber) => $"race_{courseId}_{raceNumber}.log";

        private IEnumerable<int> LoggedRaces(int courseId) =>
            _store.Heats.Select(h => h.RaceNumber).Where(r => r > 0).Distinct().OrderBy(r => r).Where(r => _race.RaceLog(courseId, r) != null);
    }
}
