namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Moves a running group back to its previous set.</summary>
    public record PaceClockReverseSetRequest
    {
        public PaceClockReverseSetRequest()
        {
        }

        public PaceClockReverseSetRequest(int groupId)
        {
            GroupId = groupId;
        }

        public int GroupId { get; set; }
    }
}
