/*
 * Message record for one step of sending a session's event order, with Stage naming the step.
 */
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>One stage of sending a session's event sequence: clear, a chunk of events, finalize.</summary>
    public record UpdateEventsSequenceForSessionInfo
    {
        public UpdateEventsSequenceForSessionInfo()
        {
        }

        public UpdateEventsSequenceForSessionInfo(int sessionId, IEnumerable<SwimEvent> events, EventSequenceUpdateStage stage)
        {
            SessionId = sessionId;
            // ToList copies into a new list, detaching it from the caller's collection and running
            // a lazy query once; null gives an empty list.
            Events = events?.ToList() ?? new List<SwimEvent>();
            Stage = stage;
        }

        public int SessionId { get; set; }
        public List<SwimEvent> Events { get; set; } = new();
        public EventSequenceUpdateStage Stage { get; set; }
    }
}
