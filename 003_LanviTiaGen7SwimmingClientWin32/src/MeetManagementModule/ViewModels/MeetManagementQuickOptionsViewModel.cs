/*
 * Empty view model that Prism pairs with the quick options view when MeetManagementViewModel
 * navigates that view into its region.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels
{
    public class MeetManagementQuickOptionsViewModel : ModelBase
    {
        #region Constructors
         
        public MeetManagementQuickOptionsViewModel()
        {
        }

        #endregion Constructors

    }
}
