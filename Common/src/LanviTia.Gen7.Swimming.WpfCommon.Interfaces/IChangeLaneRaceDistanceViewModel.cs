using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>The dialog that changes the race distance of a lane: it offers the distances shorter than the event's.</summary>
    public interface IChangeLaneRaceDistanceViewModel
    {
        bool Confirmed { get; set; }

        /// <summary>The distance chosen.</summary>
        int Distance { get; }

        Lane Lane { get; set; }

        /// <summary>The event's distance.</summary>
        int OriginalDistance { get; set; }

        int PoolLength { get; set; }

        PoolUnit PoolUnit { get; set; }

        /// <summary>Fills the distances offered (and the title) from the lane, the event's distance and the pool.</summary>
        void UpdateAvailableDistances();
    }
}
