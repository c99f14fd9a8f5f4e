/*
 * View for the teams and athletes tab. Its "AAA" sort hint puts it before the events and heats tab
 * in the shared region. The region's IsActive value is stored here and forwarded to the data
 * context when it is IActiveAware.
 */
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;
using Prism.Regions;
using System;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    [ViewSortHint("AAA")]
    public partial class TeamsAndAthletesView : UserControl, IActiveAware
    {
        #region Event Declarations

        /// <summary>
        /// Starting with an empty handler means the event can be raised without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = (a, b) => { };

        #endregion Event Declarations

        #region Constructors

        public TeamsAndAthletesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The container-supplied view model becomes DataContext only after InitializeComponent has
        /// run through the chained constructor.
        /// </summary>
        public TeamsAndAthletesView(TeamsAndAthletesViewModel vm)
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
                // propagate this to viewmodel
                if (DataContext is IActiveAware viewModelAsActiveAware)
                {
                    // Forwarding happens only at the moment IsActive is set. A DataContext
                    // assigned afterwards does not receive the earlier value.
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
