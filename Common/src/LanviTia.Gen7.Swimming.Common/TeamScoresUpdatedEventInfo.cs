using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>A batch of team scores; IsComplete marks the last (or a request for all).</summary>
    public record TeamScoresUpdatedEventInfo
    {
        public TeamScoresUpdatedEventInfo()
        {
        }

        public TeamScoresUpdatedEventInfo(MeetMgmtTeamScores teamScores, bool isComplete)
        {
            TeamScores = teamScores;
            IsComplete = isComplete;
        }

        public MeetMgmtTeamScores TeamScores { get; set; }
        public bool IsComplete { get; set; }
    }
}
