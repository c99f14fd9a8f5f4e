using System.IO;
using System.Windows;
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.ReportData;
using LanviTia.WpfHelpers.Data;
using Microsoft.Win32;

namespace LanviTia.WpfReporting
{
    /// <summary>
    /// Shows a report on screen (title, parameters and rows, as they are printed) under a tool bar that prints it
    /// (choosing the printer) or exports it as PDF (choosing the file).
    /// </summary>
    public class ReportViewControl : UserControl
    {
        private ReportViewerData _report;

        /// <summary>Shows the report; null clears the control.</summary>
        public void ShowReport(ReportViewerData reportViewerData)
        {
            _report = reportViewerData;
            if (reportViewerData == null)
            {
                Content = null;
                return;
            }

            var print = new Button { Content = "Print...", Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(8, 2, 8, 2) };
            var export = new Button { Content = "Export PDF...", Padding = new Thickness(8, 2, 8, 2) };
            print.Click += (_, _) => Print();
            export.Click += (_, _) => ExportToPdf();
            var toolBar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4), Children = { print, export } };
            DockPanel.SetDock(toolBar, Dock.Top);
            Content = new DockPanel
            {
                Children =
                {
                    toolBar,
                    new FlowDocumentScrollViewer { Document = ReportExporter.Document(ReportTable.From(reportViewerData)) }
                }
            };
        }

        private void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                var report = _report;
                Run(() => ReportExporter.PrintDirectly(report, dialog.PrintQueue.FullName, dialog.PrintTicket.CopyCount ?? 1));
            }
        }

        private void ExportToPdf()
        {
            var dialog = new SaveFileDialog
            {
                Filter = "PDF Files (*.pdf)|*.pdf",
                DefaultExt = ".pdf",
                FileName = string.Join("_", (_report.ReportName ?? "Report").Split(Path.GetInvalidFileNameChars())) + ".pdf"
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                var report = _report;
                Run(() => ReportExporter.ExportToPdf(report, dialog.FileName, ClientSettings.Instance.PaperSize, null));
            }
        }

        // Printing and exporting run off the UI thread; a failure is shown to the user.
        private void Run(Action action) =>
            Task.Run(action).ContinueWith(t => Dispatcher.Invoke(() => MessageBox.Show(t.Exception.GetBaseException().Message)),
                TaskContinuationOptions.OnlyOnFaulted);
    }
}
