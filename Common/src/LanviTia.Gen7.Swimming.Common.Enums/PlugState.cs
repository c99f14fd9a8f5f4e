namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>State of a start-node or start input plug.</summary>
    public enum PlugState
    {
        Unknown,
        Connected,
        PlugIn
    }
}
