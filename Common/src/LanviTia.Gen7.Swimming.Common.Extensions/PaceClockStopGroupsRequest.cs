namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Stops the listed groups; an empty list stops all groups.</summary>
    public record PaceClockStopGroupsRequest
    {
        public PaceClockStopGroupsRequest()
        {
        }

        public PaceClockStopGroupsRequest(List<int> groupIds)
        {
            GroupIds = groupIds ?? new List<int>();
        }

        public List<int> GroupIds { get; set; } = new();
    }
}
