namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Pushed when a session's event sequence changed; FromMm when meet management sent it.</summary>
    public record EventSequenceUpdatedEventInfo
    {
        public bool FromMm { get; set; }
    }
}
