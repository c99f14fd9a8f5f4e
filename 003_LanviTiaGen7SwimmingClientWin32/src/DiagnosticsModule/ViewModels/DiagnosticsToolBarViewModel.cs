/*
 * Backs the diagnostics toolbar. Each navigation into it records the view name passed as the
 * "from" parameter, and the go-back command navigates the main region back to that view.
 * DiagnosticsViewModel navigates the toolbar region with its own navigation parameters, so "from"
 * is whatever the opener of diagnostics supplied.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;
using Prism.Regions;
using System;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels
{
    public class DiagnosticsToolBarViewModel : ModelBase, INavigationAware
    {
        private readonly IDialogService _dialogService;
        private readonly IRegionManager _regionManager;
        private IRegionNavigationService _navigationService;
        private string _fromView;
        private DelegateCommand _goBackCommand;

        public DiagnosticsToolBarViewModel(IRegionManager regionManager, IDialogService dialogService)
        {
            _regionManager = regionManager;
            _dialogService = dialogService;
        }

        public DelegateCommand GoBackCommand => _goBackCommand ?? (_goBackCommand = new DelegateCommand(GoBack));

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _navigationService = navigationContext.NavigationService;
            // The cast throws InvalidCastException if the parameter holds anything other than a
            // string.
            _fromView = (string)navigationContext.Parameters["from"];

            GoBackCommand.RaiseCanExecuteChanged();
        }
        private void GoBack()
        {
            var p = new NavigationParameters();

            // Empty parameters are passed, so the view returned to gets none of the values
            // diagnostics was opened with.
            _regionManager.RequestNavigate("MainRegion", new Uri(_fromView, UriKind.Relative), p);
        }
    }
}
