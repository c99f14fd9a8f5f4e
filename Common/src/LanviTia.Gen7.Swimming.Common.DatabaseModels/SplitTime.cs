using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>The time of one length of a lane (Length int.MaxValue marks a touch after the finish).</summary>
    public class SplitTime : ModelBase
    {
        private bool _disregardThisSplit;
        private TimingEventEnd _end;
        private int _length;
        private TimeSpan? _padTime;
        private TimeSpan? _relayTime;

        public int LaneId { get; set; }

        /// <summary>Number of the length this split ends (1 = first length).</summary>
        public int Length { get => _length; set => SetProperty(ref _length, value); }

        /// <summary>End of the pool where the length ends.</summary>
        public TimingEventEnd End { get => _end; set => SetProperty(ref _end, value); }

        /// <summary>Race time of the touch at the end of the length.</summary>
        public TimeSpan? PadTime { get => _padTime; set => SetProperty(ref _padTime, value); }

        /// <summary>Relay take-off of the next swimmer relative to this touch (negative: early).</summary>
        public TimeSpan? RelayTime { get => _relayTime; set => SetProperty(ref _relayTime, value); }

        public bool DisregardThisSplit { get => _disregardThisSplit; set => SetProperty(ref _disregardThisSplit, value); }

        /// <summary>The lane, set by the client after loading.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Lane Lane { get; set; }
    }
}
