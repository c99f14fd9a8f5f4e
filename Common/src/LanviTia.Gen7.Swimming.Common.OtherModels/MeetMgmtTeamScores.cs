namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>Team scores as sent by the meet-management program, for the scoreboard.</summary>
    public class MeetMgmtTeamScores
    {
        public Gender Gender { get; set; }

        /// <summary>The scores include the events up to this one (999: all events).</summary>
        public int ScoreThru { get; set; }

        public DateTime LastReceived { get; set; }

        public List<MeetMgmtTeamScore> Scores { get; set; } = new();
    }

    /// <summary>One team's line of the team scores.</summary>
    public class MeetMgmtTeamScore
    {
        public int Place { get; set; }

        public string Team { get; set; }

        public decimal Score { get; set; }
    }
}
