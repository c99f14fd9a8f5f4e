using System.Windows.Controls;
using LanviTia.Gen7.Swimming.WpfCommon.ReportData;
using LanviTia.WpfHelpers.Data;

namespace LanviTia.WpfReporting
{
    /// <summary>
    /// Shows a report on screen (title, parameters and rows, as they are printed); printing and export are the
    /// caller's (the report dialog's view model).
    /// </summary>
    public class ReportViewControl : UserControl
    {
        /// <summary>Shows the report; null clears the control.</summary>
        public void ShowReport(ReportViewerData reportViewerData)
        {
            Content = reportViewerData == null
                ? null
                : new FlowDocumentScrollViewer { Document = ReportExporter.Document(ReportTable.From(reportViewerData)) };
        }
    }
}
