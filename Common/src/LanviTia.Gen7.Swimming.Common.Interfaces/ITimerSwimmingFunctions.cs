using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.Common.Interfaces
{
    /// <summary>The timer functions the input simulator drives: injected starts and input changes.</summary>
    public interface ITimerSwimmingFunctions
    {
        Task SimulatorInjectEventAsync(SimulatorInjectEventInfo info);

        Task SimulatorInjectStartAsync(SimulatorInjectStartInfo info);
    }
}
