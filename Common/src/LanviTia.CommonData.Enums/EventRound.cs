using System.ComponentModel;

namespace LanviTia.CommonData.Enums
{
    /// <summary>Round of an event. Prelims/Standard, Semis/SemiFinal and Finals/Final are two names for one round.</summary>
    public enum EventRound
    {
        [Description("Prelims")] Standard = 0,
        [Description("Prelims")] Prelims = Standard,
        [Description("Semi-finals")] SemiFinal = 1,
        [Description("Semi-finals")] Semis = SemiFinal,
        [Description("Finals")] Final = 2,
        [Description("Finals")] Finals = Final,
        [Description("Swim-off")] SwimOff = 3,
        [Description("Time trial")] TimeTrial = 4,
        [Description("Custom")] Custom = 5
    }
}
