namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The outcome of flashing a serial segment's speed lights, by lane number.</summary>
    public record FlashSpeedlightSegmentResult
    {
        public List<int> GoodLanes { get; set; } = new();
        public List<int> BadLanes { get; set; } = new();
        public List<int> MissingLanes { get; set; } = new();
    }
}
