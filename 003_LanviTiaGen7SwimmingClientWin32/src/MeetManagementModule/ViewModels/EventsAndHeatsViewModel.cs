/*
 * Backs the events and heats tab, tracking the selected event, the selected heat and whether the
 * tab is active. The view model listens to its own PropertyChanged, so all state reactions run
 * through one handler. When EventsAndHeatsView forwards IsActive as true, the handler publishes
 * this tab's header text through the event aggregator. The aggregator carries the current meet
 * management page to other listeners. Heat selection and activation both lead to UpdateCommands.
 */
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Events;
using Prism.Regions;
using System;
using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels
{
    public class EventsAndHeatsViewModel : ModelBase, IActiveAware
    {

        #region Declarations
        #pragma warning disable 1591
        public event EventHandler IsActiveChanged;
        #endregion
        #region Constructors

        public EventsAndHeatsViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Subscribing to its own PropertyChanged means every SetProperty call on this instance
            // is routed into OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;
        }

        #endregion Constructors

        #region Properties

        public string HeaderInfo
        {
            get
            {
                // The header is three resource strings joined by single spaces. The same text
                // serves as the tab header and as the published page name.
                return $"{Resources.Events} {Resources.And} {Resources.Heats}";
            }
        }

        public SwimEvent SelectedEvent
        {
            get => _selectedEvent;
            set => SetProperty(ref _selectedEvent, value);
        }

        public SwimHeat SelectedHeat
        {
            get => _selectedHeat;
            set => SetProperty(ref _selectedHeat, value);
        }

        public bool IsActive { get=>_isActive; 
            // IsActive is written by EventsAndHeatsView's IsActive setter when the region makes
            // the tab active or inactive.
            set => SetProperty(ref _isActive, value); }
        #endregion Properties

        #region Member Variables
        private bool _isActive;
        private readonly IEventAggregator _eventAggregator;
        private SwimEvent _selectedEvent;
        private SwimHeat _selectedHeat;

        #endregion Member Variables

        #region Event Handlers

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsActive))
            {
                // Only activation acts. Deactivation publishes nothing, so listeners keep the
                // header of whichever tab was activated most recently.
                if (IsActive)
                {
                    // The header string itself is the event payload. Subscribers learn which page
                    // is current from this text.
                    _eventAggregator.GetEvent<CurrentMeetMgmtPageChangedEvent>().Publish(HeaderInfo);
                    UpdateCommands();
                }
            }
            else if (e.PropertyName == nameof(SelectedEvent))
            {
            }
            else if (e.PropertyName == nameof(SelectedHeat))
            {
                UpdateCommands();
            }
        }

        #endregion Event Handlers

        #region Helper Methods

        private void UpdateCommands() { }

        #endregion Helper Methods

    }
}
