using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Models;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>
    /// The race control of a course (the race screen's timer calls; manual start and reset go through
    /// ManualStartEvent and SendRaceResetToServerEvent). The timer answers changes with its pushes (current
    /// race or event/heat changed, race started/finished/reset, saved race updated). A lane number of 0
    /// means all lanes.
    /// </summary>
    public interface ITimerRaceFunctions
    {
        /// <summary>
        /// The heat the course is on, with its SwimEvent and its Lanes (with SplitTimes); null when the course has no session,
        /// a heat of id 0 with only its SwimEvent's SessionId when the session has no heat.
        /// </summary>
        Task<SwimHeat> GetCurrentSwimHeatAsync(int courseId);

        /// <summary>Makes a session the course's current one (at its first event and heat).</summary>
        Task ChangeCurrentSessionAsync(int courseId, int sessionId);

        Task ChangeCurrentEventHeatAsync(int courseId, int swimEventId, int heatNumber);

        /// <summary>Takes a start that came while the race was not reset as the start of a new race.</summary>
        Task ResolveUnexpectedStartAsync(UnexpectedStartInfo info);

        Task SetLaneTurnedOffAsync(int courseId, int laneNumber, bool isTurnedOff);

        /// <summary>Lets the lane's touchpad take the next touch as a split.</summary>
        Task ArmSplitAsync(int courseId, int laneNumber);

        /// <summary>Lets the lane's touchpad take the next touch as the finish.</summary>
        Task ArmFinishAsync(int courseId, int laneNumber);

        /// <summary>Counts one more length for the lane (a touch the pad missed).</summary>
        Task PlusTouchAsync(int courseId, int laneNumber);

        /// <summary>Takes back the lane's last touch (a touch that was not a length).</summary>
        Task MinusTouchAsync(int courseId, int laneNumber);

        Task ClearScoreboardLanesAsync(int courseId);

        /// <summary>The lane swims that distance in the course's current heat: its race finishes there.</summary>
        Task SetLaneRaceDistanceAsync(int courseId, int laneNumber, int distance);

        /// <summary>What the course's scoreboard shows: the race, nothing or the time of day.</summary>
        Task SetScoreboardStateAsync(int courseId, ScoreboardState state);
    }
}
