using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.FakeData
{
    /// <summary>Makes up a swum heat for demo mode: lanes with swimmers, splits, relay take-offs, finish and backup times.</summary>
    public static class RaceGenerator
    {
        private const int PoolLength = 25;

        /// <summary>
        /// A finished heat in a 25 yard (or meter) pool: every lane has a start reaction, one split per
        /// length (race time of each touch, relay take-offs at the leg changes), an official finish,
        /// three backup times and its place. Swimmers are drawn from the athletes of the heat's gender.
        /// </summary>
        public static SwimHeat GetHeat(int eventNumber, int heatNumber, int laneCount, Gender gender, int distance, Stroke stroke,
            bool isRelay, bool yards, List<Athlete> athletes)
        {
            var random = Random.Shared;
            var lengths = Math.Max(1, distance / PoolLength);
            var startEnd = lengths % 2 == 0 ? TimingEventEnd.NearEnd : TimingEventEnd.FarEnd;
            var otherEnd = startEnd == TimingEventEnd.NearEnd ? TimingEventEnd.FarEnd : TimingEventEnd.NearEnd;
            var swimEvent = new SwimEvent
            {
                EventNumber = eventNumber, Distance = distance, Gender = gender, Stroke = stroke, IsRelay = isRelay,
                PoolLength = PoolLength, PoolUnit = yards ? PoolUnit.Yards : PoolUnit.Meters, StartEnd = startEnd, Order = eventNumber
            };
            var heat = new SwimHeat
            {
                Id = heatNumber, HeatNumber = heatNumber, RaceNumber = heatNumber, SwimEvent = swimEvent, IsRelay = isRelay,
                Lengths = lengths, PoolLength = PoolLength, PoolUnit = swimEvent.PoolUnit, StartEnd = startEnd,
                FinishEnd = lengths % 2 == 0 ? startEnd : otherEnd, FirstLane = FirstLane.Zero, IsFinished = true
            };

            var pool = athletes.Where(a => a.Gender == gender).ToList();
            if (pool.Count == 0)
            {
                pool = athletes.ToList();
            }

            pool = pool.OrderBy(_ => random.Next()).ToList();
            var legLengths = Math.Max(1, lengths / 4);
            var splitId = 1;
            for (var laneNumber = 1; laneNumber <= laneCount; laneNumber++)
            {
                var lane = new Lane(laneNumber) { Id = laneNumber, SwimHeatId = heat.Id, SwimHeat = heat, IsActive = true };
                AssignSwimmers(lane, pool, isRelay, laneNumber - 1);

                // Seconds per length, by stroke, gender and unit, with each lane a little faster or slower.
                var pace = (13.2 + random.NextDouble() * 3.0) * StrokeFactor(stroke)
                           * (gender is Gender.Boys or Gender.Male ? 0.92 : 1.0) * (yards ? 1.0 : 1.11);
                var reaction = 0.55 + random.NextDouble() * 0.3;
                lane.StartReaction = Seconds(reaction);
                var raceTime = reaction;
                for (var length = 1; length <= lengths; length++)
                {
                    // The first length of each leg starts with a dive, later ones with a turn that tires the swimmer.
                    var legStart = (length - 1) % legLengths == 0;
                    raceTime += legStart ? pace - 1.4 : pace + 0.08 * ((length - 1) % legLengths) + (random.NextDouble() - 0.5) * 0.4;
                    var split = new SplitTime
                    {
                        Id = splitId++, LaneId = lane.Id, Lane = lane, Length = length, PadTime = Seconds(raceTime),
                        End = length % 2 == 1 ? otherEnd : startEnd
                    };
                    if (isRelay && length % legLengths == 0 && length < lengths && length / legLengths < 4)
                    {
                        // The next swimmer leaves shortly after the touch, now and then a little early.
                        split.RelayTime = Seconds(-0.03 + random.NextDouble() * 0.5);
                    }

                    lane.SplitTimes.Add(split);
                }

                lane.OfficialFinishTime = Seconds(raceTime);
                lane.BackupATime = Seconds(raceTime + 0.08 + random.NextDouble() * 0.25);
                lane.BackupBTime = Seconds(raceTime + 0.08 + random.NextDouble() * 0.25);
                lane.BackupCTime = Seconds(raceTime + 0.08 + random.NextDouble() * 0.25);
                heat.Lanes.Add(lane);
            }

            var place = 1;
            foreach (var lane in heat.Lanes.OrderBy(l => l.OfficialFinishTime))
            {
                lane.Place = place++;
            }

            return heat;
        }

        private static void AssignSwimmers(Lane lane, List<Athlete> pool, bool isRelay, int laneIndex)
        {
            if (pool.Count == 0)
            {
                return;
            }

            if (!isRelay)
            {
                lane.AthleteId = pool[laneIndex % pool.Count].Id;
                return;
            }

            // A relay is four swimmers of one team when the team has them.
            var teams = pool.GroupBy(a => a.TeamId).ToList();
            var team = teams[laneIndex % teams.Count].ToList();
            var first = laneIndex / teams.Count * 4;
            for (var leg = 0; leg < 4; leg++)
            {
                var athlete = team[(first + leg) % team.Count];
                lane.RelayAthletes.Add(new RelayAthlete { AthleteId = athlete.Id, Athlete = athlete });
            }
        }

        private static double StrokeFactor(Stroke stroke) => stroke switch
        {
            Stroke.Backstroke => 1.1,
            Stroke.Breaststroke => 1.22,
            Stroke.Butterfly => 1.05,
            Stroke.IndividualMedley => 1.12,
            _ => 1.0
        };

        private static TimeSpan Seconds(double seconds) => TimeSpan.FromMilliseconds(Math.Round(seconds * 1000));
    }
}
