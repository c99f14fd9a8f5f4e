namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>Stops streaming the input (ADC) values of a course.</summary>
    public record StopAdcStreamsInfo
    {
        public StopAdcStreamsInfo()
        {
        }

        public StopAdcStreamsInfo(int courseId)
        {
            CourseId = courseId;
        }

        public int CourseId { get; set; }
    }
}
