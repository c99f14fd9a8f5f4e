namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Pushed when the timer cleared the latched input values.</summary>
    public record AdcClearValuesEventInfo
    {
    }
}
