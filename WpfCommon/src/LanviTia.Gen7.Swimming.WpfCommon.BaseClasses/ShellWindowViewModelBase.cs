using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Helpers;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>
    /// Base of the shell window's view model: the title, the clock (Now, advanced by TimerTick every 100 ms), this
    /// computer's battery and power line, the running state, the quick options panel, the blocking message, the
    /// Escape key, "what's new" once the timer is first connected (unless hidden), and the confirmation before the shell closes.
    /// </summary>
    public abstract class ShellWindowViewModelBase : BindableBase
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        protected readonly CommandServiceBase _commandService;
        protected readonly IDialogService _dialogService;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly Version _version;

        private readonly ITimerClientManager _timerClientManager;
        private readonly DispatcherTimer _timer;
        private string _applicationTitle;
        private int _batteryPercent = 100;
        private string _blockingMessage;
        private bool _canShutdown;
        private double _height = 800;
        private bool _isBlocking;
        private bool _isOnExternalPower = true;
        private bool _isQuickOptionsOpen;
        private bool _isRunning;
        private DateTime _lastPoll = DateTime.MinValue;
        private DateTime _now = DateTime.Now;
        private bool _whatsNewShown;

        protected ShellWindowViewModelBase(ITimerClientManager timerClientManager, IDialogService dialogService,
            IEventAggregator eventAggregator, CommandServiceBase commandService, ILogger logger)
        {
            _timerClientManager = timerClientManager;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            _commandService = commandService;
            Logger = logger;
            _version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);

            EscapeCommand = new DelegateCommand(ProcessEscapeKey);
            _commandService.ShowQuickOptionsCommand.RegisterCommand(new DelegateCommand<object>(p => IsQuickOptionsOpen = p is true));
            _commandService.ShowBlockingMessage.RegisterCommand(new DelegateCommand<object>(ShowBlockingMessage));
            _commandService.HideBlockingMessage.RegisterCommand(new DelegateCommand<object>(_ => IsBlocking = false));
            _commandService.ShutdownCommand.RegisterCommand(new DelegateCommand<CancelEventArgs>(ConfirmShutdown));

            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _timer.Tick += (sender, e) =>
            {
                TimerTick(sender, e);
                PollPowerAndConnection();
            };
            _timer.Start();
        }

        public string ApplicationTitle
        {
            get => _applicationTitle;
            set => SetProperty(ref _applicationTitle, value);
        }

        public int BatteryPercent
        {
            get => _batteryPercent;
            set => SetProperty(ref _batteryPercent, value);
        }

        public bool IsOnExternalPower
        {
            get => _isOnExternalPower;
            set => SetProperty(ref _isOnExternalPower, value);
        }

        /// <summary>While false, closing the shell asks the user first.</summary>
        public bool CanShutdown
        {
            get => _canShutdown;
            set => SetProperty(ref _canShutdown, value);
        }

        public bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        public DateTime Now
        {
            get => _now;
            set => SetProperty(ref _now, value);
        }

        /// <summary>The shell window's height; dialogs are sized from it.</summary>
        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public bool IsQuickOptionsOpen
        {
            get => _isQuickOptionsOpen;
            set => SetProperty(ref _isQuickOptionsOpen, value);
        }

        /// <summary>Whether BlockingMessage covers the shell (and keeps the user out of it).</summary>
        public bool IsBlocking
        {
            get => _isBlocking;
            set => SetProperty(ref _isBlocking, value);
        }

        public string BlockingMessage
        {
            get => _blockingMessage;
            set => SetProperty(ref _blockingMessage, value);
        }

        /// <summary>Bound to the shell's Escape key.</summary>
        public DelegateCommand EscapeCommand { get; }

        protected Execute Execute { get; } = new();

        protected ILogger Logger { get; }

        protected virtual void ProcessEscapeKey()
        {
        }

        /// <summary>Whether the user chose to hide the release notes for this release: the first connection then skips them.</summary>
        protected virtual bool IsWhatsNewHidden => false;

        /// <summary>Shows the release notes; the base calls it once, when the timer is first connected, unless they are hidden.</summary>
        protected virtual void ShowWhatsNew(bool allowHide)
        {
        }

        /// <summary>Runs every 100 ms on the UI thread.</summary>
        protected virtual void TimerTick(object sender, EventArgs e)
        {
            Now = DateTime.Now;
        }

        private void ShowBlockingMessage(object message)
        {
            BlockingMessage = message as string;
            IsBlocking = true;
        }

        /// <summary>Cancels the close, then closes the application if the user confirms.</summary>
        private async void ConfirmShutdown(CancelEventArgs e)
        {
            if (CanShutdown || e == null)
            {
                return;
            }

            e.Cancel = true;
            var question = IsRunning ? "A race is running. Do you really want to exit?" : "Do you really want to exit?";
            if (await _dialogService.ShowYesNoQuestionAsync(question))
            {
                CanShutdown = true;
                Application.Current.Shutdown();
            }
        }

        /// <summary>Once a second: shows what's new when the timer is first connected, and reads the power state.</summary>
        private void PollPowerAndConnection()
        {
            if (DateTime.Now - _lastPoll < PollInterval)
            {
                return;
            }

            _lastPoll = DateTime.Now;
            if (!_whatsNewShown && _timerClientManager?.GetCurrentConnection<ITimerClient>()?.IsConnected == true)
            {
                _whatsNewShown = true;
                if (!IsWhatsNewHidden) ShowWhatsNew(true);
            }

            // In demo mode the derived view model sets the power state itself.
            if (!ClientSettings.Instance.IsDemo)
            {
                // 255 means unknown: a computer without a battery, which runs on the power line.
                var power = PowerStateW32.GetPowerState();
                IsOnExternalPower = power.ACLineStatus == ACLineStatus.Online || power.BatteryLifePercent == 255;
                BatteryPercent = power.BatteryLifePercent == 255 ? 100 : power.BatteryLifePercent;
            }
        }
    }
}
