// Replacement for the unserved NetSparkleUpdater library: the outcome of an update check.
namespace NetSparkleUpdater.Enums
{
    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        UserSkipped,
        CouldNotDetermine
    }
}
