/*
 * Backs the timing settings page and keeps an editable shadow copy of session timing settings
 * between load and save. The shared load and save composite commands hand it a
 * SaveSettingsPackage. LoadSettings copies the package's session-specific values into the view
 * model and ShadowSession.Settings, and SaveSettings writes them back, converting between seconds
 * held as numbers and TimeSpan values. Between those calls the bound view edits the shadow copy,
 * and changes to its finish types toggle the pad delay inputs. Race start and reset events update
 * IsReset and, on start, refresh part of the shadow copy from the current session, while
 * activation and leaving settings publish help context and page header events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.BaseClasses;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpOverlay;
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class TimingSettingsViewModel : SettingsModelBase
    {
        // ==================== FIELDS ====================

        private readonly IContainerProvider _containerProvider;
        private readonly ILogger<TimingSettingsViewModel> _logger;

        /// <summary>
        /// Interval fields hold seconds as decimals, for example 0.25, and SaveSettings turns them
        /// into milliseconds.
        /// </summary>
        private decimal _backupComparisonInterval;
        /// <summary>
        /// True when a default far-end maximum race distance is set; when false, the package stores
        /// 0 instead.
        /// </summary>
        private bool _farEndAllEventsLessThen;
        private int _farEndPadDelay;
        private bool _farEndPadDelayEnabled;
        private HelpDictionary _helpDictionary;

        private bool _isReset;
        private ObservableCollection<int> _maxRaceDistances;
        private int _nearEndPadDelay;
        private bool _nearEndPadDelayEnabled;
        private int _padDelayAtStart;
        private decimal _relayJudgingInterval;

        /// <summary>
        /// Chosen entry of MaxRaceDistances; it is written to DefaultFarEndMaxRaceDistance only
        /// while FarEndAllEventsLessThen is true.
        /// </summary>
        private int _selectedMaxRaceDistance;

        /// <summary>
        /// Editable copy of session settings that the view binds to; LoadSettings fills it from the
        /// package and SaveSettings copies it back.
        /// </summary>
        private Session _shadowSession;

        // ==================== PROPERTIES ====================

        public decimal BackupComparisonInterval
        {
            get => _backupComparisonInterval;
            // User-edited values go through the base class's SetTrackedProperty, while the Enabled
            // flags, FarEndAllEventsLessThen, IsReset and the selection use plain SetProperty.
            set => SetTrackedProperty(ref _backupComparisonInterval, value);
        }

        public bool FarEndAllEventsLessThen
        {
            get => _farEndAllEventsLessThen;
            set => SetProperty(ref _farEndAllEventsLessThen, value);
        }

        public int FarEndPadDelay
        {
            get => _farEndPadDelay;
            set => SetTrackedProperty(ref _farEndPadDelay, value);
        }

        public bool FarEndPadDelayEnabled
        {
            get => _farEndPadDelayEnabled;
            set => SetProperty(ref _farEndPadDelayEnabled, value);
        }

        /// <summary>
        /// Resource text used both as the page header and as the payload of
        /// CurrentSettingsPageChangedEvent.
        /// </summary>
        public string HeaderInfo => LanviTia.Gen7.Swimming.Common.Properties.Resources.Timing;


        public HelpDictionary HelpDictionary
        {
            get => _helpDictionary;
            set => SetProperty(ref _helpDictionary, value);
        }

        /// <summary>
        /// Builds a new icon control on every read, since one WPF element cannot sit under more
        /// than one parent.
        /// </summary>
        public object Icon =>
            new PackIconMaterial()
            {
                Kind = PackIconMaterialKind.Timer,
                Width = 32,
                Height = 32,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

        /// <summary>
        /// Read from the race controller at load, then set by RaceReset and cleared by RaceStarted.
        /// </summary>
        public bool IsReset
        {
            get => _isReset;
            set => SetProperty(ref _isReset, value);
        }

        public ObservableCollection<int> MaxRaceDistances
        {
            // Created on first read, so it is never null even before LoadSettings fills it.
            get => _maxRaceDistances ?? (_maxRaceDistances = new ObservableCollection<int>());
            set => SetProperty(ref _maxRaceDistances, value);
        }

        public int NearEndPadDelay
        {
            get => _nearEndPadDelay;
            set => SetTrackedProperty(ref _nearEndPadDelay, value);
        }

        public bool NearEndPadDelayEnabled
        {
            get => _nearEndPadDelayEnabled;
            set => SetProperty(ref _nearEndPadDelayEnabled, value);
        }

        public int PadDelayAtStart
        {
            get => _padDelayAtStart;
            set => SetTrackedProperty(ref _padDelayAtStart, value);
        }

        public decimal RelayJudgingInterval
        {
            get => _relayJudgingInterval;
            set => SetTrackedProperty(ref _relayJudgingInterval, value);
        }

        public int SelectedMaxRaceDistance
        {
            get => _selectedMaxRaceDistance;
            set => SetProperty(ref _selectedMaxRaceDistance, value);
        }

        public Session ShadowSession
        {
            get => _shadowSession;
            set => SetTrackedProperty(ref _shadowSession, value);
        }

        // ==================== CONSTRUCTORS ====================

        public TimingSettingsViewModel(IContainerProvider containerProvider, CommandService commandService,
            IEventAggregator eventAggregator, ILogger<TimingSettingsViewModel> logger) : base(eventAggregator)
        {
            _containerProvider = containerProvider;
            _logger = logger;

            HelpDictionary = new HelpDictionary();

            ShadowSession = new Session {SwimMeet = new SwimMeet()};
            // The handler is attached to this Settings instance only, so it keeps the pad delay
            // Enabled flags in step with the finish types only while ShadowSession keeps that
            // Settings object.
            ShadowSession.Settings.PropertyChanged += ShadowSessionSettingsOnPropertyChanged;

            // Registering with the shared composite commands means each load or save execution
            // runs these methods on the same SaveSettingsPackage as any other command registered
            // there.
            commandService.LoadSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(LoadSettings));
            commandService.SaveSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(SaveSettings));
            // UIThread dispatch makes these handlers, and the property changes they raise, run on
            // the UI thread whatever thread publishes.
            EventAggregator.GetEvent<RaceStartedEvent>().Subscribe(RaceStarted, ThreadOption.UIThread);
            EventAggregator.GetEvent<RaceResetEvent>().Subscribe(RaceReset, ThreadOption.UIThread);
            EventAggregator.GetEvent<SettingsExitedEvent>().Subscribe(EnteringOrLeavingSettings, ThreadOption.UIThread);
            // IsActiveChanged drives the page header and help context events in OnIsActiveChanged.
            IsActiveChanged += OnIsActiveChanged;
        }

        // ==================== METHODS ====================

        private void EnteringOrLeavingSettings(bool leaving)
        {
            // Only the leaving case publishes; it withdraws this page's help dictionary just as
            // deactivation does.
            if (leaving)
            {
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs(false,
                    HelpDictionary, nameof(TimingSettingsViewModel)));
            }
        }

        private void LoadSettings(SaveSettingsPackage settings)
        {
            // Casting TotalSeconds to int drops the fraction: a 2.7 s delay loads as 2, and a
            // later save writes back 2 s.
            PadDelayAtStart = (int) settings.SessionSpecificSettings.PadDelayAtStart.TotalSeconds;
            NearEndPadDelay = (int)settings.SessionSpecificSettings.NearEndPadDelay.TotalSeconds;
            FarEndPadDelay = (int)settings.SessionSpecificSettings.FarEndPadDelay.TotalSeconds;
            // Intervals keep fractions, so 0.25 s becomes decimal 0.25.
            RelayJudgingInterval = (decimal) settings.SessionSpecificSettings.RelayJudgingInterval.TotalSeconds;
            BackupComparisonInterval = (decimal)settings.SessionSpecificSettings.BackupComparisonInterval.TotalSeconds;
            ShadowSession.Settings.TimingResolution = settings.SessionSpecificSettings.TimingResolution;
            ShadowSession.Settings.NearEndPrimaryFinish = settings.SessionSpecificSettings.NearEndPrimaryFinish;
            ShadowSession.Settings.FarEndPrimaryFinish = settings.SessionSpecificSettings.FarEndPrimaryFinish;
            ShadowSession.Settings.NearEndRelayJudgingDevice = settings.SessionSpecificSettings.NearEndRelayJudgingDevice;
            ShadowSession.Settings.FarEndRelayJudgingDevice = settings.SessionSpecificSettings.FarEndRelayJudgingDevice;
            ShadowSession.Settings.EvenLengthRaceStartEnd = settings.SessionSpecificSettings.EvenLengthRaceStartEnd;
            ShadowSession.Settings.OddLengthRaceStartEnd = settings.SessionSpecificSettings.OddLengthRaceStartEnd;
            ShadowSession.Settings.RecordBackupSplits = settings.SessionSpecificSettings.RecordBackupSplits;
            ShadowSession.Settings.PromoteInputsNearEnd = settings.SessionSpecificSettings.PromoteInputsNearEnd;
            ShadowSession.Settings.PromoteInputsFarEnd = settings.SessionSpecificSettings.PromoteInputsFarEnd;
            ShadowSession.Settings.AutomaticallyAdjustLaneMalfunction = settings.SessionSpecificSettings.AutomaticallyAdjustLaneMalfunction;
            ShadowSession.Settings.DisableStartReactionForBackstroke = settings.SessionSpecificSettings.DisableStartReactionForBackstroke;
            ShadowSession.Settings.MissedTouchWarning = settings.SessionSpecificSettings.MissedTouchWarning;
            ShadowSession.Settings.OnlyUseBackstrokeStartReactionForBackstrokeEvents = settings.SessionSpecificSettings.OnlyUseBackstrokeStartReactionForBackstrokeEvents;
            ShadowSession.Settings.AllowPerLaneDistanceSetting = settings.SessionSpecificSettings.AllowPerLaneDistanceSetting;
            ShadowSession.Settings.DefaultFarEndOptions = settings.SessionSpecificSettings.DefaultFarEndOptions;
            ShadowSession.Settings.DefaultFarEndRelay = settings.SessionSpecificSettings.DefaultFarEndRelay;
            ShadowSession.Settings.DefaultFarEndMaxRaceDistance = settings.SessionSpecificSettings.DefaultFarEndMaxRaceDistance;
            ShadowSession.Settings.PoolUnit = settings.SessionSpecificSettings.PoolUnit;

            // Rebuilt on each load from the pool length: a length of 25 gives 25, 50, 100, 200,
            // and a length of 50 or more starts at 50.
            MaxRaceDistances.Clear();
            if (settings.SessionSpecificSettings.PoolLength < 50)
            {
                MaxRaceDistances.Add(25);
            }

            MaxRaceDistances.Add(50);
            MaxRaceDistances.Add(100);
            MaxRaceDistances.Add(200);

            // Resolved from the container on each load; later RaceStarted and RaceReset events
            // keep IsReset current.
            IsReset = _containerProvider.Resolve<ClientRaceController>().IsReset;
            // 0 encodes no far-end maximum, so any other stored distance turns the option on.
            FarEndAllEventsLessThen = ShadowSession.Settings.DefaultFarEndMaxRaceDistance != 0;
            // FirstOrDefault gives 0 when the stored distance is not in the list, for example 25
            // stored with a 50 pool; with the option off, the first entry is preselected.
            SelectedMaxRaceDistance = FarEndAllEventsLessThen
                ? MaxRaceDistances.FirstOrDefault(x => x == ShadowSession.Settings.DefaultFarEndMaxRaceDistance)
                : MaxRaceDistances[0];

            // Runs last, after every value has been assigned from the package, for both the
            // settings object and this view model.
            ConfigureTrackedNotifyingObjects(ShadowSession.Settings);
            ConfigureTrackedNotifyingObjects(this);
        }


        private void OnIsActiveChanged(object sender, EventArgs eventArgs)
        {
            // Activation announces this page's header and enables its help dictionary;
            // deactivation publishes the same help context with false.
            if (IsActive)
            {
                EventAggregator.GetEvent<CurrentSettingsPageChangedEvent>().Publish(HeaderInfo);
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs(true,
                    HelpDictionary, nameof(TimingSettingsViewModel)));
            }
            else
            {
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs(false,
                    HelpDictionary, nameof(TimingSettingsViewModel)));
            }
        }

        private void RaceReset(RaceResetEventInfo info)
        {
            IsReset = true;
        }

        private void RaceStarted(RaceStartedEventInfo info)
        {
            IsReset = false;
            // Read through the static container locator by the CurrentSession key, not through the
            // injected provider.
            var currentSession = ContainerLocator.Current.Resolve<Session>(ClientConstants.CurrentSession);

            // Only these settings are refreshed; pad delays, intervals, lane malfunction
            // adjustment, per-lane distance and the default far-end values keep what was last
            // loaded or edited.
            ShadowSession.Settings.TimingResolution = currentSession.Settings.TimingResolution;
            ShadowSession.Settings.NearEndPrimaryFinish = currentSession.Settings.NearEndPrimaryFinish;
            ShadowSession.Settings.FarEndPrimaryFinish = currentSession.Settings.FarEndPrimaryFinish;
            ShadowSession.Settings.NearEndRelayJudgingDevice = currentSession.Settings.NearEndRelayJudgingDevice;
            ShadowSession.Settings.FarEndRelayJudgingDevice = currentSession.Settings.FarEndRelayJudgingDevice;
            ShadowSession.Settings.EvenLengthRaceStartEnd = currentSession.Settings.EvenLengthRaceStartEnd;
            ShadowSession.Settings.OddLengthRaceStartEnd = currentSession.Settings.OddLengthRaceStartEnd;
            ShadowSession.Settings.RecordBackupSplits = currentSession.Settings.RecordBackupSplits;
            ShadowSession.Settings.PromoteInputsNearEnd = currentSession.Settings.PromoteInputsNearEnd;
            ShadowSession.Settings.PromoteInputsFarEnd = currentSession.Settings.PromoteInputsFarEnd;
            ShadowSession.Settings.DisableStartReactionForBackstroke = currentSession.Settings.DisableStartReactionForBackstroke;
            ShadowSession.Settings.MissedTouchWarning = currentSession.Settings.MissedTouchWarning;
            ShadowSession.Settings.OnlyUseBackstrokeStartReactionForBackstrokeEvents = currentSession.Settings.OnlyUseBackstrokeStartReactionForBackstrokeEvents;
        }

        private void SaveSettings(SaveSettingsPackage settings)
        {
            _logger.LogDebugWithCallerName("{0}: TimingSettingsViewModel", nameof(SaveSettings));

            // Must be computed before the start-end values below are overwritten, because
            // comparing after the copy would always find them equal and give false.
            settings.OfferToUpdateStartEnd = settings.SessionSpecificSettings.EvenLengthRaceStartEnd != ShadowSession.Settings.EvenLengthRaceStartEnd ||
                                             settings.SessionSpecificSettings.OddLengthRaceStartEnd != ShadowSession.Settings.OddLengthRaceStartEnd;

            // Whole seconds go back to TimeSpan, so 5 becomes 00:00:05.
            settings.SessionSpecificSettings.PadDelayAtStart = new TimeSpan(0, 0, PadDelayAtStart);
            settings.SessionSpecificSettings.NearEndPadDelay = new TimeSpan(0, 0, NearEndPadDelay);
            settings.SessionSpecificSettings.FarEndPadDelay = new TimeSpan(0, 0, FarEndPadDelay);
            // Seconds become milliseconds, so 0.25 becomes 250 ms, a quarter-second TimeSpan.
            settings.SessionSpecificSettings.RelayJudgingInterval = TimeSpan.FromMilliseconds((double)RelayJudgingInterval * 1000d);
            settings.SessionSpecificSettings.BackupComparisonInterval = TimeSpan.FromMilliseconds((double)BackupComparisonInterval * 1000d);
            settings.SessionSpecificSettings.TimingResolution = ShadowSession.Settings.TimingResolution;
            settings.SessionSpecificSettings.NearEndPrimaryFinish = ShadowSession.Settings.NearEndPrimaryFinish;
            settings.SessionSpecificSettings.FarEndPrimaryFinish = ShadowSession.Settings.FarEndPrimaryFinish;
            settings.SessionSpecificSettings.NearEndRelayJudgingDevice = ShadowSession.Settings.NearEndRelayJudgingDevice;
            settings.SessionSpecificSettings.FarEndRelayJudgingDevice = ShadowSession.Settings.FarEndRelayJudgingDevice;
            settings.SessionSpecificSettings.EvenLengthRaceStartEnd = ShadowSession.Settings.EvenLengthRaceStartEnd;
            settings.SessionSpecificSettings.OddLengthRaceStartEnd = ShadowSession.Settings.OddLengthRaceStartEnd;
            settings.SessionSpecificSettings.RecordBackupSplits = ShadowSession.Settings.RecordBackupSplits;
            settings.SessionSpecificSettings.PromoteInputsNearEnd = ShadowSession.Settings.PromoteInputsNearEnd;
            settings.SessionSpecificSettings.PromoteInputsFarEnd = ShadowSession.Settings.PromoteInputsFarEnd;
            settings.SessionSpecificSettings.AutomaticallyAdjustLaneMalfunction = ShadowSession.Settings.AutomaticallyAdjustLaneMalfunction;
            settings.SessionSpecificSettings.DisableStartReactionForBackstroke = ShadowSession.Settings.DisableStartReactionForBackstroke;
            settings.SessionSpecificSettings.MissedTouchWarning = ShadowSession.Settings.MissedTouchWarning;
            settings.SessionSpecificSettings.OnlyUseBackstrokeStartReactionForBackstrokeEvents = ShadowSession.Settings.OnlyUseBackstrokeStartReactionForBackstrokeEvents;
            settings.SessionSpecificSettings.AllowPerLaneDistanceSetting = ShadowSession.Settings.AllowPerLaneDistanceSetting;
            settings.SessionSpecificSettings.DefaultFarEndOptions = ShadowSession.Settings.DefaultFarEndOptions;
            settings.SessionSpecificSettings.DefaultFarEndRelay = ShadowSession.Settings.DefaultFarEndRelay;
            // 0 stores the option as off, matching the != 0 test in LoadSettings.
            settings.SessionSpecificSettings.DefaultFarEndMaxRaceDistance = FarEndAllEventsLessThen ? SelectedMaxRaceDistance : 0;

            // Sets the selection to -1, which no list entry holds, until the next LoadSettings
            // reassigns it.
            SelectedMaxRaceDistance = -1;
        }

        private void ShadowSessionSettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored; only a change to a primary finish type updates an
            // Enabled flag.
            switch (e.PropertyName)
            {
                case nameof(SessionSettings.NearEndPrimaryFinish):
                    // The Enabled flag is true only when that end's primary finish is Touch; any
                    // other finish type turns it off.
                    NearEndPadDelayEnabled = ShadowSession.Settings.NearEndPrimaryFinish == FinishType.Touch;
                    break;
                case nameof(SessionSettings.FarEndPrimaryFinish):
                    FarEndPadDelayEnabled = ShadowSession.Settings.FarEndPrimaryFinish == FinishType.Touch;
                    break;
            }
        }
    }
}
