namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Makes the calculated backup time the official time of a lane.</summary>
    public record UpdateRacePromoteBackupInfo
    {
        public UpdateRacePromoteBackupInfo()
        {
        }

        public UpdateRacePromoteBackupInfo(int swimHeatId, int laneId)
        {
            SwimHeatId = swimHeatId;
            LaneId = laneId;
        }

        public int SwimHeatId { get; set; }
        public int LaneId { get; set; }
    }
}
