/*
 * Carries a session's edited settings together with the ids of its course and session. It does
 * nothing beyond holding them.
 */
using LanviTia.Gen7.Swimming.Common.DatabaseModels;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The settings of a session, as edited on a course.</summary>
    public record UpdateSessionSettingsInfo
    {
        public UpdateSessionSettingsInfo()
        {
        }

        /// <summary>
        /// Sets all three values at once; the parameterless constructor leaves them at 0 and null
        /// until they are assigned.
        /// </summary>
        public UpdateSessionSettingsInfo(int courseId, int sessionId, SessionSettings settings)
        {
            CourseId = courseId;
            SessionId = sessionId;
            Settings = settings;
        }

        public int CourseId { get; set; }
        public int SessionId { get; set; }
        public SessionSettings Settings { get; set; }
    }
}
