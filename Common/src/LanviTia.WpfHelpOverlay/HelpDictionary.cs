namespace LanviTia.WpfHelpOverlay
{
    /// <summary>
    /// The help texts of one screen, keyed by the name of the control they describe.
    /// </summary>
    public class HelpDictionary : Dictionary<string, string>
    {
    }
}
