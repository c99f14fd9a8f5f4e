/*
 * Runs the firmware update page: it lists the devices the timer reports, compares their installed
 * firmware with the versions in an .fpk package, and flashes the chosen devices. Navigation or
 * activation loads the device list from the timer client and reads the newest package in the
 * Updates folder. A package can also be loaded by hand. Either way, LatestVersion,
 * UpdateAvailable, the status text and the automated update command are refreshed. Manual, group
 * and automated starts all put devices into the shared _devicesToUpdate queue, which
 * UpdateQueuedDevicesAsync drains one device at a time (timer server first, IPM peripheral last)
 * while reporting progress to a popup. The fields _readyToScan and _canUpdate, together with
 * UpdatingNow, gate the commands, so writes to them must be followed by RaiseCanExecuteOnCommands.
 * A run that flashes an IPM peripheral ends by restarting the client; any other run rescans and
 * publishes FirmwareUpdatedEvent.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LanviTia.CommonData.BaseClasses;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.SemVer;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Records;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpOverlay;
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.Logging;
using MoreLinq;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using DataPacket = LanviTia.Gen7.Swimming.Common.DataPacket;
using File = System.IO.File;
using FwUpdateGroup = LanviTia.Gen7.Swimming.WpfCommon.Models.FwUpdateGroup;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    /// <summary>
    /// Implements IActiveAware as well as INavigationAware, so a tab becoming active or inactive
    /// triggers the same load and cleanup as navigating to or away from the page.
    /// </summary>
    public class FirmwareUpdateViewModel : ModelBase, INavigationAware, IActiveAware
    {
        #region Constants

        /// <summary>
        /// Progress units for one device in the popup. The popup maximum is the queue length times
        /// this value, so a run of three devices spans 0 to 3000 and each device fills one
        /// 1000-unit slice.
        /// </summary>
        private const int MaxProgress = 1000;
        private readonly CommandService _commandService;
        #endregion

        #region Fields

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IExecute _execute;
        private readonly IFileDialogService _fileDialogService;
        private readonly IFirmwareUpdateService _firmwareUpdateService;

        private readonly ILogger<FirmwareUpdateViewModel> _logger;
        private readonly ITimerClientManager _timerClientManager;
        /// <summary>
        /// Work queue shared by selection changes, the queue and update commands, and the popup
        /// start. It is drained by UpdateQueuedDevicesAsync and emptied on a popup cancel;
        /// DequeueDevice only resets a device, so unselected entries can stay in the queue and the
        /// loop skips them.
        /// </summary>
        private readonly ConcurrentQueue<Gen7DeviceNodeFirmwareUpdate> _devicesToUpdate = new();
        /// <summary>
        /// Per-device time estimate used only in the status text. When a timer server is present,
        /// one of these minutes is swapped for the server estimate below.
        /// </summary>
        private readonly TimeSpan _timerDeviceInstallTime = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Server estimate used in the status text and, as 240000 ms, written to the server
        /// device's PacketCount during its update.
        /// </summary>
        private readonly TimeSpan _timerServerInstallTime = TimeSpan.FromMinutes(4);
        private DelegateCommand<Gen7DeviceNodeFirmwareUpdate> _addDeviceToQueueCommand;
        /// <summary>
        /// Records from the last package read. While this is null, CanShowReleaseNotes returns
        /// false for every product.
        /// </summary>
        private List<FirmwareRecord> _availableFirmware;
        private DelegateCommand _changeAdvancedModeCommand;
        private NotifyingObservableCollection<Gen7DeviceNodeFirmwareUpdate> _devices;
        private string _devicesToUpdateText;
        /// <summary>
        /// Run-wide cancellation source, replaced at the start of each UpdateQueuedDevicesAsync and
        /// cancelled by the popup's cancel request; its token is passed to every firmware save and
        /// flash call in the loop.
        /// </summary>
        private CancellationTokenSource _fwUpdateCancellationTokenSource;
        private HelpDictionary _helpDictionary;
        private bool _isActive;
        private bool _isAdminMode;
        private bool _isAdvancedMode;
        private DelegateCommand _loadOfflineFileCommand;
        private FirmwareUpdatePopupViewModel _popupViewModel;
        private DelegateCommand<KeyEventArgs> _previewKeyDownCommand;
        private bool _readyToScan;
        private DelegateCommand<Gen7DeviceNodeFirmwareUpdate> _removeDeviceFromQueueCommand;
        private DelegateCommand _rescanCommand;
        private Gen7DeviceNode _selectedConnectedDevice;
        private bool _showLocalPackageButton;
        private DelegateCommand<ProductTypeGen7?> _showReleaseNotesCommand;
        private bool _showSerialConfigButton;
        private DelegateCommand _startUpdateAutomatedCommand;
        private int _topGridButtonCount;
        private int _totalUpdates;
        private DelegateCommand _updateManualCommand;
        private DelegateCommand<object> _updateProductGroupCommand;
        private bool _updatingNow;
        private DelegateCommand _uploadNewSerialConfigCommand;
        private bool _usingOfflineFile;
        /// <summary>
        /// Gates both manual and automated update commands. It is cleared while scanning or
        /// updating, and it stays false after an IPM peripheral update that leads to a restart.
        /// </summary>
        private bool _canUpdate = true;
        /// <summary>
        /// MinValue makes the first navigation always scan, since its difference to now is far
        /// above one hour. It is set only when a package is matched against a non-empty device
        /// list.
        /// </summary>
        private DateTime _lastUpdateCheck = DateTime.MinValue;
        #endregion

        #region Constructors

        /// <summary>
        /// The item-changed handler is attached before any device is added, so a selection change
        /// on any device later in the list reaches the queue. The two event handlers run on the UI
        /// thread.
        /// </summary>
        public FirmwareUpdateViewModel(IEventAggregator eventAggregator, IDialogService dialogService,
            IFileDialogService fileDialogService,
            ITimerClientManager timerClientManager,
            IExecute execute, IFirmwareUpdateService firmwareUpdateService, ILogger<FirmwareUpdateViewModel> logger,
            CommandService commandService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _fileDialogService = fileDialogService;
            _execute = execute;
            _firmwareUpdateService = firmwareUpdateService;
            _logger = logger;
            _commandService = commandService;
            _timerClientManager = timerClientManager;
            // Created before any scan so the help overlay binding has an instance from the start.
            HelpDictionary = new HelpDictionary();
            IsActiveChanged += OnIsActiveChanged;

            Devices = new NotifyingObservableCollection<Gen7DeviceNodeFirmwareUpdate>();
            Devices.ItemChanged += OnDevicesItemChanged;

            _eventAggregator.GetEvent<SettingsExitedEvent>().Subscribe(EnteringOrLeavingSettings, ThreadOption.UIThread);
            _eventAggregator.GetEvent<EnableAdminEvent>().Subscribe(EnableAdmin, ThreadOption.UIThread);

            RescanCommand.RaiseCanExecuteChanged();

            // The local package button starts visible; nothing else in this class changes it.
            ShowLocalPackageButton = true;
        }

        #endregion

        #region Commands

        public DelegateCommand<Gen7DeviceNodeFirmwareUpdate> AddDeviceToQueueCommand =>
            _addDeviceToQueueCommand ??= new DelegateCommand<Gen7DeviceNodeFirmwareUpdate>(AddDeviceToQueue);

        public DelegateCommand ChangeAdvancedModeCommand
        {
            get { return _changeAdvancedModeCommand ??= new DelegateCommand(ChangeAdvancedMode); }
        }

        public NotifyingObservableCollection<Gen7DeviceNodeFirmwareUpdate> Devices
        {
            get => _devices;
            set => SetProperty(ref _devices, value);
        }

        public string DevicesToUpdateText
        {
            get => _devicesToUpdateText;
            set => SetProperty(ref _devicesToUpdateText, value);
        }

        public string HeaderInfo => Resources.Update;


        public HelpDictionary HelpDictionary
        {
            get => _helpDictionary;
            set => SetProperty(ref _helpDictionary, value);
        }

        public object Icon =>
            new PackIconOcticons
            {
                Kind = PackIconOcticonsKind.Download,
                Width = 32,
                Height = 32,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // SetProperty returns false when the value is unchanged, so a repeated assignment
                // raises no IsActiveChanged and does not reload the page.
                if (!SetProperty(ref _isActive, value)) return;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsAdminMode
        {
            get => _isAdminMode;
            set => SetProperty(ref _isAdminMode, value);
        }

        public bool IsAdvancedMode
        {
            get => _isAdvancedMode;
            set => SetProperty(ref _isAdvancedMode, value);
        }

        public DelegateCommand LoadOfflineFileCommand
        {
            get
            {
                // Offline loading and rescanning are enabled only while ReadyToScan is true.
                // ObservesCanExecute re-reads the property on its change notification, or when
                // RaiseCanExecuteChanged is called after a direct field write.
                return _loadOfflineFileCommand ??=
                    new DelegateCommand(PromptAndLoadOfflineFile).ObservesCanExecute(() => ReadyToScan);
            }
        }

        public DelegateCommand<KeyEventArgs> PreviewKeyDownCommand =>
            _previewKeyDownCommand ??= new DelegateCommand<KeyEventArgs>(PreviewKeyDown);

        public bool ReadyToScan
        {
            get => _readyToScan;
            set => SetProperty(ref _readyToScan, value);
        }

        public DelegateCommand<Gen7DeviceNodeFirmwareUpdate> RemoveDeviceFromQueueCommand =>
             _removeDeviceFromQueueCommand ??= new DelegateCommand<Gen7DeviceNodeFirmwareUpdate>(RemoveDeviceFromQueue);

        public DelegateCommand RescanCommand
        {
            get { return _rescanCommand ??= new DelegateCommand(Rescan).ObservesCanExecute(() => ReadyToScan); }
        }

        public Gen7DeviceNode SelectedConnectedDevice
        {
            get => _selectedConnectedDevice;
            set => SetProperty(ref _selectedConnectedDevice, value);
        }

        public bool ShowLocalPackageButton
        {
            get => _showLocalPackageButton;
            set => SetProperty(ref _showLocalPackageButton, value);
        }

        public DelegateCommand<ProductTypeGen7?> ShowReleaseNotesCommand =>
            _showReleaseNotesCommand ??= new(ShowReleaseNotes, CanShowReleaseNotes);

        public bool ShowSerialConfigButton
        {
            get => _showSerialConfigButton;
            set => SetProperty(ref _showSerialConfigButton, value);
        }

        /// <summary>
        /// Returns the stored command once CheckForDeviceUpdates or PromptAndLoadOfflineFile has
        /// assigned one. Before that, each read builds a new timer update command.
        /// </summary>
        public DelegateCommand StartUpdateAutomatedCommand =>
            _startUpdateAutomatedCommand ??
                new DelegateCommand(StartTimerUpdateAuto, CanStartUpdateAuto)
                    .ObservesProperty(() => DevicesToUpdateText);

        /// <summary>
        /// The ! operator has no effect at run time, so the null checks in
        /// ScanAndGetDevicesFromTimer and in the finally block of UpdateQueuedDevicesAsync still
        /// decide what happens without a connection.
        /// </summary>
        private ITimerClient TimerClient => _timerClientManager.GetCurrentConnection<ITimerClient>()!;

        public int TopGridButtonCount
        {
            get => _topGridButtonCount;
            set => SetProperty(ref _topGridButtonCount, value);
        }

        public DelegateCommand UpdateManualCommand =>
            _updateManualCommand ??= new DelegateCommand(StartUpdateManual, CanStartUpdateManual);

        public DelegateCommand<object> UpdateProductGroupCommand =>
            _updateProductGroupCommand ??= new DelegateCommand<object>(ExecuteUpdateProductGroupCommand);

        /// <summary>
        /// This is true when we press the update button, starting the actual update from here until completion.
        /// This causes some controls in the UI to become disabled.
        /// We use this rather than RaceStatus because the race status can change from the timer output
        /// despite nothing else happening in the UI. This causes unintended consequences like benign popups
        /// for validation etc to appear and observed weird behavior.
        /// The user is free to change to other tabs but this is responsive enough.
        /// </summary>
        public bool UpdatingNow
        {
            get => _updatingNow;
            set => SetProperty(ref _updatingNow, value);
        }

        public DelegateCommand UploadNewSerialConfigCommand =>
            _uploadNewSerialConfigCommand ??= new DelegateCommand(UploadNewSerialConfig);

        #endregion

        #region Events

        public event EventHandler IsActiveChanged;

        #endregion

        #region Interface Implementations

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Cleanup temp directory
            _ = _firmwareUpdateService.CleanupAsync();
        }

        /// <summary>
        /// async void, so every failure is caught and logged here rather than surfacing to the
        /// navigation caller.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The serial lane mapping upload is offered only on the HydrostarOverSerial backplane,
            // and the top grid then lays out three buttons instead of two. This runs before the
            // one-hour check, so it refreshes on every visit.
            ShowSerialConfigButton = TimerClient.ServerInfo.BackplaneType == BackplaneType.HydrostarOverSerial;
            TopGridButtonCount = ShowSerialConfigButton? 3 : 2;
            // If we updated <1hr ago, don't scan for firmware updates
            // If we have an update available from that check, don't scan again for an hour either
            var checkForUpdate = (DateTime.Now - _lastUpdateCheck) >= new TimeSpan(1, 0, 0);
            if (!checkForUpdate)
            {
                return;
            }

            try
            {
                IsAdminMode = false;
                // The list is cleared before the await, and ConfigureAwait(true) resumes on the UI
                // thread that owns the bound collection before AddRange fills it.
                Devices.Clear();
                var devices = await GetDevicesFromTimerAsync().ConfigureAwait(true);
                Devices.AddRange(devices);
                await CheckForDeviceUpdates(true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called once per device by the group command. It stops if more than one course is
        /// connected, and starts the queue loop only when no run is active; a running loop picks
        /// the new entry up because it keeps going while the queue has entries.
        /// </summary>
        private async void AddDeviceToQueue(Gen7DeviceNodeFirmwareUpdate device)
        {
            try
            {
                if (await CheckNumberOfConnectedPools())
                {
                    return;
                }

                EnqueueDevice(_devicesToUpdate, device);
                if (UpdatingNow == false)
                {
                    await UpdateQueuedDevicesAsync(_devicesToUpdate);
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Example: installed versions 2 and 4 give a lowest installed of 2, and package versions 3
        /// and 5 give a highest available of 5. Releases from 2 to 5 are then checked, and the
        /// command is enabled if any of them carries at least one note.
        /// </summary>
        private bool CanShowReleaseNotes(ProductTypeGen7? productTypeGen7)
        {
            if (productTypeGen7 == null)
            {
                return false;
            }
            if (_availableFirmware == null)
            {
                return false;
            }

            var releaseNotesViewModel = new ReleaseNotesViewModel
            {
                LatestInstalledVersion = _devices.Where(d => d.ProductType == productTypeGen7.Value).Min(d => d.FirmwareVersion),
                LatestAvailableVersion = _availableFirmware.Where(d => d.Product == productTypeGen7.Value).Max(d => d.Version)
            };

            // Only return true if we have a latest installed release in the range of available releases
            return releaseNotesViewModel.LatestInstalledVersion != null && _availableFirmware
                .Where(fr => fr.Product == productTypeGen7.Value)
                .Where(fr => fr.Version != null && (fr.Version >= releaseNotesViewModel.LatestInstalledVersion) &&
                             fr.Version <= releaseNotesViewModel.LatestAvailableVersion).Any(fr =>
                    fr.ReleaseNotes?.Any() ?? false);
        }

        /// <summary>
        /// Shared rule for both update commands: any non-empty collection enables the button.
        /// </summary>
        private static bool CanStartUpdate(ICollection selectedDevices)
        {
            // Update will be enabled if there is one or more selected items
            return selectedDevices.Count > 0;
        }

        private bool CanStartUpdateAuto()
        {
            if (!_canUpdate) return false;
            // Counts every device whose installed version is below the package version, regardless
            // of selection or update group.
            var autoDevices = Devices.Where(d => d.FirmwareVersion < d.LatestVersion).ToList();
            return CanStartUpdate(autoDevices);
        }

        private bool CanStartUpdateManual()
        {
            if (!_canUpdate) return false;
            // Requires both a user selection and a newer package version, so selecting an
            // up-to-date device does not enable the button.
            var selectedDevices = Devices.Where(d => d.IsSelected && d.UpdateAvailable).ToList();
            return CanStartUpdate(selectedDevices);
        }

        private void ChangeAdvancedMode()
        {
            IsAdvancedMode = !IsAdvancedMode;
        }

        /// <summary>
        /// Only the newest .fpk in the ProgramData Updates folder, by last write time, is read.
        /// With no folder or file, _availableFirmware keeps its previous value, but the text,
        /// command and scan state are still refreshed.
        /// </summary>
        private async Task CheckForDeviceUpdates(bool useServer)
        {
            try
            {
                ReadyToScan = false;
                // Reset first so that the next update run saves firmware from a package only when
                // this check actually found one.
                _usingOfflineFile = false;

                var dataDir = SwimmingConstants.ProgramDataDirectory;
                var updatesDir = Path.Combine(dataDir, "Updates");
                if (Directory.Exists(updatesDir))
                {
                    var updateDirInfo = new DirectoryInfo(updatesDir);
                    var updateFileInfo = updateDirInfo.GetFiles("*.fpk")
                        .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (updateFileInfo != null)
                    {
                        _availableFirmware =
                            (await _firmwareUpdateService.GetLatestVersionsFromFileAsync(updateFileInfo.FullName))
                            .ToList();
                        foreach (var device in Devices)
                        {
                            // A device's ProductGroup is matched against each record's Product.
                            // Only a strictly newer latest version sets UpdateAvailable; an equal
                            // or older one leaves it false.
                            var deviceFiles = _availableFirmware.Where(f => f.Product == device.ProductGroup).ToList();
                            device.LatestVersion = deviceFiles.Max(f => f.Version);
                            device.LatestSemanticVersion = deviceFiles.Max(f => f.SemanticVersion);
                            device.UpdateAvailable = device.LatestVersion != null &&
                                                     device.LatestVersion > device.FirmwareVersion;
                            _lastUpdateCheck = DateTime.Now;
                        }

                        _usingOfflineFile = true;
                    }
                }

                DevicesToUpdateText = GetDevicesToUpdateText();
                // Swaps the automated command for the variant that fits the pending updates and
                // raises the property change, so the bound button switches to the new instance
                // before its state is refreshed.
                SetProperty(ref _startUpdateAutomatedCommand, GetStartUpdateAutomatedCommand(), nameof(StartUpdateAutomatedCommand));
                StartUpdateAutomatedCommand.RaiseCanExecuteChanged();
                ShowReleaseNotesCommand.RaiseCanExecuteChanged();
                ReadyToScan = true;
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
                // Restored on failure as well, so the scan buttons do not stay disabled after a
                // read error.
                ReadyToScan = true;
            }
        }

        /// <summary>
        /// A true result means the caller must stop. The timer's course status is counted, and with
        /// two or more connected courses the warning is shown before returning.
        /// </summary>
        private async Task<bool> CheckNumberOfConnectedPools()
        {
            // Check if there should be more than one connection
            var systemStatus = await TimerClient.GetSystemCourseStatusAsync();
            if (systemStatus.CourseStatus.Count(s => s.IsConnected) <= 1)
            {
                return false;
            }

            // Show warning
            await _dialogService.ShowMessageAsync(
                Resources.FirmwareUpdate_MultipleCourseWarning).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Started without awaiting from the finally block of UpdateQueuedDevicesAsync. After three
        /// seconds it closes the popup only if the popup allows it; if PopupCallback has already
        /// cleared the reference, nothing happens.
        /// </summary>
        private async void ClosePopup()
        {
            try
            {
                await Task.Delay(3000);
                if (_popupViewModel is {CanClose: true})
                {
                    _popupViewModel?.CloseWindow();
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Resets the device instead of removing its queue entry: its token source is cancelled and
        /// it is deselected, so the loop's IsSelected check skips it if the entry is still queued.
        /// </summary>
        private static void DequeueDevice(ConcurrentQueue<Gen7DeviceNodeFirmwareUpdate> devices,
            Gen7DeviceNodeFirmwareUpdate device)
        {
            device.CancellationTokenSource?.Cancel();
            device.IsSelected = false;
            device.IsCancellable = false;
            device.UpdateStatus = FirmwareUpdateStatus.Undefined;
        }

        private void EnableAdmin(bool isEnabled)
        {
            IsAdminMode = isEnabled;
        }

        private static void EnqueueDevice(ConcurrentQueue<Gen7DeviceNodeFirmwareUpdate> devices,
            Gen7DeviceNodeFirmwareUpdate device, CancellationTokenSource cancellationTokenSource = null)
        {
            // A passed token source is shared by all devices in one popup run. Otherwise each
            // device gets its own. A device already in the queue is not queued a second time.
            device.CancellationTokenSource = cancellationTokenSource ?? new CancellationTokenSource();
            device.IsSelected = true;
            device.IsCancellable = true;
            // Queued is the status RemoveDeviceFromQueue requires before it resets a device, so a
            // device already being flashed keeps its progress status.
            device.UpdateStatus = FirmwareUpdateStatus.Queued;
            if (!devices.Contains(device))
                devices.Enqueue(device);
        }

        private void EnteringOrLeavingSettings(bool leaving)
        {
        }

        private void ExecuteUpdateProductGroupCommand(object parameter)
        {
            if (parameter is Gen7DeviceNodeFirmwareUpdate selectedDevice)
            {
                // Example: for a Timer-group device with an update available, every Timer-group
                // device with an update is queued, ordered by Address, or by DeviceId when Address
                // is null. Each AddDeviceToQueue call is async void and not awaited.
                _devices.Where(dev => dev.FwUpdateGroup.Equals(selectedDevice.FwUpdateGroup) &&
                                      dev.UpdateAvailable.Equals(selectedDevice.UpdateAvailable))
                    .OrderBy(dev => dev.Address ?? dev.DeviceId)
                    .ForEach(AddDeviceToQueue);
            }
            else
            {
                _ = _dialogService.ShowErrorAsync("No device group selected");
            }
        }

        /// <summary>
        /// Wraps each reported node as an expanded, unselected entry. Failures are logged and
        /// rethrown, so OnNavigatedTo logs them again and RescanTask still runs its finally block.
        /// </summary>
        private async Task<List<Gen7DeviceNodeFirmwareUpdate>> GetDevicesFromTimerAsync()
        {
            try
            {
                var deviceNodes = await TimerClient.GetConnectedDevicesAsync().ConfigureAwait(true);
                var list = deviceNodes
                    .Select(n => new Gen7DeviceNodeFirmwareUpdate(n)
                    {
                        IsExpanded = true,
                        IsSelected = false,
                    })
                    .ToList();
                // The server entry's semantic version comes from this separate server call instead
                // of the node data; without a server entry the value is unused.
                var serverSemanticVersion = await TimerClient.GetServerSemanticVersionAsync();
                var timerDevice = list.Find(t => t.ProductType == ProductTypeGen7.Gen7Server);
                if (timerDevice != null)
                {
                    timerDevice.FirmwareSemanticVersion = serverSemanticVersion;
                }

                return list;
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex, "{0} Failed!", nameof(GetDevicesFromTimerAsync));
                throw;
            }
        }

        /// <summary>
        /// Timer updates take precedence: the field node text appears only when no timer-group
        /// device has an update. With neither, the up-to-date text is shown.
        /// </summary>
        private string GetDevicesToUpdateText()
        {
            var numTimerDevicesToUpdate = Devices.Count(d =>
                d.UpdateAvailable && d.FwUpdateGroup.Equals(FwUpdateGroup.Timer));
            var numFieldDevicesToUpdate = Devices.Count(d =>
                d.UpdateAvailable && d.FwUpdateGroup.Equals(FwUpdateGroup.Peripheral));
            string devicesToUpdateText;
            if (numTimerDevicesToUpdate > 0)
            {
                // Example: three timer-group devices including a server give 3 minutes, minus 1,
                // plus 4, which is 6 minutes, formatted as 0hr 6min 0sec.
                var timerInstallTime = (numTimerDevicesToUpdate * _timerDeviceInstallTime);
                if (Devices.Any(d => d.ProductType == ProductTypeGen7.Gen7Server))
                {
                    timerInstallTime -= _timerDeviceInstallTime;
                    timerInstallTime += _timerServerInstallTime;
                }

                devicesToUpdateText = string.Format(
                    ClientWin32.Properties.Resources.FirmwareUpdateViewModel_CheckForDeviceUpdates_Timer_updates,
                    numTimerDevicesToUpdate, timerInstallTime.ToString(@"h'hr 'm'min 's'sec'"));
            }
            else if (numFieldDevicesToUpdate > 0)
            {
                // Example: two peripheral updates give 2 x 60 seconds, which is 120 seconds,
                // formatted as 0hr 2min 0sec. No server adjustment is made for field nodes.
                devicesToUpdateText = string.Format(
                    ClientWin32.Properties.Resources.FirmwareUpdateViewModel_CheckForDeviceUpdates_Field_Node_updates,
                    numFieldDevicesToUpdate,
                    TimeSpan.FromSeconds(numFieldDevicesToUpdate * _timerDeviceInstallTime.TotalSeconds).ToString(
                        @"h'hr 'm'min 's'sec'"));
            }
            else
            {
                devicesToUpdateText = ClientWin32.Properties.Resources.FirmwareUpdateViewModel_CheckForDeviceUpdates_Firmware_up_to_date;
            }

            return devicesToUpdateText;
        }

        /// <summary>
        /// The peripheral variant is chosen whenever any peripheral update exists, even when timer
        /// updates also exist. Only that variant re-evaluates when DevicesToUpdateText changes.
        /// </summary>
        private DelegateCommand GetStartUpdateAutomatedCommand()
        {
            var numFieldDevicesToUpdate = Devices.Count(d =>
                d.UpdateAvailable && d.FwUpdateGroup.Equals(FwUpdateGroup.Peripheral));
            if (numFieldDevicesToUpdate > 0)
            {
                return new DelegateCommand(StartPeripheralsUpdateAuto, CanStartUpdateAuto)
                    .ObservesProperty(() => DevicesToUpdateText);
            }

            return new DelegateCommand(StartTimerUpdateAuto, CanStartUpdateAuto);
        }

        /// <summary>
        /// Callback of the Progress instance created in UpdateQueuedDevicesAsync. It writes a
        /// status line to the popup, advances the overall bar for CommandSent reports, and copies
        /// the report onto the matching list entry.
        /// </summary>
        private void OnDeviceProgressChanged(Gen7DeviceNodeFirmwareUpdate reportedDevice)
        {
            // Overall state is in the form n of m - general status info
            // Summary shows progress, exact information text and lot more details.
            switch (reportedDevice.UpdateStatus)
            {
                case FirmwareUpdateStatus.Preparing:
                case FirmwareUpdateStatus.Erasing:
                case FirmwareUpdateStatus.Writing:
                case FirmwareUpdateStatus.Verifying:
                    UpdatePopupDetailedStatus($"{reportedDevice.ProductType}: {reportedDevice.UpdateStatus}");
                    break;
                case FirmwareUpdateStatus.Completed:
                    UpdatePopupDetailedStatus(
                        $"{reportedDevice.ProductType}: {ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateDeviceTask_Finished}");
                    break;
                case FirmwareUpdateStatus.Reflashing:
                    UpdatePopupDetailedStatus(
                        $"{reportedDevice.ProductType}: {ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateDeviceTask_Reflashing}");
                    break;
                case FirmwareUpdateStatus.UploadingFile:
                    UpdatePopupDetailedStatus(
                        $"{reportedDevice.ProductType}: {ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateDeviceTask_UploadingFiletoserver}");
                    break;
                case FirmwareUpdateStatus.CommandSent:
                    UpdatePopupDetailedStatus(
                        $"{reportedDevice.ProductType}: {ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateDeviceTask_StartingUpdate}");
                    break;
            }

            if (reportedDevice.UpdateStatus == FirmwareUpdateStatus.CommandSent)
            {
                // Update overall progress, which shows the status of
                // previous completed and current task at once.
                var overallProgress = (_totalUpdates - (_devicesToUpdate.Count + 1)) * MaxProgress + reportedDevice.Progress;
                UpdatePopupOverallProgress(overallProgress);
            }

            // The reported object may not be the list entry, so it is matched on DeviceId, Bus and
            // Address. A report with no match updates only the popup.
            var device = Devices.FirstOrDefault(f =>
                f.DeviceId == reportedDevice.DeviceId &&
                f.Bus == reportedDevice.Bus &&
                f.Address == reportedDevice.Address
            );
            if (device == null)
            {
                return;
            }

            device.UpdateStatus = reportedDevice.UpdateStatus;
            device.Progress = reportedDevice.Progress;
            device.PacketCount = reportedDevice.PacketCount;
        }

        /// <summary>
        /// Selecting a device queues it. A deselected device stays out of the queue, or stays in it
        /// unselected, and the loop skips entries whose IsSelected is false.
        /// </summary>
        private void OnDevicesItemChanged(object sender, ItemChangedEventArgs itemChangedEventArgs)
        {
            var device = sender as Gen7DeviceNodeFirmwareUpdate;
            // Only a change of IsSelected to true enqueues the device. Every other property change
            // just refreshes the command state.
            if (device != null && device.IsSelected && itemChangedEventArgs.PropertyName == nameof(Gen7DeviceNodeFirmwareUpdate.IsSelected))
            {
                EnqueueDevice(_devicesToUpdate, device);
            }

            // Raised for any property change on any device, through _execute.OnUIThread, so the
            // command state is refreshed on the UI thread.
            _execute.OnUIThread(UpdateManualCommand.RaiseCanExecuteChanged);
            _execute.OnUIThread(StartUpdateAutomatedCommand.RaiseCanExecuteChanged);
        }

        private void OnIsActiveChanged(object sender, EventArgs eventArgs)
        {
            if (IsActive)
            {
                // A null context is passed; neither navigation handler reads it.
                OnNavigatedTo(null);
            }
            else
            {
                OnNavigatedFrom(null);
            }
        }

        private void OnPopupViewModelCancellationRequested(object sender, EventArgs e)
        {
            UpdatePopupBasicStatus(ClientWin32.Properties.Resources.FirmwareUpdateViewModel_OnPopupViewModelCancellationRequested_Cancelling);
            UpdatePopupDetailedStatus(ClientWin32.Properties.Resources.FirmwareUpdateViewModel_OnPopupViewModelCancellationRequested_CancelRequested);
            // After draining, the loop finds no further device, and the device being flashed
            // receives the cancelled run token. If the loop does iterate again,
            // ThrowIfCancellationRequested ends the run with the Cancelled status.
            while (!_devicesToUpdate.IsEmpty)
            {
                _devicesToUpdate.TryDequeue(out _);
            }

            // The handler removes itself so a second cancel request is ignored. PopupCallback
            // removes it again later, which has no effect on an event it is no longer attached to.
            _popupViewModel.CancellationRequested -= OnPopupViewModelCancellationRequested;

            _fwUpdateCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Runs when the popup dialog closes. Clearing the reference makes the status helpers and
        /// ClosePopup do nothing for the rest of the run.
        /// </summary>
        private void PopupCallback(FirmwareUpdatePopupViewModel popupViewModel)
        {
            _popupViewModel.CancellationRequested -= OnPopupViewModelCancellationRequested;
            _popupViewModel = null;
        }

        private void PreviewKeyDown(KeyEventArgs args)
        {
        }

        private async void PromptAndLoadOfflineFile()
        {
            try
            {
                var filter = new FileType("Offline Firmware Package", ".fpk");
                // Returns without changes when the dialog result is not valid, for example when
                // the user cancels the dialog.
                var dialogResult = _fileDialogService.ShowOpenFileDialog(types: [filter], initialType: filter);
                if (!dialogResult.IsValid)
                {
                    return;
                }

                string filePath = dialogResult.FileName;
                // Uses the same version matching as CheckForDeviceUpdates, but on the file the
                // user chose instead of the newest file in the Updates folder.
                _availableFirmware = (await _firmwareUpdateService.GetLatestVersionsFromFileAsync(filePath)).ToList();
                foreach (var device in Devices)
                {
                    var deviceFiles = _availableFirmware.Where(f => f.Product == device.ProductGroup).ToList();
                    device.LatestVersion = deviceFiles.Max(f => f.Version);
                    device.LatestSemanticVersion = deviceFiles.Max(f => f.SemanticVersion);
                    device.UpdateAvailable = device.LatestVersion != null &&
                                             device.LatestVersion > device.FirmwareVersion;
                    _lastUpdateCheck = DateTime.Now;
                }

                // Marks the package as the firmware source for the next run's
                // SaveFirmwareFileToDiskAsync calls.
                _usingOfflineFile = true;
                DevicesToUpdateText = GetDevicesToUpdateText();
                SetProperty(ref _startUpdateAutomatedCommand, GetStartUpdateAutomatedCommand(), nameof(StartUpdateAutomatedCommand));
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
            finally
            {
                // Runs even after a read failure, so the release-notes buttons follow whatever
                // _availableFirmware now holds.
                ShowReleaseNotesCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task PromptUserForClientUpdate(Gen7DeviceNodeFirmwareUpdate clientDevice)
        {
            // If in release mode...
            if (!IsAdvancedMode && clientDevice.UpdateAvailable)
            {
                // See if the user wants to install new client software
                var result = await _dialogService.ShowYesNoQuestionAsync(
                    ClientWin32.Properties.Resources.FirmwareUpdateViewModel_PromptUserForClientUpdate_NewUpdateAvailable);
                if (result)
                {
                    // We can only be running if the server can reboot us.
                    // Start update with server will work whether in package or advanced mode.
                    EnqueueDevice(_devicesToUpdate, clientDevice);
                    // UpdateWithPopup opens the popup before its first await, so the title is set
                    // while the update runs, before the popup can close.
                    var update = UpdateWithPopup();
                    _popupViewModel.Title =
                        ClientWin32.Properties.Resources.FirmwareUpdateViewModel_PromptUserForClientUpdate_PopupTitle;
                    await update;
                }
            }
        }

        /// <summary>
        /// Ensures all relevant buttons are enabled/disabled in the UI.
        /// </summary>
        private void RaiseCanExecuteOnCommands()
        {
            // Needed after writing _readyToScan or _canUpdate directly: field writes raise no
            // property change, so the observed can-execute checks would otherwise keep their old
            // state.
            RescanCommand.RaiseCanExecuteChanged();
            UpdateManualCommand.RaiseCanExecuteChanged();
            LoadOfflineFileCommand.RaiseCanExecuteChanged();
            StartUpdateAutomatedCommand.RaiseCanExecuteChanged();
        }

        private void RemoveDeviceFromQueue(Gen7DeviceNodeFirmwareUpdate device)
        {
            // Cancels the device's own token source whatever its status, but resets only a device
            // that is still Queued; a device already preparing or writing keeps its status.
            device.CancellationTokenSource.Cancel();
            if (device.UpdateStatus != FirmwareUpdateStatus.Queued)
            {
                return;
            }

            DequeueDevice(_devicesToUpdate, device);
        }

        private async void Rescan()
        {
            try
            {
                await RescanTask();
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// Disables the commands and shows the blocking message before any await. The finally block
        /// re-enables the commands and hides the message even when scanning fails, and the
        /// exception then propagates to the caller.
        /// </summary>
        private async Task RescanTask()
        {
            // This prevents the start update buttons from being re-enabled; forcing a rescan is needed
            UpdatingNow = false;

            _readyToScan = false;
            _canUpdate = false;
            RaiseCanExecuteOnCommands();
            _commandService.ShowBlockingMessage.Execute(Resources.PleaseWait);
            _logger.LogDebug("Rescanning");
            try
            {
                Devices.Clear();
                // The scan waits for the hardware scan plus six seconds before the list is
                // refilled, so the page stays empty behind the blocking message during that time.
                Devices.AddRange(await ScanAndGetDevicesFromTimer());
                _logger.LogDebug("Checking For New Updates");
                await CheckForDeviceUpdates(true);
            }
            finally
            {
                _readyToScan = true;
                _canUpdate = true;
                RaiseCanExecuteOnCommands();
                _commandService.HideBlockingMessage.Execute(null);
            }
        }

        /// <summary>
        /// Starts a hidden cmd.exe that pings localhost four times as a delay of a few seconds and
        /// then launches the entry executable again. Meanwhile this instance shuts down on the UI
        /// thread; if the executable path is null, the app still shuts down without a relaunch.
        /// </summary>
        private void RestartClient()
        {
            var currentExecutable = Assembly.GetEntryAssembly()?.Location;
            if (currentExecutable != null)
            {
                var startInfo = new ProcessStartInfo
                {
                    Arguments = $"/C ping 127.0.0.1 -n 4 && \"{currentExecutable}\"",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = "cmd.exe"
                };
                Process.Start(startInfo);
            }

            _execute.OnUIThread(() => Application.Current.Shutdown());
        }


        /// <summary>
        /// Returns an empty list when there is no timer connection. Otherwise it triggers a
        /// hardware scan and waits six seconds before reading the device list.
        /// </summary>
        private async Task<List<Gen7DeviceNodeFirmwareUpdate>> ScanAndGetDevicesFromTimer()
        {
            if (TimerClient == null)
            {
                return new();
            }

            await TimerClient?.ScanTimerHardwareAsync();

            // Give devices 6 seconds to report in
            await Task.Delay(6000);
            return await GetDevicesFromTimerAsync();
        }

        /// <summary>
        /// Builds the release list oldest first, with one header line, version and short release
        /// date, per release, followed by that release's notes. A release without notes still gets
        /// its header. The dialog is not awaited.
        /// </summary>
        private void ShowReleaseNotes(ProductTypeGen7? productTypeGen7)
        {
            if (productTypeGen7 == null)
            {
                return;
            }

            var releaseNotesViewModel = new ReleaseNotesViewModel
            {
                LatestInstalledVersion = _devices.Where(d => d.ProductType == productTypeGen7.Value)
                    .Min(d => d.FirmwareVersion),
                LatestAvailableVersion =
                    _availableFirmware.Where(d => d.Product == productTypeGen7.Value).Max(d => d.Version)
            };

            // Example: lowest installed version 3 and package versions 2, 3, 4 and 5 list releases
            // 3, 4 and 5. The installed version itself is included because the lower bound is
            // inclusive.
            foreach (var fr in _availableFirmware.Where(fr => fr.Product == productTypeGen7.Value && // Matching device
                                                              fr.Version >= releaseNotesViewModel.LatestInstalledVersion && //Release has version, which we are above
                                                              fr.Version <= releaseNotesViewModel
                                                                  .LatestAvailableVersion) // Matching versions
                         .OrderBy(fr => fr.Version))
            {
                releaseNotesViewModel.ReleaseNotes.Add(
                    new ReleaseNote {IsHeader = true, Note = $"v{fr.Version} - {fr.DateReleased:d}"});
                foreach (var note in fr.ReleaseNotes ?? [])
                {
                    releaseNotesViewModel.ReleaseNotes.Add(new ReleaseNote {IsHeader = false, Note = note});
                }
            }

            _ = _dialogService.ShowDialogFromViewModelAsync(releaseNotesViewModel);
        }

        /// <summary>
        /// Unlike the timer variant, no reboot warning is shown before a peripheral update.
        /// </summary>
        private async void StartPeripheralsUpdateAuto()
        {
            try
            {
                if (await CheckNumberOfConnectedPools())
                {
                    return;
                }

                // Clearing every selection first means devices chosen earlier stay unselected, and
                // the loop skips them even if they are still queued. Each new selection queues its
                // device through OnDevicesItemChanged.
                Devices.ForEach(d => d.IsSelected = false);
                // We only match those field updates (remote and transmit), that is already available in the update folder.
                Devices.Where(d => d.LatestVersion > d.FirmwareVersion && d.FwUpdateGroup == FwUpdateGroup.Peripheral)
                    .ForEach(d => d.IsSelected = true);
                await UpdateWithPopup();
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        private async void StartTimerUpdateAuto()
        {
            try
            {
                if (await CheckNumberOfConnectedPools())
                {
                    return;
                }

                // The same selection reset as the peripheral variant, limited to Timer-group
                // devices with a newer package version. The reboot message is awaited before the
                // run starts.
                Devices.ForEach(d => d.IsSelected = false);
                Devices.Where(d => d.LatestVersion > d.FirmwareVersion && d.FwUpdateGroup == FwUpdateGroup.Timer)
                    .ForEach(d => d.IsSelected = true);
                await _dialogService.ShowMessageAsync(Resources.YourGen7MayReboot).ConfigureAwait(true);
                await UpdateWithPopup();
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        private async void StartUpdateManual()
        {
            try
            {
                if (await CheckNumberOfConnectedPools())
                {
                    return;
                }
                // Opens no popup. The popup status helpers do nothing while no popup is open.
                Devices.Where(d => d.IsSelected)
                    .ForEach(device => EnqueueDevice(_devicesToUpdate, device));

                await UpdateQueuedDevicesAsync(_devicesToUpdate);
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }

        /// <summary>
        /// After a rescan, copies the new firmware versions onto the matching entries. An entry the
        /// timer no longer reports is reset through DequeueDevice.
        /// </summary>
        private async Task UpdateClientDeviceList(IEnumerable<Gen7DeviceNodeFirmwareUpdate> clientDevices)
        {
            var newDevices = await ScanAndGetDevicesFromTimer();
            foreach (var device in clientDevices)
            {
                var root = newDevices.Find(f =>
                    f.DeviceId == device.DeviceId &&
                    f.Bus == device.Bus &&
                    f.Address == device.Address
                );
                if (root != null)
                {
                    device.FirmwareSemanticVersion = root.FirmwareSemanticVersion;
                    device.FirmwareVersion = root.FirmwareVersion;
                }
                else
                {
                    DequeueDevice(_devicesToUpdate, device);
                }
            }
        }

        private void UpdatePopupBasicStatus(string message)
        {
            if (_popupViewModel != null)
            {
                _popupViewModel.UpdateStatus = message;
            }
        }


        private void UpdatePopupDetailedStatus(string message)
        {
            // Repeated reports with the same text, such as many Writing reports for one device,
            // add a single output line.
            if (_popupViewModel?.OutputWindow.LastOrDefault() == message)
            {
                return;
            }

            _popupViewModel?.OutputWindow.Add(message);
        }

        private void UpdatePopupOverallMaxProgress(int maxProgress)
        {
            if (_popupViewModel == null)
            {
                return;
            }

            _popupViewModel.ProgressMax = maxProgress;
        }

        private void UpdatePopupOverallProgress(long progress)
        {
            if (_popupViewModel == null)
            {
                return;
            }

            // The bar only moves forward. For example, with the bar at 1400, a report that
            // computes 1200 is ignored.
            if ((int)progress > _popupViewModel.Progress)
            {
                _popupViewModel.Progress = (int)progress;
            }
        }

        /// <summary>
        /// Drains the shared queue one device at a time: it checks power and race state, adds the
        /// timer server when needed, flashes the server first and the IPM peripheral last, and
        /// always restores measure mode before freeing the page.
        /// </summary>
        private async Task UpdateQueuedDevicesAsync(ConcurrentQueue<Gen7DeviceNodeFirmwareUpdate> devicesToUpdate)
        {
            bool serverUpdateSuccessful = false;
            bool timerChangesMade = false;
            bool peripheralChangesMade = false;
            bool completed = true;
            try
            {
                // The page is locked before the first await, so no second run or scan can start
                // while this one is set up.
                _readyToScan = false;
                _canUpdate = false;
                UpdatingNow = true;
                RaiseCanExecuteOnCommands();

                // Progress<T> posts its callbacks to the synchronization context captured here, so
                // OnDeviceProgressChanged runs there rather than on the thread doing the flashing.
                var masterProgress = new Progress<Gen7DeviceNodeFirmwareUpdate>(OnDeviceProgressChanged);
                _eventAggregator.GetEvent<FirmwareUpdatingEvent>().Publish();

                // Only selected entries are counted. For example, two selected devices plus one
                // unselected leftover give a total of 2.
                _totalUpdates = devicesToUpdate.Count(d => d.IsSelected);
                UpdatePopupBasicStatus(
                    ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateQueuedDevicesAsync_StartingFirmwareUpdate);
                // A fresh source for each run, so a cancellation from an earlier popup does not
                // end this one.
                _fwUpdateCancellationTokenSource = new CancellationTokenSource();
                var powerState = PowerStateW32.GetPowerState();
                // The power check is skipped when a debugger is attached or IsOnExternalPower is
                // null. Otherwise both AC power online and a true flag are required.
                if (!Debugger.IsAttached && ClientConstants.IsOnExternalPower != null &&
                    (powerState.ACLineStatus != ACLineStatus.Online || !ClientConstants.IsOnExternalPower.Value))
                {
                    await _dialogService.ShowMessageAsync(Resources.ExternalPowerRequired);
                    // Every queued device is reset and deselected; the entries stay in the queue
                    // until a later loop skips them.
                    devicesToUpdate.ForEach(d => DequeueDevice(devicesToUpdate, d));
                    return;
                }

                // Warn the user if a race is running and stop unless they confirm
                if (await TimerClient.GetRaceRunningStatusAsync())
                {
                    if (!await _dialogService.ShowYesNoQuestionAsync(
                            Resources.FirmwareUpdateQuestion_RaceRunning))
                    {
                        // Declining returns early, but the finally block still restores measure
                        // mode and frees the page.
                        return;
                    }
                }

                var serverDevice = Devices.FirstOrDefault(x => x.ProductType == ProductTypeGen7.Gen7Server);
                if (serverDevice != null)
                {
                    serverDevice.UpdateAvailable = serverDevice.LatestVersion > serverDevice.FirmwareVersion;
                    // The server is added only when its package version is newer and it is not
                    // queued yet. In admin mode no question is asked and the server is not added.
                    if (serverDevice.UpdateAvailable &&
                        devicesToUpdate.All(d => d.ProductType != ProductTypeGen7.Gen7Server))
                    {
                        if (!IsAdminMode)
                        {
                            if (await _dialogService.ShowYesNoQuestionAsync(
                                    ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateQueuedDevicesAsync_RequiredTimerServerUpdate))
                                EnqueueDevice(devicesToUpdate, serverDevice);
                        }
                    }
                }

                // Counts all queue entries, including unselected leftovers and an added server.
                // For example, three entries give a maximum of 3000.
                UpdatePopupOverallMaxProgress(devicesToUpdate.Count * MaxProgress);
                while (!devicesToUpdate.IsEmpty)
                {
                    //Set hydrostar to test mode(lane 0) so the hardware doesn't add the time to the time line
                    await TimerClient.SetMeasureModeAsync(new MeasureModeInfo(0, false, false, false));
                    var cancellationToken = _fwUpdateCancellationTokenSource.Token;
                    cancellationToken.ThrowIfCancellationRequested();
                    // Checked before the dequeue, so the device about to be taken counts too. The
                    // flag stays set for the rest of the run.
                    if (devicesToUpdate.Any(d => d.ProductType is ProductTypeGen7.Gen7Remote or ProductTypeGen7.Gen7Transmitter))
                        peripheralChangesMade = true;

                    devicesToUpdate.TryDequeue(out var device);
                    if (device == null)
                    {
                        // A failed dequeue just goes back to the empty check at the top of the
                        // loop.
                        continue;
                    }

                    // The timer server is updated before the other queued devices, unless it was deselected
                    if (devicesToUpdate.Any(d => d.ProductType == ProductTypeGen7.Gen7Server && d.IsSelected))
                    {
                        // Rotates the queue until the selected server device comes to the front,
                        // putting every other device back at the tail, so the server is flashed
                        // first whatever the enqueue order.
                        while (device?.ProductType != ProductTypeGen7.Gen7Server || !device.IsSelected)
                        {
                            devicesToUpdate.Enqueue(device);
                            devicesToUpdate.TryDequeue(out device);
                        }

                        // Treat the variable timing from the NLC as a rough estimate
                        var estimatedProgressMs = (int)_timerServerInstallTime.TotalMilliseconds;
                        // Has to be before reflash, which sets progress to 0, and can differ depending on the type, so this forces a common value.
                        device.PacketCount = estimatedProgressMs;
                        UpdatePopupBasicStatus(
                            string.Format(
                                Resources.FirmwareUpdateStatus_DevicesComplete,
                                _totalUpdates - devicesToUpdate.Count,
                                _totalUpdates)); // "Processed X of Y"

                        // Save to a file to send to NLC
                        var serverFirmwareFile = await _firmwareUpdateService.SaveFirmwareFileToDiskAsync(device, _usingOfflineFile);
                        // Will automatically decrypt
                        await _timerClientManager.UpdateDeviceFirmwareAsync(serverFirmwareFile, device,
                            masterProgress, _fwUpdateCancellationTokenSource.Token);
                        // Deselecting the server after its update makes the check below skip it
                        // instead of flashing it a second time.
                        timerChangesMade = true;
                        device.IsSelected = false;
                    }

                    // Skips unselected leftovers, devices reset by DequeueDevice, and the server
                    // just flashed above.
                    if (!device.IsSelected)
                    {
                        continue;
                    }

                    // Replaces the source set by EnqueueDevice with a fresh one for this device
                    // alone.
                    device.CancellationTokenSource = new CancellationTokenSource();

                    // This device is updated last, so while others are waiting...
                    if (device.ProductType == ProductTypeGen7.Gen786IpmPeripheral && !devicesToUpdate.IsEmpty)
                    {
                        devicesToUpdate.Enqueue(device); // ... re-queue it to be last ...
                        continue; // ... and don't do anything else.
                    }

                    // Example: with a total of 3 and two entries left after this dequeue, the
                    // popup shows 1 of 3.
                    UpdatePopupBasicStatus(
                        string.Format(
                            Resources.FirmwareUpdateStatus_DevicesComplete,
                            _totalUpdates - devicesToUpdate.Count,
                            _totalUpdates)); // "Processed X of Y"

                    timerChangesMade = timerChangesMade || device.ProductType == ProductTypeGen7.Gen7Server;

                    var firmwareFile = await _firmwareUpdateService.SaveFirmwareFileToDiskAsync(device, _usingOfflineFile,
                        _fwUpdateCancellationTokenSource.Token);
                    // Will automatically decrypt
                    await _timerClientManager.UpdateDeviceFirmwareAsync(firmwareFile, device,
                        masterProgress, _fwUpdateCancellationTokenSource.Token);
                    // Set only after an IPM peripheral flash returns without throwing. It selects
                    // the restart path in the finally block and suppresses the rescan below.
                    serverUpdateSuccessful = serverUpdateSuccessful || device.ProductType == ProductTypeGen7.Gen786IpmPeripheral;
                }

                // Rescan for the new versions unless the client restarts or a device is still busy
                if (!serverUpdateSuccessful && !Devices.Any(x => x.UpdateStatus is FirmwareUpdateStatus.Preparing
                        or FirmwareUpdateStatus.Erasing or FirmwareUpdateStatus.Writing
                        or FirmwareUpdateStatus.Verifying or FirmwareUpdateStatus.Rebooting))
                {
                    await RescanTask();
                }
            }
            catch (Exception exc)
            {
                // Cancellation and failure get different status texts, and the exception message
                // is added to the output. Clearing completed is reported in FirmwareUpdatedEvent.
                UpdatePopupBasicStatus(exc is OperationCanceledException
                    ? ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateQueuedDevicesAsync_Cancelled
                    : ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateQueuedDevicesAsync_Failed);
                UpdatePopupDetailedStatus(exc.Message);
                completed = false;
                _logger.LogError(exc.Message);
            }
            finally
            {
                // Test mode was set inside the loop, so normal measuring for the current course is
                // restored on every exit path, including cancel and failure; a timer that cannot be
                // reached then is logged, and the page is still freed below.
                try
                {
                    if (TimerClient != null) await TimerClient.SetMeasureModeAsync(new MeasureModeInfo(ClientConstants.CurrentCourseId,
                        true, true, true));
                }
                catch (Exception exc)
                {
                    _logger.LogError(exc.Message);
                }
                // The restart path shows the message with RestartClient as its callback and
                // publishes no FirmwareUpdatedEvent.
                if (serverUpdateSuccessful)
                {
                    // Disable firmware scan. We will be restarting the app soon
                    _canUpdate = false;
                    _dialogService.ShowMessageWithCallback(
                        ClientWin32.Properties.Resources.FirmwareUpdateViewModel_UpdateQueuedDevicesAsync_PowerControllerShutdown,
                        RestartClient);
                }
                else
                {
                    // Reports whether any timer or peripheral change was made and whether the run
                    // completed. The last value is always false on this branch.
                    _eventAggregator.GetEvent<FirmwareUpdatedEvent>()
                        .Publish(new FirmwareUpdatedEventInfo(timerChangesMade || peripheralChangesMade, completed,
                            serverUpdateSuccessful));
                    _canUpdate = true;
                }

                // Field writes again, followed by RaiseCanExecuteOnCommands. The popup closes
                // three seconds later through ClosePopup.
                _readyToScan = true;
                UpdatingNow = false;
                ClosePopup();
                RaiseCanExecuteOnCommands();
            }
        }

        /// <summary>
        /// Opens a popup that gives progress to the end user
        /// </summary>
        /// <returns></returns>
        private async Task UpdateWithPopup()
        {
            _popupViewModel = new FirmwareUpdatePopupViewModel
            {
                Title = "Updating Firmware..."
            };
            // Subscribed before the dialog is shown, so a cancel request from the first moment is
            // handled.
            _popupViewModel.CancellationRequested += OnPopupViewModelCancellationRequested;
            _dialogService.ShowDialogFromViewModel(_popupViewModel, PopupCallback);
            // Queues every selected device with the run-wide source. Devices already queued by
            // selection changes only have their state refreshed, because EnqueueDevice skips
            // duplicates.
            Devices.Where(d => d.IsSelected)
                .ForEach(device => EnqueueDevice(_devicesToUpdate, device, _fwUpdateCancellationTokenSource));
            await UpdateQueuedDevicesAsync(_devicesToUpdate);
        }

        /// <summary>
        /// Asks for confirmation, then a JSON file; declining or cancelling either step returns
        /// silently. The file's contents are streamed to the timer together with a default
        /// SerialConfigFileInfo.
        /// </summary>
        private async void UploadNewSerialConfig()
        {
            try
            {
                var dialogResult = await _dialogService.ShowYesNoQuestionAsync(Resources.ReplaceSerialLaneMapping);

                if (!dialogResult)
                {
                    return;
                }
            
                var filter = new FileType("JSON File (*.json)", ".json");
                var fileResult = _fileDialogService.ShowOpenFileDialog(types: [filter], initialType: filter);
                if (!fileResult.IsValid || !File.Exists(fileResult.FileName))
                {
                    return;
                }

                string filePath = fileResult.FileName;
            
                var asyncEnumerable = File.OpenRead(filePath).ToAsyncEnumerable();
                var wasUploaded = await TimerClient.UpdateSerialConfigFileAsync(asyncEnumerable, new SerialConfigFileInfo());
                var msg = wasUploaded ? Resources.SerialLaneMappingUploadSucceeded : Resources.SerailLaneMappingUploadFailed;
                // A success is shown as a message and a failure through the error dialog.
                await (wasUploaded ? _dialogService.ShowMessageAsync(msg) : _dialogService.ShowErrorAsync(msg));
            }
            catch (Exception ex)
            {
                _logger.LogErrorWithCallerName(ex);
            }
        }
        #endregion
    }
}
