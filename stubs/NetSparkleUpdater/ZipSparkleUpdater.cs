// Replacement for the unserved NetSparkleUpdater library: the updater for releases packaged as zip files.
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    /// <summary>Checks like SparkleUpdater; the stand-in does not unpack or install the zip itself.</summary>
    public class ZipSparkleUpdater : SparkleUpdater
    {
        public ZipSparkleUpdater(string appCastUrl, ISignatureVerifier signatureVerifier)
            : base(appCastUrl, signatureVerifier)
        {
        }
    }
}
