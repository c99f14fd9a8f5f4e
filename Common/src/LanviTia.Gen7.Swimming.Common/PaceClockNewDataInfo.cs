namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Tells the pace clocks that new workout data was loaded on the timer.</summary>
    public record PaceClockNewDataInfo
    {
    }
}
