namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>Devices updated together: the timer and its devices, or the peripherals.</summary>
    public enum FwUpdateGroup
    {
        Timer,
        Peripheral
    }
}
