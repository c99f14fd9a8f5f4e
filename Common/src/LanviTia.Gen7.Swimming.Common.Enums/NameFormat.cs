using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Order of athlete names on the scoreboard; None means not chosen (LastNameFirstName applies).</summary>
    public enum NameFormat
    {
        [Description("Not set")] None,
        [Description("Last name, first name")] LastNameFirstName,
        [Description("First name last name")] FirstNameLastName
    }
}
