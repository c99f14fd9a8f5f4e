using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Starts streaming the input (ADC) values of a course at the given rate in the given test mode.</summary>
    public record StartAdcStreamsInfo
    {
        public StartAdcStreamsInfo()
        {
        }

        public StartAdcStreamsInfo(int courseId, int streamRate, InputStatusTestMode inputStatusTestMode)
        {
            CourseId = courseId;
            StreamRate = streamRate;
            InputStatusTestMode = inputStatusTestMode;
        }

        public int CourseId { get; set; }
        public int StreamRate { get; set; }
        public InputStatusTestMode InputStatusTestMode { get; set; }
    }
}
