/*
 * A record carrying one group id, so two requests with the same GroupId compare equal.
 */
namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Deletes a group of the current workout.</summary>
    public record PaceClockDeleteGroupRequest
    {
        /// <summary>
        /// Leaves GroupId at 0 until it is set.
        /// </summary>
        public PaceClockDeleteGroupRequest()
        {
        }

        public PaceClockDeleteGroupRequest(int groupId)
        {
            GroupId = groupId;
        }

        public int GroupId { get; set; }
    }
}
