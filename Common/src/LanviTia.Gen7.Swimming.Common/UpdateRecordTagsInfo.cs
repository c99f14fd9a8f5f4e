/*
 * Bundles a meet id with that meet's complete record tag list into one message, built either empty
 * or from both values.
 */
namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The full set of record tags of a meet.</summary>
    public record UpdateRecordTagsInfo
    {
        public UpdateRecordTagsInfo()
        {
        }

        public UpdateRecordTagsInfo(int swimMeetId, List<RecordTag> recordTags)
        {
            SwimMeetId = swimMeetId;
            RecordTags = recordTags;
        }

        public int SwimMeetId { get; set; }
        /// <summary>
        /// Starts empty rather than null, but the two-argument constructor stores the caller's list
        /// as is.
        /// </summary>
        public List<RecordTag> RecordTags { get; set; } = new();
    }
}
