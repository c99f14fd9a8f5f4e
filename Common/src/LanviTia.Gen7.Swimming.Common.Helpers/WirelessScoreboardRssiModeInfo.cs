namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Turns the wireless scoreboard's signal-strength display on or off.</summary>
    public record WirelessScoreboardRssiModeInfo
    {
        public WirelessScoreboardRssiModeInfo()
        {
        }

        public WirelessScoreboardRssiModeInfo(bool rssiMode)
        {
            RssiMode = rssiMode;
        }

        public bool RssiMode { get; set; }
    }
}
