/*
 * Code-behind that hands its view model's report data to the report control once loaded.
 */
using System.Windows;
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    public partial class ShowReportView
    {
        public ShowReportView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other or missing data context passes null to ShowReport.
            ReportViewControl.ShowReport((DataContext as ShowReportViewModel)?.ReportViewerData);
        }
    }
}
