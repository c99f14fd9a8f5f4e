using System.Windows.Input;

namespace LanviTia.WpfHelpers.BaseClasses
{
    /// <summary>
    /// What the dialog service needs from a view model it shows as a dialog.
    /// </summary>
    public interface IDialogViewModelBase
    {
        /// <summary>Whether the Escape key cancels the dialog.</summary>
        bool CanEscape { get; }

        ICommand CancelCommand { get; }

        /// <summary>Raised when the view model is done (OK or Cancel) and its dialog should close.</summary>
        event EventHandler CloseRequested;
    }
}
