// Replacement for the unserved NetSparkleUpdater library: the result of an update check.
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater
{
    public class UpdateInfo
    {
        public UpdateInfo(UpdateStatus status, List<AppCastItem> updates = null)
        {
            Status = status;
            Updates = updates ?? new List<AppCastItem>();
        }

        public UpdateStatus Status { get; }

        /// <summary>The releases newer than the running one, newest first.</summary>
        public List<AppCastItem> Updates { get; }
    }
}
