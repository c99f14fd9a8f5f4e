namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>How the client finds its timer: on this machine, by discovery, or at a given address.</summary>
    public enum ServerDiscoveryMode
    {
        Local,
        AutoDiscover,
        SpecificIp
    }
}
