// Replacement for the unserved NetSparkleUpdater library: what the signature checker has to verify.
namespace NetSparkleUpdater.Enums
{
    public enum SecurityMode
    {
        /// <summary>Only downloaded software must be signed; the app cast is read unverified.</summary>
        OnlyVerifySoftwareDownloads
    }
}
