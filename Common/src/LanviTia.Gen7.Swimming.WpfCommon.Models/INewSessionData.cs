using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>What is needed to create a new session: its number, start, tag, pool, course mapping and first events.</summary>
    public interface INewSessionData
    {
        int? SessionNumber { get; }

        DateTime? SessionStartDateTime { get; }

        string SessionTag { get; }

        AvailableCourse? SelectedLengthAndUnit { get; }

        /// <summary>The serial course configuration the session uses (serial backplanes only).</summary>
        CourseMapping SelectedCourseMapping { get; }

        /// <summary>Whether the session starts with a default event sequence.</summary>
        bool IsAddingDefaultEvents { get; }

        IEnumerable<DefaultEventSequenceItem> DefaultEventSequenceItems { get; }
    }
}
