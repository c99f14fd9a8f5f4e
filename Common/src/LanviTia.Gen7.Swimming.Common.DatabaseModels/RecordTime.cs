using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>A record or time standard of an event, tagged by a meet's record tag code.</summary>
    public class RecordTime : ModelBase
    {
        private string _code;
        private bool _hidden;
        private bool _isTimeStandard;
        private int _order;
        private string _originalCode;
        private TimeSpan? _time;
        private bool _usedForScoreboard;

        public int SwimEventId { get; set; }

        public string Code { get => _code; set => SetProperty(ref _code, value); }

        /// <summary>The code when editing began, so a renamed tag still finds its record times.</summary>
        public string OriginalCode { get => _originalCode; set => SetProperty(ref _originalCode, value); }

        public TimeSpan? Time { get => _time; set => SetProperty(ref _time, value); }

        public bool IsTimeStandard { get => _isTimeStandard; set => SetProperty(ref _isTimeStandard, value); }

        public bool UsedForScoreboard { get => _usedForScoreboard; set => SetProperty(ref _usedForScoreboard, value); }

        public int Order { get => _order; set => SetProperty(ref _order, value); }

        /// <summary>Editor state: the time's tag no longer exists in the meet.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool Hidden { get => _hidden; set => SetProperty(ref _hidden, value); }
    }
}
