namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>What the scoreboard shows.</summary>
    public enum ScoreboardState
    {
        Running,
        Blank,
        TimeOfDay
    }
}
