namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Starts the listed groups; an empty list starts all groups.</summary>
    public record PaceClockStartGroupsRequest
    {
        public PaceClockStartGroupsRequest()
        {
        }

        public PaceClockStartGroupsRequest(List<int> groupIds)
        {
            GroupIds = groupIds ?? new List<int>();
        }

        public List<int> GroupIds { get; set; } = new();
    }
}
