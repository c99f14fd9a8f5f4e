namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Turns start-reaction timing for backstroke events of a session on or off.</summary>
    public record SetBackstrokeStartReactionInfo
    {
        public SetBackstrokeStartReactionInfo()
        {
        }

        public SetBackstrokeStartReactionInfo(int sessionId, bool isBackstrokeStartReactionEnabled)
        {
            SessionId = sessionId;
            IsBackstrokeStartReactionEnabled = isBackstrokeStartReactionEnabled;
        }

        public int SessionId { get; set; }
        public bool IsBackstrokeStartReactionEnabled { get; set; }
    }
}
