// Replacement for the unserved NetSparkleUpdater library: the user's answer to "an update is available".
namespace NetSparkleUpdater.Enums
{
    public enum UpdateAvailableResult
    {
        InstallUpdate,
        SkipUpdate,
        RemindMeLater
    }
}
