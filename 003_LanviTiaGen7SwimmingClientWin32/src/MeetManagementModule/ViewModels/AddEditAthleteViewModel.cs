/*
 * Holds the family and given name fields for a dialog that adds or edits an athlete. The
 * constructor flag sets both the initial IsEditing value and the dialog title.
 */
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels
{
    public class AddEditAthleteViewModel : ConfirmationViewModelBase, IDialogViewModelBase
    {
        #region Constructors

        public AddEditAthleteViewModel(bool isEditing)
        {
            _isEditing = isEditing;
            // The title is composed once, for example Resources.Edit + " " + Resources.Athlete
            // when editing, so setting IsEditing later does not change it.
            Title = (isEditing ? Resources.Edit : Resources.Add) + " " +
                Resources.Athlete;
        }

        #endregion Constructors

        #region Properties

        public string FamilyName
        {
            get => _familyName;
            set => SetProperty(ref _familyName, value);
        }

        public string GivenName
        {
            get => _givenName;
            set => SetProperty(ref _givenName, value);
        }

        public bool IsEditing
        {
            get => _isEditing;
            set => SetProperty(ref _isEditing, value);
        }

        #endregion Properties

        #region Member Variables

        private string _familyName;
        private string _givenName;
        private bool _isEditing;

        #endregion Member Variables
    }
}
