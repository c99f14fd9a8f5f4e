using LanviTia.Gen7.Swimming.Common.SemVer;

namespace LanviTia.CommonData.Helpers
{
    /// <summary>A serial interface harness: a device that connects a run of lanes.</summary>
    public class Gen7DeviceNodeSerialHarness : Gen7DeviceNode
    {
        /// <summary>Number of lanes on the harness.</summary>
        public int LaneCount { get; set; }

        /// <summary>Pool lane of the harness's first lane.</summary>
        public int StartingLaneNumber { get; set; }
    }
}
