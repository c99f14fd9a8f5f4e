using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    public static class StrokeExtensions
    {
        /// <summary>Whether the stroke is a diving event rather than a swimming one.</summary>
        public static bool IsDiving(this Stroke stroke) => stroke == Stroke.Diving;
    }
}
