/*
 * Backs the scoreboard page of the settings screen. LoadSettings copies a SaveSettingsPackage into
 * a shadow Session and SwimmingSettings that the view binds to, and SaveSettings copies the edited
 * values back into the package. Some edits go to the timer as soon as they are made, through the
 * current ISwimmingTimerClient connection: intensity, RSSI mode, self-test and wireless settings.
 * While LoadSettings runs, the _isLoading flag stops the intensity and wireless values being sent.
 * Dialogs for channel mappings, the single-line sequence and name formatting write their confirmed
 * results into ShadowSession.Settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LanviTia.CommonData.BaseClasses;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.BaseClasses;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.ViewModels;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Data.Commands;
using LanviTia.WpfHelpOverlay;
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

/// <summary>
/// The constructor registers LoadSettings, SaveSettings and RevertSettings with the shared
/// composite commands, so every settings load, save or revert reaches this page.
/// </summary>
public sealed class ScoreboardSettingsViewModel : SettingsModelBase
{
	//Fields
	readonly IContainerProvider   _containerProvider;
	readonly IDialogService       _dialogService;
	readonly ILogger<ScoreboardSettingsViewModel> _logger;
	readonly ITimerClientManager  _timerClientManager;
	/// <summary>
	/// Starts false. SetWirelessRssiCommand toggles it, and OnPropertyChanged sends each change to
	/// the timer.
	/// </summary>
	bool                          _currentRssiMode;
	DebouncedDelegateCommand      _editMappingsCommand;
	DebouncedDelegateCommand      _editSingleLineListSequenceCommand;
	HelpDictionary                _helpDictionary;
	bool                          _isIh232Licensed;
	/// <summary>
	/// True only while LoadSettings runs, including when it throws, because it is cleared in a
	/// finally block. The intensity and wireless handlers check it so that loaded values are not
	/// sent back to the timer.
	/// </summary>
	bool                          _isLoading;
	bool                          _isSerial;
	int                           _lanesInPool;
	/// <summary>
	/// Holds the intensity as loaded. RevertSettings resends it to undo any intensity changes sent
	/// while the user was editing.
	/// </summary>
	int                           _originalScoreboardIntensity;
	byte                          _scoreboardIntensity;
	double                        _scoreboardPhasingTime;
	double                        _scoreboardSequenceTime;
	bool                          _selfTestState;
	DebouncedDelegateCommand      _setWirelessRssiCommand;
	Session                       _shadowSession;
	SwimmingSettings              _shadowSettings;
	DelegateCommand               _showNameFormattingCommand;
	/// <summary>
	/// Follows ShadowSession.Settings.ScoreboardSingleLineStepCount through
	/// ShadowSessionSettingsOnPropertyChanged. SaveSettings saves this field, not the session
	/// value.
	/// </summary>
	int                           _singleLineStepCount;
	string                        _singleLineStepCountText;
	int                           _splitDisplayTime1;
	int                           _splitDisplayTime2;
	DebouncedDelegateCommand      _syncTimeOfDayCommand;
	DebouncedDelegateCommand      _unlockIh232Command;
	
	public ScoreboardSettingsViewModel(CommandService commandService, IContainerProvider containerProvider,
		ITimerClientManager timerClientManager, IEventAggregator eventAggregator, ILogger<ScoreboardSettingsViewModel> logger, IDialogService dialogService) : base(eventAggregator)
	{
		_containerProvider = containerProvider;
		_timerClientManager = timerClientManager;
		_logger = logger;
		_dialogService = dialogService;
		// The handlers are attached to the ShadowSettings and ShadowSession.Settings instances
		// created here. Assigning new instances to these properties later would leave those
		// instances without handlers.
		IsActiveChanged += OnIsActiveChanged;
		ShadowSettings = new SwimmingSettings();
		ShadowSession = new Session { SwimMeet = new SwimMeet() };
		HelpDictionary = new HelpDictionary();
		_currentRssiMode = false;

		eventAggregator.GetEvent<SettingsExitedEvent>().Subscribe(EnteringOrLeavingSettings, ThreadOption.UIThread);
		eventAggregator.GetEvent<LicenseChangedEvent>().Subscribe(OnLicenseChangedEvent, ThreadOption.UIThread);
		commandService.LoadSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(LoadSettings));
		commandService.SaveSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(SaveSettings));
		commandService.RevertSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(RevertSettings));

		// Sets IsIh232Licensed once at startup, before any LicenseChangedEvent arrives. The method
		// is async void, so the value may be set after the constructor returns.
		OnLicenseChangedEvent();

		// The shadow-object handlers are attached after the initial values are assigned, so
		// constructing the page does not send anything to the timer.
		PropertyChanged += OnPropertyChanged;
		ShadowSettings.PropertyChanged += ShadowSettingsOnPropertyChanged;
		ShadowSession.Settings.PropertyChanged += ShadowSessionSettingsOnPropertyChanged;
	}
	
	//Public properties
	public List<byte> AvailableChannels => new() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
	
	/// <summary>
	/// Each entry stores its second argument as the intensity byte. "Auto" maps to 1 and "Low" to
	/// 0, so the list is not in value order.
	/// </summary>
	public List<IntensityMap> AvailableIntensities => new()
	{
		new IntensityMap("Auto", 1),
		new IntensityMap("Low", 0),
		new IntensityMap("2", 2),
		new IntensityMap("3", 3),
		new IntensityMap("4", 4),
		new IntensityMap("5", 5),
		new IntensityMap("6", 6),
		new IntensityMap("High", 7),
	};
	
	/// <summary>
	/// Values 0 through 14, built anew on each read.
	/// </summary>
	public List<byte> AvailablePans => new() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 };
	/// <summary>
	/// Depends only on IsIh232Licensed. The IsSerial setter also raises a change for it.
	/// </summary>
	public bool CanUnlockIh232 => IsIh232Licensed;
	
	public bool CurrentRssiMode
	{
		get => _currentRssiMode;
		set => SetProperty(ref _currentRssiMode, value);
	}
	
	/// <summary>
	/// Created on first read and reused after that.
	/// </summary>
	public DebouncedDelegateCommand EditMappingsCommand => _editMappingsCommand ??= new DebouncedDelegateCommand(EditMappings);
	
	public DebouncedDelegateCommand EditSingleLineListSequenceCommand => _editSingleLineListSequenceCommand ??= new DebouncedDelegateCommand(EditSingleLineListSequence);
	
	public string HeaderInfo => LanviTia.Gen7.Swimming.Common.Properties.Resources.Scoreboard;
	
	public HelpDictionary HelpDictionary
	{
		get => _helpDictionary;
		set => SetProperty(ref _helpDictionary, value);
	}
	
	public object Icon => new PackIconModern { Kind = PackIconModernKind.LampDesk, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
	
	public bool IsIh232Licensed
	{
		get => _isIh232Licensed;
		set
		{
			if (!SetProperty(ref _isIh232Licensed, value))
				return;
			
			RaisePropertyChanged(nameof(CanUnlockIh232));
		}
	}
	
	/// <summary>
	/// Set by LoadSettings from the server's backplane type. True only for BackplaneType.Serial.
	/// </summary>
	public bool IsSerial
	{
		get => _isSerial;
		set
		{
			if (!SetProperty(ref _isSerial, value))
				return;
			
			RaisePropertyChanged(nameof(CanUnlockIh232));
		}
	}
	
	/// <summary>
	/// Loaded from the current course's lane mapping. Used as the fallback for ModulesUsed when the
	/// stored value is 0.
	/// </summary>
	public int LanesInPool
	{
		get => _lanesInPool;
		set => SetTrackedProperty(ref _lanesInPool, value);
	}
	
	/// <summary>
	/// Outside LoadSettings, every change is sent to the timer at once through OnPropertyChanged.
	/// </summary>
	public byte ScoreboardIntensity
	{
		get => _scoreboardIntensity;
		set => SetTrackedProperty(ref _scoreboardIntensity, value);
	}
	
	/// <summary>
	/// Held in seconds as a double. SaveSettings converts it to whole milliseconds, so 1.25 becomes
	/// 1250 ms.
	/// </summary>
	public double ScoreboardPhasingTime
	{
		get => _scoreboardPhasingTime;
		set => SetTrackedProperty(ref _scoreboardPhasingTime, value);
	}
	
	public double ScoreboardSequenceTime
	{
		get => _scoreboardSequenceTime;
		set => SetTrackedProperty(ref _scoreboardSequenceTime, value);
	}
	
	/// <summary>
	/// Each change sends the self-test mode for the current course. It is reset to false when the
	/// page is deactivated or the settings screen is exited.
	/// </summary>
	public bool SelfTestState
	{
		get => _selfTestState;
		set => SetProperty(ref _selfTestState, value);
	}

	public DebouncedDelegateCommand SetWirelessRssiCommand => _setWirelessRssiCommand ??= new DebouncedDelegateCommand(ToggleRssiMode);
	
	public Session ShadowSession
	{
		get => _shadowSession;
		set => SetProperty(ref _shadowSession, value);
	}
	
	public SwimmingSettings ShadowSettings
	{
		get => _shadowSettings;
		set => SetProperty(ref _shadowSettings, value);
	}
	
	public DelegateCommand ShowNameFormattingCommand => _showNameFormattingCommand ??= new DelegateCommand(ShowNameFormatting);
	
	/// <summary>
	/// A value of 6 is shown as "∞" through SingleLineStepCountText.
	/// </summary>
	public int SingleLineStepCount
	{
		get => _singleLineStepCount;
		set => SetProperty(ref _singleLineStepCount, value);
	}
	
	public string SingleLineStepCountText
	{
		get => _singleLineStepCountText;
		set => SetProperty(ref _singleLineStepCountText, value);
	}
	
	/// <summary>
	/// Whole seconds. LoadSettings drops fractional seconds and turns 0 into 1.
	/// </summary>
	public int SplitDisplayTime1
	{
		get => _splitDisplayTime1;
		set => SetTrackedProperty(ref _splitDisplayTime1, value);
	}
	
	public int SplitDisplayTime2
	{
		get => _splitDisplayTime2;
		set => SetTrackedProperty(ref _splitDisplayTime2, value);
	}

	public DebouncedDelegateCommand SyncTimeOfDayCommand => _syncTimeOfDayCommand ??= new DebouncedDelegateCommand(SyncTimeOfDay);
	
	public DebouncedDelegateCommand UnlockIH232Command => _unlockIh232Command ??= new DebouncedDelegateCommand(UnlockIh232);
	//Private properties
	ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();
	//Private methods
	async void EditMappings()
	{
		try
		{
			var mappingViewModel = _containerProvider.Resolve<ScoreboardMappingsViewModel>();
			mappingViewModel.Mappings.Clear();

			foreach (var item in ShadowSession.Settings.ScoreboardMappings.OrderBy(s => s.ChannelNumber))
			{
				// Description and RemapDisabled are copied explicitly from the source item after
				// cloning. LastMapping starts equal to the current module.
				var mapping = item.Clone();
				mapping.LastMapping = mapping.MappedModule;
				mapping.Description = item.Description;
				mapping.RemapDisabled = item.RemapDisabled;
				mappingViewModel.Mappings.Add(mapping);
				
				// PreSwapMappings gets its own Clone, separate from the instance being edited.
				mappingViewModel.PreSwapMappings.Add(mapping.Clone());
			}
		
			mappingViewModel.SwapTrackingEnabled = true;
		
			var result = await _dialogService.ShowDialogFromViewModelAsync(mappingViewModel);
			
			if (result.Confirmed)
			{
				result.SwapTrackingEnabled = false;
				
				foreach (var mapping in ShadowSession.Settings.ScoreboardMappings)
				{
					// A channel that is missing from the dialog result gets a null MappedModule.
					mapping.MappedModule = result.Mappings.FirstOrDefault(m => m.ChannelNumber == mapping.ChannelNumber)?.MappedModule;
				}
			}
		
			// Sends an empty mapping list for the current course after the dialog closes.
			await TimerClient.ShowDefsOnScoreboardAsync(new ShowDefsOnScoreboardInfo(ClientConstants.CurrentCourseId, new List<SessionSpecificScoreboardMapping>()));
		}
		catch (Exception ex)
		{
			_logger.LogErrorWithCallerName(ex);
		}
	}
	
	void EditSingleLineListSequence()
	{
		// ToList hands the dialog a separate list, so the settings change only in the callback.
		var viewModel = new EditSingleLineSequenceViewModel(ShadowSession.Settings.ScoreboardSingleLineModuleList.ToList());
		_dialogService.ShowDialogFromViewModel(viewModel, EditSingleLineListSequenceCallback, false);
	}

	void EditSingleLineListSequenceCallback(EditSingleLineSequenceViewModel vm)
	{
		// Joins the confirmed sequence with commas, so modules 3, 1, 2 become "3,1,2".
		if (vm.Confirmed)
			ShadowSession.Settings.ScoreboardSingleLineModuleListString = string.Join(",", vm.GetSequenceList());
	}

	/// <summary>
	/// Only the leaving case does anything. Resetting SelfTestState and CurrentRssiMode sends false
	/// to the timer through OnPropertyChanged when either was on.
	/// </summary>
	void EnteringOrLeavingSettings(bool leaving)
	{
		if (leaving)
		{
			SelfTestState = false;
			CurrentRssiMode = false;
			EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs(false, HelpDictionary, nameof(ScoreboardSettingsViewModel)));
		}
	}

	/// <summary>
	/// Sets _isLoading before any property, so intensity and wireless changes made here are not
	/// sent to the timer.
	/// </summary>
	void LoadSettings(SaveSettingsPackage settings)
	{
		_isLoading = true;

		try
		{
			// ServerInfo is assumed non-null here. A null would throw and end the load, with the
			// finally block still clearing _isLoading.
			IsSerial = TimerClient.ServerInfo!.BackplaneType == BackplaneType.Serial;
			// The cast truncates: 2.7 s gives 2, and 0.4 s gives 0, which the next check turns
			// into 1.
			SplitDisplayTime1 = (int)settings.SessionSpecificSettings.SplitDisplayTime1.TotalSeconds;

			if (SplitDisplayTime1 == 0)
				SplitDisplayTime1 = 1;

			SplitDisplayTime2 = (int)settings.SessionSpecificSettings.SplitDisplayTime2.TotalSeconds;

			if (SplitDisplayTime2 == 0)
				SplitDisplayTime2 = 1;

			ShadowSession.Settings.ScoreboardPhasingEnabled = settings.SessionSpecificSettings.ScoreboardPhasingEnabled;
			ScoreboardPhasingTime = settings.SessionSpecificSettings.ScoreboardPhasingTime.TotalSeconds;
			
			// PerCourseLaneMappings is zero-based while course ids start at 1, so course 1 reads
			// index 0.
			LanesInPool = settings.SessionSpecificSettings.PerCourseLaneMappings[ClientConstants.CurrentCourseId - 1].LanesInPool;
			
			ShadowSession.Settings.ScoreboardIntensity = settings.SessionSpecificSettings.ScoreboardIntensity;
			ShadowSession.Settings.ModulesUsed = settings.SessionSpecificSettings.ModulesUsed;

			// This relies on LanesInPool being set just above. For example, 0 with 8 lanes becomes
			// 8.
			if (ShadowSession.Settings.ModulesUsed == 0)
				ShadowSession.Settings.ModulesUsed = LanesInPool;

			ShadowSession.Settings.ModuleOrder = settings.SessionSpecificSettings.ModuleOrder;
			ShadowSession.Settings.ScoreboardSplits = settings.SessionSpecificSettings.ScoreboardSplits;

			ShadowSession.Settings.EmulateTenLaneNumber = settings.SessionSpecificSettings.EmulateTenLaneNumber;
			ShadowSession.Settings.ClearLanesOnNextRace = settings.SessionSpecificSettings.ClearLanesOnNextRace;
			ShadowSession.Settings.ShowStartReactionTimes = settings.SessionSpecificSettings.ShowStartReactionTimes;
			ShadowSession.Settings.PostIntermediatePlaces = settings.SessionSpecificSettings.PostIntermediatePlaces;
			ShadowSession.Settings.RecordFlag = settings.SessionSpecificSettings.RecordFlag;
			ShadowSession.Settings.LengthsCountDirection = settings.SessionSpecificSettings.LengthsCountDirection;
			ShadowSession.Settings.ScoreboardSingleLineModuleListString = settings.SessionSpecificSettings.ScoreboardSingleLineModuleListString;
			ScoreboardSequenceTime = settings.SessionSpecificSettings.ScoreboardSingleLineStepTime.TotalSeconds;
			// Setting this raises ShadowSessionSettingsOnPropertyChanged, which copies the value
			// into SingleLineStepCount for display and later saving.
			ShadowSession.Settings.ScoreboardSingleLineStepCount = settings.SessionSpecificSettings.ScoreboardSingleLineStepCount;
			ShadowSession.Settings.ScoreboardSingleLineIncludePlaceOrder = settings.SessionSpecificSettings.ScoreboardSingleLineIncludePlaceOrder;

			ShadowSettings.WirelessChannel = settings.SwimmingSettings.WirelessChannel;
			ShadowSettings.WirelessPan = settings.SwimmingSettings.WirelessPan;
			ShadowSettings.EnableWireless = settings.SwimmingSettings.EnableWireless;

			ShadowSession.Settings.Use24HourClock = settings.SessionSpecificSettings.Use24HourClock;
			ShadowSession.Settings.ShowSecondsOnTimeOfDay = settings.SessionSpecificSettings.ShowSecondsOnTimeOfDay;
			ShadowSession.Settings.NameFormat = settings.SessionSpecificSettings.NameFormat;
			ShadowSession.Settings.NameCasing = settings.SessionSpecificSettings.NameCasing;
			ShadowSession.Settings.ScoreboardDisplayForDq = settings.SessionSpecificSettings.ScoreboardDisplayForDq;
			ShadowSession.Settings.ScoreboardDisplayForMissedFinish = settings.SessionSpecificSettings.ScoreboardDisplayForMissedFinish;
			ShadowSession.Settings.BlankRunningTime = settings.SessionSpecificSettings.BlankRunningTime;
			ShadowSession.Settings.SkipBlanksWhilePhasing = settings.SessionSpecificSettings.SkipBlanksWhilePhasing;
			ShadowSession.Settings.KeepTimesOnBoardForOffLanesAfterReset = settings.SessionSpecificSettings.KeepTimesOnBoardForOffLanesAfterReset;
			
			// One value serves as both the revert baseline and the edited property.
			// OnPropertyChanged skips sending it because _isLoading is true.
			_originalScoreboardIntensity = ScoreboardIntensity = (byte)settings.SessionSpecificSettings.ScoreboardIntensity;

			// Rebuilds the mappings from clones of the package's mappings. Description and
			// RemapDisabled come from the default mapping with the same channel; with no match,
			// they become null and false.
			ShadowSession.Settings.ScoreboardMappings.Clear();
			var defaultList = ScoreboardDefaults.DefaultMappings; 
			
			foreach (var mapping in settings.SessionSpecificSettings.ScoreboardMappings)
			{
				var mappingClone = mapping.Clone();
				var defaultMapping = defaultList?.FirstOrDefault(m => m.ChannelNumber == mapping.ChannelNumber);
				mappingClone.Description = defaultMapping?.Description;
				mappingClone.RemapDisabled = defaultMapping?.RemapDisabled ?? false;
				ShadowSession.Settings.ScoreboardMappings.Add(mappingClone);
			}
			
			ShadowSession.Settings.ScoreboardMappings.ItemChanged += ShadowScoreboardMappingChanged;

			// Called after all the assignments above have been made.
			ConfigureTrackedNotifyingObjects(ShadowSession, ShadowSession.Settings, ShadowSettings);
			ConfigureTrackedCollections(ShadowSession.Settings.ScoreboardMappings);
			
			RaisePropertyChanged(nameof(ScoreboardSplits));
		}
		finally
		{
			_isLoading = false;
		}
	}
	
	/// <summary>
	/// Activating the page announces the page title and its help context. Deactivating it turns off
	/// self-test and RSSI mode and withdraws the help context.
	/// </summary>
	void OnIsActiveChanged(object? sender, EventArgs eventArgs)
	{
		if (IsActive)
		{
			EventAggregator.GetEvent<CurrentSettingsPageChangedEvent>().Publish(HeaderInfo);
			EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs(true, HelpDictionary, nameof(ScoreboardSettingsViewModel)));
		}
		else
		{
			SelfTestState = false;
			CurrentRssiMode = false;
			EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(new HelpContextChangedEventArgs(false, HelpDictionary, nameof(ScoreboardSettingsViewModel)));
		}
	}
	
	/// <summary>
	/// The feature counts as licensed only if the service is registered, a license is returned, and
	/// the feature exists with an expiration later than now. A feature without an expiration counts
	/// as unlicensed.
	/// </summary>
	async void OnLicenseChangedEvent()
	{
		var licensingService = _containerProvider.IsRegistered<ILicensingService>() ? _containerProvider.Resolve<ILicensingService>() : null;
		var license = licensingService != null ? await licensingService.GetLicense() : null;
		var feature = license?.FeatureCollection?.FindFeature("SCBD_OUTPUT_CTS_IH232");
		IsIh232Licensed = feature is { Expiration: not null } && feature.Expiration.Value > DateTimeOffset.Now;
	}
	
	/// <summary>
	/// This is async void, so every failing timer call is caught and logged here rather than left
	/// unhandled.
	/// </summary>
	async void OnPropertyChanged(object? sender, PropertyChangedEventArgs args)
	{
		try
		{
			switch (args.PropertyName)
			{
				case nameof(CurrentRssiMode):
					await TimerClient.SetWirelessScoreboardRssiModeAsync(new WirelessScoreboardRssiModeInfo(CurrentRssiMode));
					break;
				case nameof(SelfTestState):
					await TimerClient.SetScoreboardSelfTestModeAsync(new ScoreboardSelfTestModeInfo(ClientConstants.CurrentCourseId, SelfTestState));
					break;
				case nameof(ScoreboardIntensity):
					// Returns during LoadSettings, so the loaded intensity is not sent back to the
					// timer.
					if (_isLoading)
						return;
					
					await TimerClient.SetScoreboardIntensityAsync(ScoreboardIntensity);
					break;
				case nameof(SingleLineStepCount):
					// 6 is shown as "∞"; any other count is shown as its number.
					SingleLineStepCountText = SingleLineStepCount == 6 ? "∞" : $"{SingleLineStepCount}";
					break;
			}
		}
		catch (Exception ex)
		{
			_logger.LogErrorWithCallerName(ex);
		}
	}

	/// <summary>
	/// Only resends the intensity captured by LoadSettings. The settings argument is not read.
	/// </summary>
	async void RevertSettings(SaveSettingsPackage? settings)
	{
		try
		{
			await TimerClient.SetScoreboardIntensityAsync(_originalScoreboardIntensity);
		}
		catch (Exception ex)
		{
			_logger.LogErrorWithCallerName(ex);
		}
	}

	/// <summary>
	/// Copies the shadow values back into the package. Times are rebuilt as TimeSpans and mappings
	/// are matched by channel.
	/// </summary>
	void SaveSettings(SaveSettingsPackage settings)
	{
		_logger.LogDebugWithCallerName("{0}: ScoreboardSettingsViewModel", nameof(SaveSettings));

		// Whole seconds, for example 5 becomes 00:00:05.
		settings.SessionSpecificSettings.SplitDisplayTime1 = new TimeSpan(0, 0, SplitDisplayTime1);
		settings.SessionSpecificSettings.SplitDisplayTime2 = new TimeSpan(0, 0, SplitDisplayTime2);

		// Milliseconds are truncated, so 0.3333 s becomes 333 ms.
		settings.SessionSpecificSettings.ScoreboardPhasingTime = new TimeSpan(0, 0, 0, 0, (int)(ScoreboardPhasingTime * 1000.0));
		settings.SessionSpecificSettings.ScoreboardPhasingEnabled = ShadowSession.Settings.ScoreboardPhasingEnabled;
		// Overwritten further down by the ScoreboardIntensity property, and that value is the one
		// the package keeps.
		settings.SessionSpecificSettings.ScoreboardIntensity = ShadowSession.Settings.ScoreboardIntensity;
		settings.SessionSpecificSettings.ModulesUsed = ShadowSession.Settings.ModulesUsed;
		settings.SessionSpecificSettings.ModuleOrder = ShadowSession.Settings.ModuleOrder;
		settings.SessionSpecificSettings.ScoreboardSplits = ShadowSession.Settings.ScoreboardSplits;
		settings.SessionSpecificSettings.EmulateTenLaneNumber = ShadowSession.Settings.EmulateTenLaneNumber;
		settings.SessionSpecificSettings.ClearLanesOnNextRace = ShadowSession.Settings.ClearLanesOnNextRace;
		settings.SessionSpecificSettings.ShowStartReactionTimes = ShadowSession.Settings.ShowStartReactionTimes;
		settings.SessionSpecificSettings.PostIntermediatePlaces = ShadowSession.Settings.PostIntermediatePlaces;
		settings.SessionSpecificSettings.RecordFlag = ShadowSession.Settings.RecordFlag;
		settings.SessionSpecificSettings.LengthsCountDirection = ShadowSession.Settings.LengthsCountDirection;
		settings.SessionSpecificSettings.ScoreboardSingleLineModuleListString = ShadowSession.Settings.ScoreboardSingleLineModuleListString;
		settings.SessionSpecificSettings.ScoreboardSingleLineStepTime = new TimeSpan(0, 0, 0, 0, (int)(ScoreboardSequenceTime * 1000.0));
		// Taken from the view-model property, which ShadowSessionSettingsOnPropertyChanged keeps
		// in step with the session settings.
		settings.SessionSpecificSettings.ScoreboardSingleLineStepCount = SingleLineStepCount;
		settings.SessionSpecificSettings.ScoreboardSingleLineIncludePlaceOrder = ShadowSession.Settings.ScoreboardSingleLineIncludePlaceOrder;

		settings.SwimmingSettings.WirelessChannel = ShadowSettings.WirelessChannel;
		settings.SwimmingSettings.WirelessPan = ShadowSettings.WirelessPan;
		settings.SwimmingSettings.EnableWireless = ShadowSettings.EnableWireless;
		settings.SessionSpecificSettings.Use24HourClock = ShadowSession.Settings.Use24HourClock;
		settings.SessionSpecificSettings.ShowSecondsOnTimeOfDay = ShadowSession.Settings.ShowSecondsOnTimeOfDay;
		settings.SessionSpecificSettings.ScoreboardIntensity = ScoreboardIntensity;
		settings.SessionSpecificSettings.NameFormat = ShadowSession.Settings.NameFormat;
		settings.SessionSpecificSettings.NameCasing = ShadowSession.Settings.NameCasing;
		settings.SessionSpecificSettings.ScoreboardDisplayForDq = ShadowSession.Settings.ScoreboardDisplayForDq;
		settings.SessionSpecificSettings.ScoreboardDisplayForMissedFinish = ShadowSession.Settings.ScoreboardDisplayForMissedFinish;
		settings.SessionSpecificSettings.BlankRunningTime = ShadowSession.Settings.BlankRunningTime;
		settings.SessionSpecificSettings.SkipBlanksWhilePhasing = ShadowSession.Settings.SkipBlanksWhilePhasing;
		settings.SessionSpecificSettings.KeepTimesOnBoardForOffLanesAfterReset = ShadowSession.Settings.KeepTimesOnBoardForOffLanesAfterReset;
		
		
		// Only channels already in the package are updated. A channel missing from the shadow list
		// gets a null module.
		foreach (var mapping in settings.SessionSpecificSettings.ScoreboardMappings)
		{
			var sessionMapping = ShadowSession.Settings.ScoreboardMappings.FirstOrDefault(m => m.ChannelNumber == mapping.ChannelNumber)?.MappedModule;
			
			if (mapping.MappedModule != sessionMapping)
				mapping.MappedModule = sessionMapping;
		}
	}

	void ShadowScoreboardMappingChanged(object? sender, ItemChangedEventArgs e)
	{
	}
	
	/// <summary>
	/// Keeps SingleLineStepCount equal to the session value whenever that value is set.
	/// </summary>
	void ShadowSessionSettingsOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(Session.Settings.ScoreboardSingleLineStepCount))
		{
			SingleLineStepCount = ShadowSession.Settings.ScoreboardSingleLineStepCount;
		}
	}
	
	/// <summary>
	/// Sends all three wireless values in one message whenever any one of them changes outside
	/// loading.
	/// </summary>
	async void ShadowSettingsOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (!_isLoading && e.PropertyName is nameof(SwimmingSettings.WirelessChannel) or nameof(SwimmingSettings.WirelessPan) or nameof(SwimmingSettings.EnableWireless))
		{
			try
			{
				await TimerClient.UpdateWirelessSettings(new WirelessSettingsInfo(ShadowSettings.EnableWireless, ShadowSettings.WirelessChannel, ShadowSettings.WirelessPan));
			}
			catch (Exception ex)
			{
				_logger.LogErrorWithCallerName(ex);
			}
		}
	}

	void ShowNameFormatting()
	{
		// None is replaced by LastNameFirstName, and NameCasing None by Standard, before the
		// dialog opens.
		var nameFormat = ShadowSession.Settings.NameFormat == NameFormat.None ? NameFormat.LastNameFirstName : ShadowSession.Settings.NameFormat;
		var nameCasing = ShadowSession.Settings.NameCasing == NameCasing.None ? NameCasing.Standard : ShadowSession.Settings.NameCasing;

		var viewModel = new NameFormattingViewModel()
		{
			NameFormat = nameFormat,
			NameCasing = nameCasing
		};
		
		_dialogService.ShowDialogFromViewModel(viewModel, ShowNameFormattingCallback, false);
	}

	/// <summary>
	/// Cancelling leaves the stored format and casing unchanged.
	/// </summary>
	void ShowNameFormattingCallback(NameFormattingViewModel vm)
	{
		if (!vm.Confirmed)
			return;
		
		ShadowSession.Settings.NameFormat = vm.NameFormat;
		ShadowSession.Settings.NameCasing = vm.NameCasing;
	}
	
	/// <summary>
	/// Takes the local time once, before the awaits. It sends the clock display options first, then
	/// the date, time, weekday and local time-zone id. The confirmation message appears only if
	/// both calls succeed.
	/// </summary>
	async void SyncTimeOfDay()
	{
		try
		{
			var now = DateTime.Now;
			await TimerClient.SetTimeOfDayOptions(ClientConstants.CurrentCourseId, ShadowSession.Settings.Use24HourClock, ShadowSession.Settings.ShowSecondsOnTimeOfDay);
			await TimerClient.SyncTimeOfDayToServerAsync(new SyncTimeOfDayToServerInfo(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second,
				(int)now.DayOfWeek, TimeZoneInfo.Local.Id, true));
			await _dialogService.ShowMessageAsync("Timer has been set to the current time of day");
		}
		catch (Exception ex)
		{
			_logger.LogErrorWithCallerName(ex);
		}
	}
	
	void ToggleRssiMode()
	{
		// The property change this triggers is what sends the new RSSI mode to the timer.
		CurrentRssiMode = !CurrentRssiMode;
	}

	/// <summary>
	/// Requests unlocking with the Ih232 and IhWether output flags combined. ConfigureAwait(false)
	/// lets the continuation leave the UI thread, and only logging follows it.
	/// </summary>
	async void UnlockIh232()
	{
		try
		{
			await TimerClient.UnlockIh232Async(new UnlockIh232Info(ScoreboardOutputFlag.Ih232 | ScoreboardOutputFlag.IhWether)).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			_logger.LogErrorWithCallerName(ex);
		}
	}
}
