namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>Shows short, self-closing notices.</summary>
    public interface IPopupService
    {
        void ShowPopup(string title, string message);
    }
}
