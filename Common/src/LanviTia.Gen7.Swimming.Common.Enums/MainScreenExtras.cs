namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>What the main screen shows beside the race.</summary>
    public enum MainScreenExtras
    {
        Default,
        MeetMgmt
    }
}
