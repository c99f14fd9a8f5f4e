namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Kind of timing input or of a time kept for a lane.</summary>
    /// <remarks>
    /// Pad to Relay are the timer board simulator's button rows 1-5 (P, A, B, C, R). Swimmerless, Rjp and StartPlug
    /// name the pad, relay and start inputs in the input diagnostics.
    /// </remarks>
    public enum TimingEventType
    {
        None,
        Pad,
        Swimmerless = Pad,
        BackupA,
        BackupB,
        BackupC,
        Relay,
        Rjp = Relay,
        Start,
        StartPlug = Start,
        StartReaction,
        Lane,
        ButtonA,
        ButtonB,
        ButtonC,
        BackupFinish,
        BackupFinish2,
        BackupFinish3,
        OfficialFinish,
        Clear,
        NotDetected
    }
}
