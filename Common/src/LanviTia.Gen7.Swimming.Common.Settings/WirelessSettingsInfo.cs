namespace LanviTia.Gen7.Swimming.Common.Settings
{
    /// <summary>The wireless scoreboard link settings, sent to the timer together.</summary>
    public record WirelessSettingsInfo
    {
        public WirelessSettingsInfo()
        {
        }

        public WirelessSettingsInfo(bool enableWireless, int wirelessChannel, int wirelessPan)
        {
            EnableWireless = enableWireless;
            WirelessChannel = wirelessChannel;
            WirelessPan = wirelessPan;
        }

        public bool EnableWireless { get; set; }

        /// <summary>The radio channel.</summary>
        public int WirelessChannel { get; set; }

        /// <summary>The personal area network id shared by the timer and its wireless boards.</summary>
        public int WirelessPan { get; set; }
    }
}
