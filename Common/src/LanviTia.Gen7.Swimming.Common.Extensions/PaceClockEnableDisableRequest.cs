namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Links the pace clocks to the timer (true) or unlinks them (false).</summary>
    public record PaceClockEnableDisableRequest
    {
        public PaceClockEnableDisableRequest()
        {
        }

        public PaceClockEnableDisableRequest(bool enable)
        {
            Enable = enable;
        }

        public bool Enable { get; set; }
    }
}
