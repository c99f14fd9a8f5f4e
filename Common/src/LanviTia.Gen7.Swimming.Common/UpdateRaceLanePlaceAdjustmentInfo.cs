/*
 * Carries a change to one place-adjustment flag of one lane in one heat; IsSet true sets that flag
 * and false clears it.
 */
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Sets or clears one place-adjustment flag (disqualified, exhibition, no show) of a lane.</summary>
    public record UpdateRaceLanePlaceAdjustmentInfo
    {
        public UpdateRaceLanePlaceAdjustmentInfo()
        {
        }

        /// <summary>
        /// Each message names one flag, so changing two flags on a lane takes two messages.
        /// </summary>
        public UpdateRaceLanePlaceAdjustmentInfo(int swimHeatId, int laneId, PlaceAdjustmentFlags flag, bool isSet)
        {
            SwimHeatId = swimHeatId;
            LaneId = laneId;
            Flag = flag;
            IsSet = isSet;
        }

        public int SwimHeatId { get; set; }
        public int LaneId { get; set; }
        public PlaceAdjustmentFlags Flag { get; set; }
        public bool IsSet { get; set; }
    }
}
