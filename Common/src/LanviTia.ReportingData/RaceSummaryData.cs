namespace LanviTia.ReportingData
{
    /// <summary>One row of the race summary report: one lane of a race with its result.</summary>
    public class RaceSummaryData
    {
        public string MeetTitle { get; set; }

        public int EventNumber { get; set; }

        /// <summary>The event's description and round, e.g. "Girls 100 Freestyle Finals".</summary>
        public string EventDescription { get; set; }

        public int HeatNumber { get; set; }

        public int RaceNumber { get; set; }

        public DateTime? RaceStartTime { get; set; }

        public int LaneNumber { get; set; }

        /// <summary>The place, or a mark such as "DQ", "NS" or "EX".</summary>
        public string Place { get; set; }

        public string Name { get; set; }

        public string Team { get; set; }

        /// <summary>The final time as displayed, e.g. "1:02.34".</summary>
        public string FinalTime { get; set; }

        /// <summary>The backup button times as displayed.</summary>
        public string BackupTimes { get; set; }

        /// <summary>The split times as displayed, in order.</summary>
        public string Splits { get; set; }

        public string StartReaction { get; set; }
    }
}
