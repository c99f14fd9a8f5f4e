using LanviTia.Gen7.Swimming.Common.Settings;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>
    /// A session's scoreboard channel mapping, with the editing state the mapping dialog uses to
    /// swap modules between channels.
    /// </summary>
    public class SessionSpecificScoreboardMapping : ScoreboardMapping
    {
        private bool _justChanged;
        private int? _lastMapping;

        /// <summary>The module before the current edit.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int? LastMapping { get => _lastMapping; set => SetProperty(ref _lastMapping, value); }

        /// <summary>The module was just changed by a swap with another channel.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool JustChanged { get => _justChanged; set => SetProperty(ref _justChanged, value); }

        /// <summary>A copy with the same values and no change subscribers.</summary>
        public SessionSpecificScoreboardMapping Clone()
        {
            return new SessionSpecificScoreboardMapping
            {
                ChannelNumber = ChannelNumber,
                MappedModule = MappedModule,
                Description = Description,
                RemapDisabled = RemapDisabled,
                LastMapping = LastMapping,
                JustChanged = JustChanged
            };
        }
    }
}
