namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Moves a running group on to its next set.</summary>
    public record PaceClockAdvanceSetRequest
    {
        public PaceClockAdvanceSetRequest()
        {
        }

        public PaceClockAdvanceSetRequest(int groupId)
        {
            GroupId = groupId;
        }

        public int GroupId { get; set; }
    }
}
