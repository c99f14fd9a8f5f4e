using LanviTia.CommonData.Enums;

namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>The results of an event as sent by the meet-management program, for the scoreboard.</summary>
    public class MeetMgmtEventResults
    {
        public int EventNumber { get; set; }

        public EventRound EventRound { get; set; }

        public string Title { get; set; }

        /// <summary>The results include the heats up to this one.</summary>
        public int ThroughHeat { get; set; }

        public List<MeetMgmtResultLine> ResultLines { get; set; } = new();
    }

    /// <summary>One swimmer's or relay's line of event results.</summary>
    public class MeetMgmtResultLine
    {
        public int Place { get; set; }

        public string Name { get; set; }

        public string Team { get; set; }

        /// <summary>The result as meet management formatted it, e.g. "1:02.34" or "DQ".</summary>
        public string Time { get; set; }
    }
}
