/*
 * Empty view model with a parameterless constructor that does nothing.
 */
namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
   public class AddEditEventViewModel
   {
      public AddEditEventViewModel()
      { }

   }
}
