/*
 * View model for the printing settings page, which registers its LoadSettings and SaveSettings
 * with the shared load and save commands. LoadSettings copies paper size, printer, preview and
 * auto-print from ClientSettings.Instance, refreshes the printer list, and then calls
 * ConfigureTrackedNotifyingObjects. SaveSettings writes them back and persists, unless only
 * defaults are being gathered. The system default printer is held in two forms: the
 * UseDefaultPrinter flag and the localized label at index 0 of AvailablePrinters.
 * OnPropertyChanged keeps the two in sync, and FindAvailablePrinters detaches that handler while
 * it rebuilds the list. Activation changes and leaving settings publish help-context events
 * carrying this page's HelpDictionary.
 */
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.BaseClasses;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.ReportingData;
using LanviTia.WpfHelpOverlay;
using MahApps.Metro.IconPacks;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using Microsoft.Extensions.DependencyInjection;


namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    /// <summary>
    /// Contain the view model data and behavior for the print settings console
    /// </summary>
    public sealed class PrintingSettingsViewModel : SettingsModelBase
    {
        private readonly ILogger<PrintingSettingsViewModel> _logger;
        private bool _autoPrint;
        private ObservableCollection<string> _availablePrinters;
        private DelegateCommand _findAvailablePrintersCommand;
        private HelpDictionary _helpDictionary;
        private PaperSizes _paperSize;
        private string _selectedPrinter;
        private bool _showPrintPreview;
        /// <summary>
        /// True when the system default printer is chosen; it is saved as the "default" sentinel
        /// instead of a printer name.
        /// </summary>
        private bool _useDefaultPrinter;

        #region constructors

    
        // Pull these services from the DI container 
        public PrintingSettingsViewModel(IEventAggregator eventAggregator, CommandService commandService, ILogger<PrintingSettingsViewModel> logger) : base(eventAggregator)
        {
            _logger = logger;
            // An empty help dictionary, passed along in every help-context event this page
            // publishes.
            HelpDictionary  = new HelpDictionary();
            IsActiveChanged += OnIsActiveChanged;

            // Both handlers receive a SaveSettingsPackage whenever the command service executes
            // these commands.
            commandService.LoadSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(LoadSettings));
            commandService.SaveSettingsCommand.RegisterCommand(new DelegateCommand<SaveSettingsPackage>(SaveSettings));
 
            // Handled on the UI thread; only the leaving case does anything.
            EventAggregator.GetEvent<SettingsExitedEvent>().Subscribe(EnteringOrLeavingSettings, ThreadOption.UIThread);
            // Attached last, so the property assignments above do not run the printer sync.
            PropertyChanged += OnPropertyChanged;
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Autoprint gets or sets the AutoPrint property.
        /// </summary>
        public bool AutoPrint
        {
            get => _autoPrint;
            set => SetTrackedProperty(ref _autoPrint, value);
        }

        public ObservableCollection<string> AvailablePrinters
        {
            // Created lazily, so Clear and Add in FindAvailablePrinters never act on null.
            get => _availablePrinters ?? (_availablePrinters = new ObservableCollection<string>());
            set => SetProperty(ref _availablePrinters, value);
        }

        /// <summary>
        /// Built on first access and reused afterwards.
        /// </summary>
        public DelegateCommand FindAvailablePrintersCommand => _findAvailablePrintersCommand ??= new DelegateCommand(FindAvailablePrinters);

        /// <summary>
        /// The header shown for this settings page.
        /// </summary>
        public string HeaderInfo => Common.Properties.Resources.Printing;

        public HelpDictionary HelpDictionary
        {
            get => _helpDictionary;
            set => SetProperty(ref _helpDictionary, value);
        }

        /// <summary>
        /// Sets the Icon that will display for this page.
        /// </summary>
        public object Icon => new PackIconModern()
        {
            Kind = PackIconModernKind.Printer,
            Width = 32,
            Height = 32,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        public PaperSizes PaperSize
        {
            get => _paperSize;
            set => SetTrackedProperty(ref _paperSize, value);
        }

        /// <summary>
        /// Gets and sets the SelectedPrinter property.
        /// </summary>
        public string SelectedPrinter
        {
            get => _selectedPrinter;
            set => SetTrackedProperty(ref _selectedPrinter, value);
        }

        /// <summary>
        /// Gets or sets whether a print preview is shown.
        /// </summary>
        public bool ShowPrintPreview
        {
            get => _showPrintPreview;
            set => SetTrackedProperty(ref _showPrintPreview, value);
        }

        public bool UseDefaultPrinter
        {
            get => _useDefaultPrinter;
            // Uses SetProperty, not SetTrackedProperty, because this value is derived from
            // SelectedPrinter and the saved settings.
            set => SetProperty(ref _useDefaultPrinter, value);
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Withdraws this page's help context when settings are exited; entering (leaving false)
        /// publishes nothing.
        /// </summary>
        private void EnteringOrLeavingSettings(bool leaving)
        {
            if (leaving)
            {
                var args = new HelpContextChangedEventArgs(false, HelpDictionary, nameof(PrintingSettingsViewModel));
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(args);
            }
        }

        /// <summary>
        /// FindAvailablePrinters makes sure the list is populated in the print settings. It finds all the printers that are installed on the system.
        /// </summary>
        private void FindAvailablePrinters()
        {
            // The event that owns the select box will cause a changed event to fire, but its meaningless to use in this place, so we simply disable and re-enable
            // the event watcher. 
            PropertyChanged -= OnPropertyChanged;
            AvailablePrinters.Clear();
            AvailablePrinters.Add(Common.Properties.Resources.SystemDefaultPrinter);
            AvailablePrinters.AddRange(PrinterSettings.InstalledPrinters.Cast<string>().Select(p => p.ToString()));

            // Make sure selected printer is something valid
            if (UseDefaultPrinter)
            {
                // The handler is detached here, so this assignment does not recompute
                // UseDefaultPrinter.
                SelectedPrinter = AvailablePrinters[0];
            }

            PropertyChanged += OnPropertyChanged;
        }

        private void LoadSettings(SaveSettingsPackage settings)
        {
            PaperSize = ClientSettings.Instance.PaperSize;

            // The "default" sentinel must match the value SaveSettings writes.
            UseDefaultPrinter = ClientSettings.Instance.SelectedPrinter == "default";
            // Runs after UseDefaultPrinter is set, so a default choice selects index 0 of the
            // fresh list.
            FindAvailablePrinters(); // get the discovery process to always make sure the printers list is updated.

            if (!UseDefaultPrinter)
            {
                // The handler is attached at this point, so UseDefaultPrinter is recomputed by
                // comparing the stored name with the label at index 0.
                SelectedPrinter = ClientSettings.Instance.SelectedPrinter;
            }

            ShowPrintPreview = ClientSettings.Instance.ShowPrintPreview;
            AutoPrint = ClientSettings.Instance.AutoPrintOnReset;


            // Called after every tracked property has its loaded value.
            ConfigureTrackedNotifyingObjects();
        }

        private void OnIsActiveChanged(object sender, System.EventArgs eventArgs)
        {
            // When active, the page announces its header and shows its help context; when
            // inactive, it withdraws the help context.
            if (IsActive)
            {
                EventAggregator.GetEvent<CurrentSettingsPageChangedEvent>().Publish(HeaderInfo);
                var args = new HelpContextChangedEventArgs(true, HelpDictionary, nameof(PrintingSettingsViewModel));
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(args);
            }
            else
            {
                var args = new HelpContextChangedEventArgs(false, HelpDictionary, nameof(PrintingSettingsViewModel));
                EventAggregator.GetEvent<HelpContextChangedEvent>().Publish(args);
            }
        }

        /// <summary>
        /// Keeps UseDefaultPrinter in step with a user's pick. Choosing the label at index 0 gives
        /// true, and choosing a named printer such as A gives false.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // User change printers
            if (args.PropertyName == nameof(SelectedPrinter))
                UseDefaultPrinter = SelectedPrinter == AvailablePrinters[0];
        }

        private void SaveSettings(SaveSettingsPackage settings)
        {
            // Logged even when the early return below is taken.
            _logger.LogDebugWithCallerName("{0}: PrintingSettingsViewModel", nameof(SaveSettings));
            // A defaults-gathering pass leaves ClientSettings untouched and persists nothing.
            if (settings.JustGatherDefaults)
                return;


            ClientSettings.Instance.PaperSize = PaperSize;
            ClientSettings.Instance.AutoPrintOnReset = AutoPrint;

            // The "default" sentinel is saved instead of the localized label, and LoadSettings
            // maps it back to UseDefaultPrinter.
            if (UseDefaultPrinter)
            {
                ClientSettings.Instance.SelectedPrinter = "default";
            }
            else
            {
                ClientSettings.Instance.SelectedPrinter = SelectedPrinter;
            }

            ClientSettings.Instance.ShowPrintPreview = ShowPrintPreview;

            // Persists only after every field above has been assigned.
            ClientSettings.Instance.SaveSettings();
        }

        #endregion methods
    }
}
