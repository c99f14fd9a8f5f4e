using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.Common.Settings
{
    /// <summary>
    /// Which scoreboard module shows a data channel (lane times, running time, event and heat...).
    /// A module of null or -1 means the channel is not shown.
    /// </summary>
    public class ScoreboardMapping : ModelBase
    {
        private int _channelNumber;
        private string _description;
        private int? _mappedModule;
        private bool _remapDisabled;

        public int ChannelNumber { get => _channelNumber; set => SetProperty(ref _channelNumber, value); }

        public int? MappedModule { get => _mappedModule; set => SetProperty(ref _mappedModule, value); }

        /// <summary>What the channel shows, from the default table.</summary>
        public string Description { get => _description; set => SetProperty(ref _description, value); }

        /// <summary>The channel keeps its default module.</summary>
        public bool RemapDisabled { get => _remapDisabled; set => SetProperty(ref _remapDisabled, value); }
    }
}
