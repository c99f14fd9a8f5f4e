/*
 * Carries a lane's backup discard choices as one message: the heat and lane ids locate the lane,
 * and each of the three flags says whether backup A, B or C is left out.
 */
namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Which backup times of a lane are discarded from the backup calculation.</summary>
    public record UpdateRaceLaneBackupDiscardsInfo
    {
        public UpdateRaceLaneBackupDiscardsInfo()
        {
        }

        /// <summary>
        /// Takes all three flags at once, so every message states each of A, B and C, even when
        /// only one of them changes.
        /// </summary>
        public UpdateRaceLaneBackupDiscardsInfo(int swimHeatId, int laneId, bool discardBackupA, bool discardBackupB, bool discardBackupC)
        {
            SwimHeatId = swimHeatId;
            LaneId = laneId;
            DiscardBackupA = discardBackupA;
            DiscardBackupB = discardBackupB;
            DiscardBackupC = discardBackupC;
        }

        public int SwimHeatId { get; set; }
        public int LaneId { get; set; }
        public bool DiscardBackupA { get; set; }
        public bool DiscardBackupB { get; set; }
        public bool DiscardBackupC { get; set; }
    }
}
