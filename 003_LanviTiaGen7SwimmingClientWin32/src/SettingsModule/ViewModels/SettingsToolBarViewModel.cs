/*
 * Drives the toolbar shown with settings pages and decides how the user leaves them. Pages publish
 * SettingsPropertyChangedEvent with their name and a changed flag; the toolbar keeps the latest
 * flag per page and enables the save commands while any flag is true. Every way out navigates
 * MainRegion back to the view named by the "from" parameter, telling it through "save" and
 * "saveDefaults" what to do with the edits. OnNavigatedTo must run before any command, since it
 * supplies that target and resets the tracked flags. Restoring defaults is passed on to
 * CommandService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Data.Commands;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class SettingsToolBarViewModel : ModelBase, INavigationAware
    {
        private readonly CommandService _commandService;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private bool _canGoBack;
        private ObservableCollection<DropDownButtonEntry>? _defaultDropDownEntries;
        private string _from;
        private DebouncedDelegateCommand _goBackCommand;
        private IRegionNavigationService? _navigationService;
        private DelegateCommand _restoreFactoryDefaultsCommand;
        private DelegateCommand _restoreUserDefaultsCommand;
        private DebouncedDelegateCommand _saveAndGoBackCommand;
        private DebouncedDelegateCommand _saveDefaultsAndGoBackCommand;
        private bool _showDefaultsButton;
        /// <summary>
        /// Holds the last changed flag reported per page name; a page that reports false again no
        /// longer counts as changed.
        /// </summary>
        private readonly Dictionary<string, bool> _settingsPropertiesChangedDict = new();

        public SettingsToolBarViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, CommandService commandService)
        {
            _regionManager = regionManager;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;
            _commandService = commandService;

            // Delivery on the UI thread means the CanExecute refreshes in the handler happen on
            // the thread that owns the bound controls.
            _eventAggregator.GetEvent<SettingsPropertyChangedEvent>().Subscribe(OnSettingsPropertyChanged, ThreadOption.UIThread);

            DefaultDropDownEntries.Add(new DropDownButtonEntry(Resources.RestoreUserDefaults, RestoreUserDefaultsCommand));
            DefaultDropDownEntries.Add(new DropDownButtonEntry(Resources.RestoreFactoryDefaults, RestoreFactoryDefaultsCommand));
        }

        public ObservableCollection<DropDownButtonEntry> DefaultDropDownEntries
        {
            // Created on first read, so the constructor can add entries before anything assigns
            // the property.
            get => _defaultDropDownEntries ??= new ObservableCollection<DropDownButtonEntry>();
            set => SetProperty(ref _defaultDropDownEntries, value);
        }

        public DebouncedDelegateCommand GoBackCommand
        {
            get { return _goBackCommand ??= new DebouncedDelegateCommand(GoBack, CanGoBack); }
        }

        public DelegateCommand RestoreFactoryDefaultsCommand
        {
            get { return _restoreFactoryDefaultsCommand ??= new DelegateCommand(RestoreFactoryDefaults); }
        }

        public DelegateCommand RestoreUserDefaultsCommand
        {
            get { return _restoreUserDefaultsCommand ??= new DelegateCommand(RestoreUserDefaults); }
        }

        public DebouncedDelegateCommand SaveAndGoBackCommand
        {
            get { return _saveAndGoBackCommand ??= new DebouncedDelegateCommand(SaveAndGoBack, CanSaveAndGoBack); }
        }

        public DebouncedDelegateCommand SaveDefaultsAndGoBackCommand
        {
            get { return _saveDefaultsAndGoBackCommand ??= new DebouncedDelegateCommand(SaveDefaultsAndGoBack, CanSaveAndGoBack); }
        }

        public bool ShowDefaultsButton
        {
            get => _showDefaultsButton;
            set => SetProperty(ref _showDefaultsButton, value);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _navigationService = navigationContext.NavigationService;
            // "from" and "canGoBack" must be passed by the caller: a missing "canGoBack" makes the
            // unboxing cast throw, whereas a missing "ShowDefaultButton" falls back to true.
            _from = (string)navigationContext.Parameters["from"];
            _canGoBack = (bool)navigationContext.Parameters["canGoBack"];
            ShowDefaultsButton = (bool)(navigationContext.Parameters["ShowDefaultButton"] ?? true);

            // Flags from an earlier visit are dropped, so the save buttons start disabled each
            // time the settings are opened.
            _settingsPropertiesChangedDict.Clear();
            SaveAndGoBackCommand.RaiseCanExecuteChanged();
            SaveDefaultsAndGoBackCommand.RaiseCanExecuteChanged();
            GoBackCommand.RaiseCanExecuteChanged();
        }

        private bool CanGoBack()
        {
            return _canGoBack;
        }

        private bool CanSaveAndGoBack()
        {
            // With page A reporting true and page B false the count is 1 and saving is enabled;
            // once A reports false it drops to 0.
            return _settingsPropertiesChangedDict.Count(w => w.Value) > 0;
        }

        private async void GoBack()
        {
            // Without changes the user leaves at once; with changes a four-way question decides
            // whether and how to save.
            if (_settingsPropertiesChangedDict.Count(w => w.Value) > 0)
            {
                // The second text is flattened to one line by replacing its line breaks with
                // spaces.
                var answer = await _dialogService.ShowQuestionWith4AnswersAsync(Resources.ReallyGoBackFromSettings, Resources.SaveThisSession.ReplaceLineEndings(" "), Resources.SaveDefaults, Resources.DontSave, Resources.Cancel);
                if (answer == QuadAnswer.Option1)
                {
                    var navParam = new NavigationParameters { { "save", true } };
                    ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri(_from, UriKind.Relative), navParam);
                }

                // Option1 saves the session only, Option2 also saves the values as defaults,
                // Option3 discards; the fourth answer, Cancel, leads to no navigation, so the user
                // stays on the settings.
                if (answer == QuadAnswer.Option2)
                {
                    NavigationParameters navParam = new NavigationParameters
                    {
                        { "save", true },
                        { "saveDefaults", true }
                    };
                    ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri(_from, UriKind.Relative), navParam);
                }
                else if (answer == QuadAnswer.Option3)
                {
                    NavigationParameters navParam = new NavigationParameters { { "save", false } };
                    ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri(_from, UriKind.Relative), navParam);
                }
            }
            else
            {
                // No tracked changes, so the target view is told not to save.
                NavigationParameters navParam = new NavigationParameters { { "save", false } };
                ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri(_from, UriKind.Relative), navParam);
            }
        }

        private void OnSettingsPropertyChanged(SettingsPropertyChangedEventParameters parameters)
        {
            _settingsPropertiesChangedDict.AddOrUpdate(parameters.PageName, parameters.IsChanged);
            SaveAndGoBackCommand.RaiseCanExecuteChanged();
            SaveDefaultsAndGoBackCommand.RaiseCanExecuteChanged();
        }

        private void RestoreFactoryDefaults()
        {
            // Runs the shared command with a null parameter; this toolbar does no restoring
            // itself.
            _commandService.RestoreFactoryDefaultsCommand.Execute(null);
        }

        private void RestoreUserDefaults()
        {
            _commandService.RestoreUserDefaultsCommand.Execute(null);
        }

        private void SaveAndGoBack()
        {
            // Same navigation as answering Option1 in GoBack, reached directly from the save
            // button without the question.
            var navParam = new NavigationParameters { { "save", true } };
            ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri(_from, UriKind.Relative), navParam);
        }

        private void SaveDefaultsAndGoBack()
        {
            // Same as Option2 in GoBack: the target view is asked to save and also store the
            // values as defaults.
            var navParam = new NavigationParameters { { "save", true }, { "saveDefaults", true } };
            ContainerLocator.Current.Resolve<IRegionManager>().RequestNavigate("MainRegion", new Uri(_from, UriKind.Relative), navParam);
        }
    }
}
