namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// The client's shared race context: the course it times and the name under which the current
    /// session is registered in the container.
    /// </summary>
    public static class ClientConstants
    {
        /// <summary>Container registration name of the current <c>Session</c> instance.</summary>
        public const string CurrentSession = "CurrentSession";

        /// <summary>The course (pool) this client works on; courses are numbered from 1.</summary>
        public static int CurrentCourseId { get; set; } = 1;

        /// <summary>Whether the timer runs on external power; null while unknown.</summary>
        public static bool? IsOnExternalPower { get; set; }
    }
}
