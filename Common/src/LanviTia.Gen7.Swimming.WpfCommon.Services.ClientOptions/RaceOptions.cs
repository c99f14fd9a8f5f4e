namespace LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions
{
    /// <summary>Options of a race (flags).</summary>
    [Flags]
    public enum RaceOptions
    {
        None = 0,

        /// <summary>Far-end split times are taken.</summary>
        RequestSplits = 1
    }
}
