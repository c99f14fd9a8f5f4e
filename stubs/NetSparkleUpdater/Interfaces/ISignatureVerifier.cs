// Replacement for the unserved NetSparkleUpdater library: the signature checker the updater is given.
namespace NetSparkleUpdater.Interfaces
{
    public interface ISignatureVerifier
    {
    }
}
