/*
 * Holds the state of a confirmation dialog that shows release notes. The text is loaded once from
 * the application's string resources, and the other properties are notify-on-change values with no
 * logic of their own here.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Properties;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels
{
    public class WhatsNewViewModel : ConfirmationViewModelBase
    {
        private bool _allowHide;
        private int _height;
        private bool _hideForThisRelease;
        private string _releaseNotesText;

        public WhatsNewViewModel()
        {
            // The notes are read only at construction, so a changed resource string appears only
            // in a new instance.
            ReleaseNotesText = Resources.Gen7_Swimming_Release_Notes;
        }

        public bool AllowHide
        {
            get => _allowHide;
            set => SetProperty(ref _allowHide, value);
        }

        public int Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public bool HideForThisRelease
        {
            get => _hideForThisRelease;
            set => SetProperty(ref _hideForThisRelease, value);
        }

        public string ReleaseNotesText
        {
            get => _releaseNotesText;
            set => SetProperty(ref _releaseNotesText, value);
        }
    }
}
