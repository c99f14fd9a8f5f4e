using LanviTia.CommonData.Enums;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Unlocks the given scoreboard outputs of the interface harness.</summary>
    public record UnlockIh232Info
    {
        public UnlockIh232Info()
        {
        }

        public UnlockIh232Info(ScoreboardOutputFlag outputFlags)
        {
            OutputFlags = outputFlags;
        }

        public ScoreboardOutputFlag OutputFlags { get; set; }
    }
}
