using System.Windows.Input;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers.Data.Commands;
using Prism.Mvvm;

namespace LanviTia.WpfHelpers.BaseClasses
{
    /// <summary>
    /// Base of the dialog view models: a title, OK and Cancel commands with their texts, and the outcome
    /// (Confirmed). Ok and Cancel set the outcome and ask the dialog to close.
    /// </summary>
    public abstract class ConfirmationViewModelBase : BindableBase, IDialogViewModelBase
    {
        private DebouncedDelegateCommand _cancelCommand;
        private string _cancelText = Resources.Cancel;
        private bool _canClose = true;
        private bool _canEscape;
        private bool _confirmed;
        private bool _isOk = true;
        private string _okText = Resources.Ok;
        private string _title;

        protected ConfirmationViewModelBase()
        {
            OkCommand = new DebouncedDelegateCommand<object>(Ok, _ => IsOk);
            _cancelCommand = new DebouncedDelegateCommand(Cancel);
        }

        public event EventHandler CloseRequested;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>Whether OK is allowed; the OK command follows it.</summary>
        public bool IsOk
        {
            get => _isOk;
            set
            {
                if (SetProperty(ref _isOk, value))
                {
                    OkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool Confirmed
        {
            get => _confirmed;
            set => SetProperty(ref _confirmed, value);
        }

        /// <summary>While false the dialog stays open: its window refuses to close.</summary>
        public bool CanClose
        {
            get => _canClose;
            set => SetProperty(ref _canClose, value);
        }

        public bool CanEscape
        {
            get => _canEscape;
            set => SetProperty(ref _canEscape, value);
        }

        public string OkText
        {
            get => _okText;
            set => SetProperty(ref _okText, value);
        }

        public string CancelText
        {
            get => _cancelText;
            set => SetProperty(ref _cancelText, value);
        }

        /// <summary>Runs Ok with the command parameter; enabled while IsOk.</summary>
        public DebouncedDelegateCommand<object> OkCommand { get; }

        /// <summary>Runs Cancel unless a view model replaces it (e.g. with "exit the application").</summary>
        public DebouncedDelegateCommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        ICommand IDialogViewModelBase.CancelCommand => CancelCommand;

        protected void Ok() => Ok(null);

        protected virtual void Ok(object obj)
        {
            Confirmed = true;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Cancel()
        {
            Confirmed = false;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
