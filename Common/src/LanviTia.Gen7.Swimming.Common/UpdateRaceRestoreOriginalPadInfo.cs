namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Restores the original pad time as the official time of a lane.</summary>
    public record UpdateRaceRestoreOriginalPadInfo
    {
        public UpdateRaceRestoreOriginalPadInfo()
        {
        }

        public UpdateRaceRestoreOriginalPadInfo(int swimHeatId, int laneId)
        {
            SwimHeatId = swimHeatId;
            LaneId = laneId;
        }

        public int SwimHeatId { get; set; }
        public int LaneId { get; set; }
    }
}
