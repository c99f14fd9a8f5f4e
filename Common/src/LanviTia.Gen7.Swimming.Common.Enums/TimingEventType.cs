namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Kind of timing input or of a time kept for a lane.</summary>
    public enum TimingEventType
    {
        None,
        Start,
        StartReaction,
        StartPlug,
        Pad,
        Lane,
        Swimmerless,
        ButtonA,
        ButtonB,
        ButtonC,
        BackupA,
        BackupB,
        BackupC,
        BackupFinish,
        BackupFinish2,
        BackupFinish3,
        OfficialFinish,
        Relay,
        Rjp,
        Clear,
        NotDetected
    }
}
