using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>A batch of event results; IsComplete marks the last (or a request for the whole event).</summary>
    public record CompleteResultsUpdatedEventInfo
    {
        public CompleteResultsUpdatedEventInfo()
        {
        }

        public CompleteResultsUpdatedEventInfo(MeetMgmtEventResults results, bool isComplete)
        {
            Results = results;
            IsComplete = isComplete;
        }

        public MeetMgmtEventResults Results { get; set; }
        public bool IsComplete { get; set; }
    }
}
