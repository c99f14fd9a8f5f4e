/*
 * Code-behind for a WPF user control whose constructor only builds the control from its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
   /// <summary>
   /// Interaction logic for EditRecordTimesView.xaml
   /// </summary>
   public partial class EditRecordTimesView : UserControl
   {
      public EditRecordTimesView()
      {
         InitializeComponent();
      }
   }
}
