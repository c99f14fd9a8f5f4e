namespace LanviTia.CommonData.Enums
{
    /// <summary>Scoreboard outputs that can be unlocked, combinable.</summary>
    [Flags]
    public enum ScoreboardOutputFlag
    {
        None = 0,
        Ih232 = 1,
        IhWether = 2
    }
}
