using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>One swimmer of a relay lane, in leg order.</summary>
    public class RelayAthlete
    {
        public int? AthleteId { get; set; }

        /// <summary>The athlete, as the timer sends the lane, or looked up by the client.</summary>
        public Athlete Athlete { get; set; }
    }
}
