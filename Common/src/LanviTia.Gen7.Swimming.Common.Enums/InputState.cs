namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>State of one timing input as read in diagnostics.</summary>
    public enum InputState
    {
        ContactOpen,
        ContactClosed,
        Fall,
        Error2
    }
}
