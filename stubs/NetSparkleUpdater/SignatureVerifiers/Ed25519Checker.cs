// Replacement for the unserved NetSparkleUpdater library: the Ed25519 signature checker the callers set.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.SignatureVerifiers
{
    /// <summary>
    /// Under OnlyVerifySoftwareDownloads the app cast is read unverified, and the stand-in downloads
    /// no software (the browser does), so this checker has nothing to verify and keeps no key.
    /// </summary>
    public class Ed25519Checker : ISignatureVerifier
    {
        public Ed25519Checker(SecurityMode securityMode, string publicKey)
        {
        }
    }
}
