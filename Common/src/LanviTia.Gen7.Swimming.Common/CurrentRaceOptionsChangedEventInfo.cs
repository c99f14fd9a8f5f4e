using LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The race options now in force on the timer (pushed to the clients).</summary>
    public record CurrentRaceOptionsChangedEventInfo
    {
        public RaceOptions RaceOptions { get; set; }
    }
}
