/*
 * Carries an edited split time for one lane of one heat: the heat and lane ids locate the lane,
 * SplitTimeId picks the split, and Time is its new value.
 */
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Replaces the time of one split of a lane.</summary>
    public record UpdateRaceLaneSplitTimeInfo
    {
        public UpdateRaceLaneSplitTimeInfo()
        {
        }

        /// <summary>
        /// Time and timingEventType come before splitTimeId here, so positional arguments must
        /// follow this order.
        /// </summary>
        public UpdateRaceLaneSplitTimeInfo(int swimHeatId, int laneId, TimeSpan time, TimingEventType timingEventType, int splitTimeId)
        {
            SwimHeatId = swimHeatId;
            LaneId = laneId;
            Time = time;
            TimingEventType = timingEventType;
            SplitTimeId = splitTimeId;
        }

        public int SwimHeatId { get; set; }
        public int LaneId { get; set; }
        public TimeSpan Time { get; set; }
        public TimingEventType TimingEventType { get; set; }
        public int SplitTimeId { get; set; }
    }
}
