using LanviTia.WpfHelpOverlay;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>A screen's help texts coming into view (IsActive) or leaving it.</summary>
    public class HelpContextChangedEventArgs : EventArgs
    {
        public HelpContextChangedEventArgs(bool isActive, HelpDictionary helpDictionary, string viewName)
        {
            IsActive = isActive;
            HelpDictionary = helpDictionary;
            ViewName = viewName;
        }

        public bool IsActive { get; }

        public HelpDictionary HelpDictionary { get; }

        /// <summary>The name of the view model whose help this is.</summary>
        public string ViewName { get; }
    }
}
