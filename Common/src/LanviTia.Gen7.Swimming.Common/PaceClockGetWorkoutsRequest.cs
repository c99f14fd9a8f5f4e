/*
 * A request record that carries one date range for looking up pace-clock workouts; the
 * parameterless constructor leaves both dates at DateTime.MinValue until they are set.
 */
namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Asks for the pace-clock workouts dated within [StartDate, EndDate].</summary>
    public record PaceClockGetWorkoutsRequest
    {
        public PaceClockGetWorkoutsRequest()
        {
        }

        public PaceClockGetWorkoutsRequest(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
