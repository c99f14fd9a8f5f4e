using System.ComponentModel;

namespace LanviTia.Gen7.Swimming
{
    /// <summary>
    /// Gender of an event, an athlete or a team-score request. Women/Female, Men/Male and
    /// Combined/Mixed are two names for one value. Declared here, in the namespace that encloses
    /// all of the product's code, because its users import no single namespace in common.
    /// </summary>
    public enum Gender
    {
        [Description("Mixed")] Mixed = 0,
        [Description("Mixed")] Combined = Mixed,
        [Description("Women")] Female = 1,
        [Description("Women")] Women = Female,
        [Description("Men")] Male = 2,
        [Description("Men")] Men = Male,
        [Description("Girls")] Girls = 3,
        [Description("Boys")] Boys = 4,
        [Description("Custom")] Custom = 5,
        [Description("All")] All = 6
    }
}
