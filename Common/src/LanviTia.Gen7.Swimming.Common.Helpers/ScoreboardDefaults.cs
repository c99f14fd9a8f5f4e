using LanviTia.Gen7.Swimming.Common.Settings;

namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>
    /// The standard scoreboard layout: which module shows each data channel. Module 15 is not
    /// used. Channels 14 (event/heat) and 15 (home/guest scores) on modules 12 and 13 are the
    /// normal order; the two swapped count as swapped.
    /// </summary>
    public static class ScoreboardDefaults
    {
        public const int RunningTimeChannel = 11;
        public const int TimeOfDayChannel = 12;
        public const int LengthsChannel = 13;
        public const int EventHeatChannel = 14;
        public const int HomeGuestChannel = 15;

        /// <summary>A new copy of the default table on each read, so callers may change it freely.</summary>
        public static List<ScoreboardMapping> DefaultMappings
        {
            get
            {
                var mappings = Enumerable.Range(1, 10)
                    .Select(lane => Mapping(lane, lane, $"Lane {lane}"))
                    .ToList();
                mappings.Add(Mapping(RunningTimeChannel, 11, "Running Time"));
                mappings.Add(Mapping(TimeOfDayChannel, 14, "Time of Day"));
                mappings.Add(Mapping(LengthsChannel, 16, "Lengths"));
                mappings.Add(Mapping(EventHeatChannel, 12, "Event / Heat"));
                mappings.Add(Mapping(HomeGuestChannel, 13, "Home / Guest Scores"));
                return mappings;
            }
        }

        /// <summary>The channels a single-line scoreboard can step through: the lanes, running time, time of day and event/heat.</summary>
        public static List<int> SingleLineChannels =>
            Enumerable.Range(1, 10).Concat(new[] { RunningTimeChannel, TimeOfDayChannel, EventHeatChannel }).ToList();

        private static ScoreboardMapping Mapping(int channel, int module, string description) =>
            new() { ChannelNumber = channel, MappedModule = module, Description = description };
    }
}
