using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Letter case of athlete names on the scoreboard; None means not chosen (Standard applies).</summary>
    public enum NameCasing
    {
        [Description("Not set")] None,
        [Description("As entered")] Standard,
        [Description("Upper case")] UpperCase
    }
}
