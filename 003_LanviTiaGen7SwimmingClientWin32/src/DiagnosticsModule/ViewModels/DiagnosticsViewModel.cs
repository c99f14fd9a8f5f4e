/*
 * Drives the diagnostics screen: each navigation into it shows the toolbar, settles which
 * diagnostic tabs are visible, selects the input status tab and turns on the reset key binding,
 * and leaving turns that binding off again. Tabs are registered with the tab region once, on the
 * first visit, and the node info tab is added only when the connected server reports an RS485
 * backplane. When the parameters say the user cannot go back, every tab except the firmware update
 * view is pulled from the region and held until a later visit that may go back.
 * DiagnosticsExitedEvent is published false on entry and true on exit.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels
{
    public class DiagnosticsViewModel : ModelBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly InputBinding _resetBinding;
        private readonly ITimerClientManager _timerClientManager;
        private BackplaneType _backplaneType;
        /// <summary>
        /// Guards the one-time tab registration in OnNavigatedTo.
        /// </summary>
        private bool _firstTime = true;
        private DelegateCommand _requestResetCommand;
        /// <summary>
        /// Tabs removed on a visit without going back, shown again on the next visit that may go back.
        /// </summary>
        private readonly List<object> _removedTabs = new List<object>();

        public DiagnosticsViewModel(ITimerClientManager timerClientManager, IEventAggregator eventAggregator, IRegionManager regionManager)
        {
            _timerClientManager = timerClientManager;
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;

            // The same binding instance is published for registration on entry and for
            // unregistration on exit, so both events refer to one object.
            _resetBinding = new KeyBinding(RequestResetCommand, KeyGestures.ResetGesture);
        }

        public BackplaneType BackplaneType
        {
            get { return _backplaneType; }
            set { SetProperty(ref _backplaneType, value); }
        }
        public string HeaderInfo => Common.Properties.Resources.Diagnostics;

        public DelegateCommand RequestResetCommand => _requestResetCommand ?? (_requestResetCommand = new DelegateCommand(RequestReset));
        /// <summary>
        /// Looked up from the manager on each access rather than cached, so it reflects the
        /// connection current at that moment.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<KeySequenceUnregistrationEvent>().Publish(_resetBinding);
            _eventAggregator.GetEvent<DiagnosticsExitedEvent>().Publish(true);
        }

        /// <summary>
        /// The parameters must hold a bool under "canGoBack", which is unboxed below, and are
        /// passed on unchanged to the toolbar and the input status tab.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_firstTime)
            {
                _firstTime = false;

                _regionManager.RegisterViewWithRegion("DiagnosticTabRegion", typeof(InputStatusView));

                BackplaneType = TimerClient.ServerInfo.BackplaneType;
                if (BackplaneType == BackplaneType.RS485)
                {
                    _regionManager.RegisterViewWithRegion("DiagnosticTabRegion", typeof(NodeInfoView));
                }
            }

            // Forwarding the same parameters lets the toolbar read the "from" value it needs for
            // its back command.
            _regionManager.RequestNavigate("ToolBarRegion", new Uri("DiagnosticsToolBar", UriKind.Relative), navigationContext.Parameters);

            // if this wasn't allowed, show only firmware update view
            if (!(bool)navigationContext.Parameters["canGoBack"])
            {
                // The views are copied with ToList before the loop because removing views from the
                // region while walking its live Views collection would change the sequence being
                // enumerated.
                foreach (object view in _regionManager.Regions["DiagnosticTabRegion"].Views.ToList().Where(view => view.GetType() != typeof(FirmwareUpdateView)))
                {
                    _regionManager.Regions["DiagnosticTabRegion"].Remove(view);
                    _removedTabs.Add(view);
                }
            }
            else
            {
                // Tabs removed earlier come back, except those of a type navigation created again
                // (input status).
                foreach (object view in _removedTabs.Where(removed => _regionManager.Regions["DiagnosticTabRegion"].Views.All(shown => shown.GetType() != removed.GetType())))
                {
                    _regionManager.Regions["DiagnosticTabRegion"].Add(view);
                }

                _removedTabs.Clear();
            }

            // Runs after the tab set is settled, so input status is selected whatever tabs remain;
            // when it was just removed, this navigation brings one back, which is why the restore
            // branch skips types already shown.
            _regionManager.RequestNavigate("DiagnosticTabRegion", new Uri("InputStatusView", UriKind.Relative), navigationContext.Parameters);

            _eventAggregator.GetEvent<DiagnosticsExitedEvent>().Publish(false);
            _eventAggregator.GetEvent<KeySequenceRegistrationEvent>().Publish(_resetBinding);
        }

        private void RequestReset()
        {
            _eventAggregator.GetEvent<RequestResetEvent>().Publish();
        }
    }
}
