namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Pushed when the timer's current event (and heat) changed.</summary>
    public record CurrentEventHeatChangeEventInfo
    {
        public int? EventNumber { get; set; }
    }
}
