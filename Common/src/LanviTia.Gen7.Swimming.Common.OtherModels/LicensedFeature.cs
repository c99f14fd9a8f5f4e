namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>One licensed feature of a timer, e.g. "SCBD_OUTPUT_OMEGA".</summary>
    public class LicensedFeature
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>How many of the item are licensed.</summary>
        public int Count { get; set; }

        /// <summary>When the licence ends (its Base entry's expiry); a feature without one counts as not licensed.</summary>
        public DateTimeOffset? Expiration { get; set; }
    }
}
