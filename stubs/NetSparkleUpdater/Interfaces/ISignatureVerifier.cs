// Replacement for the unserved NetSparkleUpdater library: the signature checker the updater is given.
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Interfaces
{
    public interface ISignatureVerifier
    {
        SecurityMode SecurityMode { get; }
    }
}
