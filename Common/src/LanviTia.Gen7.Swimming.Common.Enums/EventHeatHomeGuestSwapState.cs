namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>How the scoreboard's event/heat and home/guest channels (14 and 15) are mapped.</summary>
    public enum EventHeatHomeGuestSwapState
    {
        Normal,
        Swapped,
        Custom
    }
}
