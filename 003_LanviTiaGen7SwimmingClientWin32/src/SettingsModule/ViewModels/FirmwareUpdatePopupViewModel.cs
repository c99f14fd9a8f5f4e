/*
 * Drives a firmware update popup by exposing a log list, a progress value and maximum, and a
 * status text. The update code sets these properties, and each setter raises a notification only
 * when the value changes. The cancel command does not stop anything itself; it raises
 * CancellationRequested so a subscriber can stop the update. CloseWindow closes the popup through
 * the base class's Cancel.
 */
using System;
using System.Collections.ObjectModel;
using LanviTia.WpfHelpers.BaseClasses;
using Microsoft.Extensions.Logging;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class FirmwareUpdatePopupViewModel : ConfirmationViewModelBase
    {
        private DelegateCommand _cancellationRequestCommand;
        /// <summary>
        /// The list starts out empty rather than null, so a bound view has a collection to show
        /// before anything is logged.
        /// </summary>
        private ObservableCollection<string> _outputWindow = new ObservableCollection<string>();
        private int _progress;
        private int _progressMax;
        private string _updateStatus;

        /// <summary>
        /// The event is raised with EventArgs.Empty each time the cancel command runs. It is not
        /// raised when CloseWindow is called.
        /// </summary>
        public event EventHandler CancellationRequested;

        public FirmwareUpdatePopupViewModel()
        {
        }

        public DelegateCommand CancellationRequestCommand
        {
            get
            {
                return _cancellationRequestCommand ??
                       (_cancellationRequestCommand = new DelegateCommand(CancellationRequest));
            }
        }

        public ObservableCollection<string> OutputWindow
        {
            get => _outputWindow;
            set
            {
                // ObservableCollection does not override Equals, so this compares references.
                // Assigning the same instance again raises nothing.
                if (Equals(value, _outputWindow))
                {
                    return;
                }

                _outputWindow = value;
                RaisePropertyChanged(nameof(OutputWindow));
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                if (value == _progress)
                {
                    return;
                }

                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// The value is stored exactly as given, with no check that it is at least Progress.
        /// </summary>
        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                if (value == _progressMax)
                {
                    return;
                }

                _progressMax = value;
                RaisePropertyChanged(nameof(ProgressMax));
            }
        }

        public string UpdateStatus
        {
            get => _updateStatus;
            set
            {
                if (value == _updateStatus)
                {
                    return;
                }

                _updateStatus = value;
                RaisePropertyChanged(nameof(UpdateStatus));
            }
        }

        private void CancellationRequest()
        {
            CancellationRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This lets the update code close the popup through the base class's Cancel, without going
        /// through the cancel command.
        /// </summary>
        public void CloseWindow()
        {
            Cancel();
        }
    }
}
