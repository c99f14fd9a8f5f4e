// Stand-in for the timer's hardware side: the timer's data (meets down to splits, teams, settings, licence file), kept in memory.
using System.Text.Json;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Settings;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    /// <summary>
    /// The timer's data. Meets hold their sessions, events, heats, lanes and splits (children only, no parent
    /// references); callers lock <see cref="Sync"/> and hand out copies made by <see cref="Copy{T}"/>.
    /// </summary>
    public sealed class TimerStore
    {
        private static readonly JsonSerializerOptions JsonOptions = new();
        private int _nextId = 1;

        public object Sync { get; } = new();

        public List<SwimMeet> Meets { get; } = new();

        public List<Team> Teams { get; } = new();

        /// <summary>Events outside any session: the test race (event 0) raced when no heat is current.</summary>
        public List<SwimEvent> LooseEvents { get; } = new();

        public SwimmingSettings Settings { get; set; } = new();

        public SwimmingSettings UserDefaults { get; set; } = new();

        /// <summary>The licence file; null until one is written.</summary>
        public byte[] LicenseFile { get; set; }

        public byte[] SerialConfigFile { get; set; }

        /// <summary>The kind of timing hardware the timer reports.</summary>
        public BackplaneType BackplaneType { get; init; }

        /// <summary>State the hardware-only commands name (measure mode, scoreboard intensity, ...), by command.</summary>
        public Dictionary<string, object> HardwareState { get; } = new();

        /// <summary>What meet management sent through the clients (start lists, results, team scores).</summary>
        public List<object> MeetMgmtData { get; } = new();

        public List<PaceClockWorkout> Workouts { get; } = new();

        public IEnumerable<Session> Sessions => Meets.SelectMany(m => m.Sessions);

        public IEnumerable<SwimEvent> Events => Sessions.SelectMany(s => s.Events).Concat(LooseEvents);

        public IEnumerable<SwimHeat> Heats => Events.SelectMany(e => e.Heats);

        public int NextId() => _nextId++;

        public SwimMeet FindMeet(int id) => Meets.FirstOrDefault(m => m.Id == id);

        public Session FindSession(int id) => Sessions.FirstOrDefault(s => s.Id == id);

        public SwimEvent FindEvent(int id) => Events.FirstOrDefault(e => e.Id == id);

        public SwimHeat FindHeat(int id) => Heats.FirstOrDefault(h => h.Id == id);

        public Lane FindLane(int heatId, int laneId) => FindHeat(heatId)?.Lanes.FirstOrDefault(l => l.Id == laneId);

        public Team FindTeam(int id) => Teams.FirstOrDefault(t => t.Id == id);

        public PaceClockWorkoutGroup FindGroup(int id) => Workouts.SelectMany(w => w.Groups).FirstOrDefault(g => g.Id == id);

        /// <summary>
        /// A detached copy with the related data the includes name (navigation paths such as "Lanes.SplitTimes",
        /// "SwimMeet"); other related collections come empty.
        /// </summary>
        public T Copy<T>(T entity, params string[] includes) where T : class
        {
            if (entity == null)
            {
                return null;
            }

            var copy = JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(entity, JsonOptions), JsonOptions);
            Trim(copy, includes ?? Array.Empty<string>());
            return copy;
        }

        /// <summary>Gives new ids to the entity and everything below it that has none yet.</summary>
        public void AssignIds(object entity)
        {
            switch (entity)
            {
                case SwimMeet meet:
                    meet.Id = meet.Id == 0 ? NextId() : meet.Id;
                    meet.RecordTags.Where(t => t.Id == 0).ToList().ForEach(t => t.Id = NextId());
                    meet.Sessions.ForEach(s => { s.SwimMeetId = meet.Id; AssignIds(s); });
                    break;
                case Session session:
                    session.Id = session.Id == 0 ? NextId() : session.Id;
                    WholeSettings(session);
                    session.Events.ForEach(e => { e.SessionId = session.Id; AssignIds(e); });
                    break;
                case SwimEvent swimEvent:
                    swimEvent.Id = swimEvent.Id == 0 ? NextId() : swimEvent.Id;
                    swimEvent.RecordTimes.ForEach(r => { r.Id = r.Id == 0 ? NextId() : r.Id; r.SwimEventId = swimEvent.Id; });
                    swimEvent.Heats.ForEach(h => { h.SwimEventId = swimEvent.Id; AssignIds(h); });
                    break;
                case SwimHeat heat:
                    heat.Id = heat.Id == 0 ? NextId() : heat.Id;
                    heat.Lanes.ForEach(l => { l.SwimHeatId = heat.Id; AssignIds(l); });
                    break;
                case Lane lane:
                    lane.Id = lane.Id == 0 ? NextId() : lane.Id;
                    lane.SplitTimes.ForEach(s => { s.Id = s.Id == 0 ? NextId() : s.Id; s.LaneId = lane.Id; });
                    break;
                case Team team:
                    team.Id = team.Id == 0 ? NextId() : team.Id;
                    team.Athletes.ForEach(a => { a.Id = a.Id == 0 ? NextId() : a.Id; a.TeamId = team.Id; });
                    break;
                case PaceClockWorkoutGroup group:
                    group.Id = group.Id == 0 ? NextId() : group.Id;
                    group.Sets.ForEach(s => { s.Id = s.Id == 0 ? NextId() : s.Id; s.PaceClockWorkoutGroupId = group.Id; });
                    break;
            }
        }

        /// <summary>Places of a heat by official finish time (ties share a place; disqualified and no-shows get none).</summary>
        public static void PlaceHeat(SwimHeat heat)
        {
            var placed = heat.Lanes.Where(l => l.OfficialFinishTime != null && !l.IsDisqualified && !l.IsNoShow)
                .OrderBy(l => l.OfficialFinishTime).ToList();
            heat.Lanes.ForEach(l => l.Place = null);
            for (var i = 0; i < placed.Count; i++)
            {
                placed[i].Place = i > 0 && placed[i].OfficialFinishTime == placed[i - 1].OfficialFinishTime ? placed[i - 1].Place : i + 1;
            }
        }

        private void Trim(object entity, string[] includes)
        {
            switch (entity)
            {
                case SwimMeet meet:
                    meet.Sessions = Keep(meet.Sessions, includes, nameof(SwimMeet.Sessions));
                    break;
                case Session session:
                    session.Events = Keep(session.Events, includes, nameof(Session.Events));
                    session.SwimMeet = Has(includes, nameof(Session.SwimMeet))
                        ? Copy(FindMeet(session.SwimMeetId), Sub(includes, nameof(Session.SwimMeet)))
                        : null;
                    break;
                case SwimEvent swimEvent:
                    swimEvent.Heats = Keep(swimEvent.Heats, includes, nameof(SwimEvent.Heats));
                    swimEvent.RecordTimes = Keep(swimEvent.RecordTimes, includes, nameof(SwimEvent.RecordTimes));
                    break;
                case SwimHeat heat:
                    heat.Lanes = Keep(heat.Lanes, includes, nameof(SwimHeat.Lanes));
                    heat.SwimEvent = Has(includes, nameof(SwimHeat.SwimEvent))
                        ? Copy(FindEvent(heat.SwimEventId), Sub(includes, nameof(SwimHeat.SwimEvent)))
                        : null;
                    break;
                case Lane lane:
                    lane.SplitTimes = Keep(lane.SplitTimes, includes, nameof(Lane.SplitTimes));
                    lane.RelayAthletes.ForEach(r => r.Athlete = FindAthlete(r.AthleteId));
                    lane.Athlete = FindAthlete(lane.AthleteId);
                    var laneTeam = FindTeam((lane.Athlete ?? lane.RelayAthletes.FirstOrDefault()?.Athlete)?.TeamId ?? 0);
                    lane.Team = laneTeam == null ? null : new Team { Id = laneTeam.Id, SwimMeetId = laneTeam.SwimMeetId, FullName = laneTeam.FullName, Abbreviation = laneTeam.Abbreviation };
                    break;
                case Team team:
                    team.Athletes = Keep(team.Athletes, includes, nameof(Team.Athletes));
                    break;
            }
        }

        /// <summary>
        /// The session's settings carry its id, one lane set-up per course and scoreboard mappings: the timer's
        /// defaults for those it came without.
        /// </summary>
        private void WholeSettings(Session session)
        {
            var defaults = Settings.GetSessionSpecificCopy();
            session.Settings.Id = session.Id;
            if (session.Settings.PerCourseLaneMappings.Count == 0)
            {
                session.Settings.PerCourseLaneMappings = defaults.PerCourseLaneMappings;
            }

            if (session.Settings.ScoreboardMappings.Count == 0)
            {
                session.Settings.ScoreboardMappings = defaults.ScoreboardMappings;
            }
        }

        /// <summary>A copy of the athlete (null when not known).</summary>
        private Athlete FindAthlete(int? athleteId) => Copy(Teams.SelectMany(t => t.Athletes).FirstOrDefault(a => a.Id == athleteId));

        private List<TItem> Keep<TItem>(List<TItem> items, string[] includes, string navigation)
        {
            if (!Has(includes, navigation))
            {
                return new List<TItem>();
            }

            var sub = Sub(includes, navigation);
            items.ForEach(item => Trim(item, sub));
            return items;
        }

        private static bool Has(string[] includes, string navigation) =>
            includes.Any(i => i == navigation || i.StartsWith(navigation + ".", StringComparison.Ordinal));

        private static string[] Sub(string[] includes, string navigation) =>
            includes.Where(i => i.StartsWith(navigation + ".", StringComparison.Ordinal)).Select(i => i[(navigation.Length + 1)..]).ToArray();
    }
}
