using System.Globalization;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models
{
    /// <summary>
    /// One input of the timer's raw race log. A log line holds, tab separated: time of day (HH:mm:ss.fff), race
    /// time (hh:mm:ss.fff), lane (0: the whole course), end, input type and the input's state (True: made).
    /// </summary>
    public class RaceLogLineItem
    {
        private static readonly string[] TimeFormats = { @"hh\:mm\:ss\.fff", @"h\:mm\:ss\.fff", @"hh\:mm\:ss" };

        public TimeSpan TimeOfDay { get; set; }

        public TimeSpan RaceTime { get; set; }

        public int LaneNumber { get; set; }

        public TimingEventEnd End { get; set; }

        public TimingEventType EventType { get; set; }

        public bool SensorState { get; set; }

        /// <summary>The item of a log line; null for a line that is not a log item (e.g. a header or a blank line).</summary>
        public static RaceLogLineItem Parse(string line)
        {
            var fields = line?.Split('\t');
            if (fields is not { Length: 6 }
                || !TimeSpan.TryParseExact(fields[0].Trim(), TimeFormats, CultureInfo.InvariantCulture, out var timeOfDay)
                || !TimeSpan.TryParseExact(fields[1].Trim(), TimeFormats, CultureInfo.InvariantCulture, out var raceTime)
                || !int.TryParse(fields[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var lane)
                || !Enum.TryParse<TimingEventEnd>(fields[3].Trim(), true, out var end)
                || !Enum.TryParse<TimingEventType>(fields[4].Trim(), true, out var eventType)
                || !bool.TryParse(fields[5].Trim(), out var state))
            {
                return null;
            }

            return new RaceLogLineItem
            {
                TimeOfDay = timeOfDay, RaceTime = raceTime, LaneNumber = lane, End = end, EventType = eventType, SensorState = state
            };
        }
    }
}
