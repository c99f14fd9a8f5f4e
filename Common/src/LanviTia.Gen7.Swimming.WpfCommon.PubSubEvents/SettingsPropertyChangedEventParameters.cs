namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Whether the settings page named PageName (its type's full name) has unsaved changes.</summary>
    public class SettingsPropertyChangedEventParameters
    {
        public bool IsChanged { get; set; }
        public string PageName { get; set; }
    }
}
