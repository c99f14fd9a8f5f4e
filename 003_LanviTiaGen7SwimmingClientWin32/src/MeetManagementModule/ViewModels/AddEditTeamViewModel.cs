/*
 * Holds the name and abbreviation fields for a dialog that adds or edits a team. The constructor
 * flag sets both the initial IsEditing value and the dialog title.
 */
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels
{
    public class AddEditTeamViewModel : ConfirmationViewModelBase
    {
        #region Constructors

        public AddEditTeamViewModel(bool isEditing)
        {
            _isEditing = isEditing;
            // The title is built only here, from Resources.Edit or Resources.Add plus
            // Resources.Team, so a later change to IsEditing leaves it stale.
            Title = (isEditing ? Resources.Edit : Resources.Add) + " " +
                Resources.Team;
        }

        #endregion Constructors

        #region Properties

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        public string TeamAbbrev
        {
            get => _teamAbbrev;
            set => SetProperty(ref _teamAbbrev, value);
        }

        public string TeamName
        {
            get => _teamName;
            set => SetProperty(ref _teamName, value);
        }

        #endregion Properties

        #region Member Variables

        private bool _isEditing;
        private string _teamAbbrev;
        private string _teamName;

        #endregion Member Variables
    }
}
