/*
 * Carries a request to replace one time of a lane. The heat and lane ids pick the lane, the timing
 * event type picks which of its times, and Time is the new value, which may be null.
 */
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Replaces one time (given by its timing event type) of a lane.</summary>
    public record UpdateRaceLaneTimeInfo
    {
        public UpdateRaceLaneTimeInfo()
        {
        }

        public UpdateRaceLaneTimeInfo(int swimHeatId, int laneId, TimeSpan? time, TimingEventType timingEventType)
        {
            SwimHeatId = swimHeatId;
            LaneId = laneId;
            Time = time;
            TimingEventType = timingEventType;
        }

        public int SwimHeatId { get; set; }
        public int LaneId { get; set; }
        public TimeSpan? Time { get; set; }
        /// <summary>
        /// Selects which of the lane's times Time replaces.
        /// </summary>
        public TimingEventType TimingEventType { get; set; }
    }
}
