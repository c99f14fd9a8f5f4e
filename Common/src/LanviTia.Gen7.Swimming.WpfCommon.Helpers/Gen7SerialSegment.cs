using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// One serial (RS-485) segment of the timer: the chain of nodes wired along one pool end.
    /// Ids are zero-based; they are shown one-based.
    /// </summary>
    public class Gen7SerialSegment
    {
        public int Id { get; set; }

        /// <summary>The nodes on the segment and the lanes they serve.</summary>
        public List<Gen7SerialLaneMapping> LaneMappings { get; set; } = new();

        public override string ToString() => $"Segment {Id + 1}";
    }

    /// <summary>A node on a serial segment: its bus address, its kind and the lane it serves.</summary>
    public class Gen7SerialLaneMapping
    {
        public byte Address { get; set; }

        public ProductTypeGen7 NodeType { get; set; }

        public int LaneNumber { get; set; }
    }
}
