using LanviTia.Gen7.Swimming.Common.SemVer;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>A node connected through a serial (RS-485) segment, such as a touchpad start node; Address is its bus address.</summary>
    public class Gen7DeviceNodeSerialConnect : Gen7DeviceNode
    {
    }
}
