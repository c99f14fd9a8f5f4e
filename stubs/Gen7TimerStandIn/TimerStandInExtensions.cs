// Stand-in for the timer's hardware side: its registration in the timing server, with the demo meet in demo mode.
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.FakeData;
using Microsoft.Extensions.DependencyInjection;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    public static class TimerStandInExtensions
    {
        /// <summary>
        /// The timer's data, race and pace clocks (the hub is mapped by the server) on that backplane, with the serial configuration
        /// file read as if uploaded (none: null); demo mode starts with a demo meet.
        /// </summary>
        public static IServiceCollection AddGen7TimerStandIn(this IServiceCollection services, bool demo, BackplaneType backplaneType,
            string serialConfigFile)
        {
            services.AddSingleton(new TimerStore
            {
                BackplaneType = backplaneType, SerialConfigFile = serialConfigFile == null ? null : File.ReadAllBytes(serialConfigFile)
            });
            services.AddSingleton<PaceClockService>();
            services.AddSingleton<InputService>();
            services.AddSingleton(provider =>
            {
                var race = ActivatorUtilities.CreateInstance<RaceService>(provider);
                if (demo)
                {
                    SeedDemoMeet(provider.GetRequiredService<TimerStore>(), race);
                }

                return race;
            });
            return services;
        }

        /// <summary>
        /// A meet of four teams with one session of individual and relay events, two heats each, raced on two courses: the
        /// first heat of the first event on course 1, of the second on course 2.
        /// </summary>
        private static void SeedDemoMeet(TimerStore store, RaceService race)
        {
            lock (store.Sync)
            {
                var meet = new SwimMeet { Title = "Demo Meet", StartDate = DateTime.Today, EndDate = DateTime.Today };
                var session = new Session { SessionNumber = 1, StartTime = DateTime.Today.AddHours(9), Tag = "Demo" };
                session.Settings.PoolUnit = PoolUnit.Yards;
                meet.Sessions.Add(session);
                var events = new (Gender Gender, int Distance, Stroke Stroke, bool IsRelay)[]
                {
                    (Gender.Girls, 200, Stroke.Freestyle, false), (Gender.Boys, 200, Stroke.Freestyle, false),
                    (Gender.Girls, 50, Stroke.Freestyle, false), (Gender.Boys, 50, Stroke.Freestyle, false),
                    (Gender.Girls, 100, Stroke.Backstroke, false), (Gender.Boys, 100, Stroke.Backstroke, false),
                    (Gender.Girls, 200, Stroke.Freestyle, true), (Gender.Boys, 200, Stroke.Freestyle, true)
                };
                for (var i = 0; i < events.Length; i++)
                {
                    var (gender, distance, stroke, isRelay) = events[i];
                    var swimEvent = new SwimEvent
                    {
                        EventNumber = i + 1, Order = i + 1, Gender = gender, Distance = distance, Stroke = stroke, IsRelay = isRelay,
                        PoolLength = session.Settings.PoolLength, PoolUnit = session.Settings.PoolUnit
                    };
                    swimEvent.Heats.Add(TimerHub.NewHeat(swimEvent, 1, session.Settings.LanesInPool));
                    swimEvent.Heats.Add(TimerHub.NewHeat(swimEvent, 2, session.Settings.LanesInPool));
                    session.Events.Add(swimEvent);
                }

                store.AssignIds(meet);
                store.Meets.Add(meet);

                var teams = MeetGenerator.GetTeams(4, 12, 12);
                foreach (var team in teams)
                {
                    team.Id = 0;
                    team.SwimMeetId = meet.Id;
                    team.Athletes.ForEach(a => a.Id = 0);
                    store.AssignIds(team);
                    store.Teams.Add(team);
                }

                // Each lane gets a swimmer of the event's gender (a relay four of one team), none swimming twice in an event.
                foreach (var swimEvent in session.Events)
                {
                    var swimmers = teams.SelectMany(t => t.Athletes).Where(a => a.Gender == swimEvent.Gender).ToList();
                    var lanes = swimEvent.Heats.SelectMany(h => h.Lanes).ToList();
                    for (var l = 0; l < lanes.Count; l++)
                    {
                        if (!swimEvent.IsRelay)
                        {
                            lanes[l].AthleteId = swimmers[l % swimmers.Count].Id;
                            continue;
                        }

                        var team = teams[l % teams.Count].Athletes.Where(a => a.Gender == swimEvent.Gender).ToList();
                        lanes[l].RelayAthletes.AddRange(team.Skip(l / teams.Count * 4 % team.Count).Take(4)
                            .Select(a => new RelayAthlete { AthleteId = a.Id }));
                    }
                }

                race.SetCurrentHeat(1, session.Events[0].Heats[0].Id);
                race.SetCurrentHeat(2, session.Events[1].Heats[0].Id);
            }
        }
    }
}
