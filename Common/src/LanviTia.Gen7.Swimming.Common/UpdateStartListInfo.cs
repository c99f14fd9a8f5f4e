using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>A start list received from meet management, for a session.</summary>
    public record UpdateStartListInfo
    {
        public UpdateStartListInfo()
        {
        }

        public UpdateStartListInfo(int sessionId, StartList startList)
        {
            SessionId = sessionId;
            StartList = startList;
        }

        public int SessionId { get; set; }
        public StartList StartList { get; set; }
    }
}
