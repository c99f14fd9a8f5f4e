/*
 * View for the events and heats tab. The region sets IsActive when the tab is selected or left,
 * and the setter forwards the value to the data context when it is IActiveAware. That forwarding
 * is what triggers EventsAndHeatsViewModel to publish its header.
 */
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;
using Prism.Regions;
using System;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    [ViewSortHint("BBB")]
    public partial class EventsAndHeatsView : UserControl, IActiveAware
    {
        #region Event Declarations

        /// <summary>
        /// Starting with an empty handler means the event can be raised without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = (a, b) => { };

        #endregion Event Declarations

        #region Constructors

        public EventsAndHeatsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This constructor lets the container supply the view model and sets it as DataContext
        /// after the XAML has loaded.
        /// </summary>
        public EventsAndHeatsView(EventsAndHeatsViewModel vm)
            : this()
        {
            DataContext = vm;
        }

        #endregion Constructors

        #region Properties

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                // If DataContext is not yet set or is not IActiveAware, the value is only stored.
                // It is not sent again when DataContext changes later.
                if (DataContext is IActiveAware viewModelAsActiveAware)
                {
                    viewModelAsActiveAware.IsActive = value;
                }
            }
        }

        #endregion Properties

        #region Member Variables

        private bool _isActive;

        #endregion Member Variables
    }
}
