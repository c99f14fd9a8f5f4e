/*
 * Backs a confirmation dialog that prints a report or exports it to PDF. The first entry of
 * AvailablePrinters is always the system-default placeholder. OnPropertyChanged recomputes
 * UseDefaultPrinter whenever SelectedPrinter changes, and FindAvailablePrinters detaches that
 * handler while it rebuilds the list. Printing and export both start their work on a thread-pool
 * task and close the dialog with Ok(null) without waiting for it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using Prism.Commands;
using Prism.Ioc;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.ReportingData;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Helpers;
using LanviTia.WpfReporting;
using FileType = LanviTia.WpfHelpers.Data.FileType;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels
{
    public class ShowReportViewModel : ConfirmationViewModelBase
    {
        private readonly IDialogService _dialogService;
        private ObservableCollection<string> _availablePrinters;
        private DelegateCommand _exportToPdfCommand;
        private DelegateCommand _findAvailablePrintersCommand;
        private int _height;
        private DelegateCommand _printCommand;
        private ReportViewerData _reportViewerData;
        private string _selectedPrinter;
        private bool _useDefaultPrinter;
        private int _width;

        public ShowReportViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            PropertyChanged += OnPropertyChanged;
            // The stored value default selects the system printer. Any other stored value is
            // treated as a printer name and applied after the list is built; the handler then sets
            // UseDefaultPrinter to true if that name equals the placeholder text.
            UseDefaultPrinter = ClientSettings.Instance.SelectedPrinter == "default";
            FindAvailablePrinters();
            if (!UseDefaultPrinter)
            {
                SelectedPrinter = ClientSettings.Instance.SelectedPrinter;
            }
        }

        public ObservableCollection<string> AvailablePrinters
        {
            // Created on first read, so FindAvailablePrinters can call Clear before any setter has
            // run.
            get => _availablePrinters ??= new ObservableCollection<string>();
            set => SetProperty(ref _availablePrinters, value);
        }

        public DelegateCommand ExportToPdfCommand =>
            _exportToPdfCommand ??= new DelegateCommand(ExportToPdf);

        public DelegateCommand FindAvailablePrintersCommand => _findAvailablePrintersCommand ??=
            new DelegateCommand(FindAvailablePrinters);

        public int Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public DelegateCommand PrintCommand =>
            _printCommand ??= new DelegateCommand(Print);

        public ReportViewerData ReportViewerData
        {
            get => _reportViewerData;
            set => SetProperty(ref _reportViewerData, value);
        }

        public string SelectedPrinter
        {
            get => _selectedPrinter;
            set => SetProperty(ref _selectedPrinter, value);
        }

        public bool UseDefaultPrinter
        {
            get => _useDefaultPrinter;
            set => SetProperty(ref _useDefaultPrinter, value);
        }

        public int Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        private void ExportToPdf()
        {
            var fileType = new FileType("PDF Files", ".pdf");
            var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The desktop path is the export target only when no file dialog service resolves;
            // otherwise it just supplies the suggested file name.
            var defaultFile = $"{ReportViewerData.ReportName.MakeValidFileName()}.pdf";
            var initialPath = Path.Combine(desktopPath, defaultFile);
            var execute = new Execute();
            var fileDialogService= ContainerLocator.Current.Resolve<IFileDialogService>();
            if (fileDialogService!=null)
            {
                var result = fileDialogService.ShowSaveFileDialog(null, new[] { fileType }, fileType, defaultFile);
                // If the user cancels, nothing is exported and Ok is not called, so the dialog
                // stays open.
                if (result.IsValid)
                {
                    initialPath = result.FileName;
                    execute.OnUIThreadAsync(() => Task.Run(() =>
                    {
                        ReportExporter.ExportToPdf(ReportViewerData, initialPath, ClientSettings.Instance.PaperSize,
                            null);
                    }));
                    Ok(null);
                }
            }
            else
            {
                execute.OnUIThreadAsync(() => Task.Run(() =>
                {
                    ReportExporter.ExportToPdf(ReportViewerData, initialPath, ClientSettings.Instance.PaperSize,
                        null);
                }));
                Ok(null);
            }
        }

        private void FindAvailablePrinters()
        {
            // Detaching keeps the selection made below from re-running the UseDefaultPrinter
            // check. The handler is reattached at the end, so the one subscription made in the
            // constructor remains.
            PropertyChanged -= OnPropertyChanged;
            AvailablePrinters.Clear();
            AvailablePrinters.Add(Resources.SystemDefaultPrinter);
            // Installed printers follow the placeholder, so index 0 stays the entry
            // OnPropertyChanged compares against. When UseDefaultPrinter is false, SelectedPrinter
            // keeps its earlier value.
            AvailablePrinters.AddRange(PrinterSettings.InstalledPrinters.Cast<string>().Select(p => p.ToString()));
            if (UseDefaultPrinter)
            {
                SelectedPrinter = AvailablePrinters[0];
            }

            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(SelectedPrinter))
            {
                // Choosing the placeholder switches to the default printer, and choosing any
                // listed printer switches away from it.
                UseDefaultPrinter = SelectedPrinter == AvailablePrinters[0];
            }
        }

        private void Print()
        {
            // A null name is what gets passed for the default printer. Only an ArgumentException
            // from printing is turned into a message, which is shown from the background task.
            string printerName = null;
            if (!UseDefaultPrinter)
            {
                printerName = SelectedPrinter;
            }

            var execute = new Execute();
            execute.OnUIThreadAsync(() => Task.Run(() =>
            {
                try
                {
                    ReportExporter.PrintDirectly(ReportViewerData, printerName, 1);
                }
                catch (ArgumentException ex)
                {
                    _dialogService.ShowMessageAsync(Resources.ErrorOccurredWhilePrinting + Environment.NewLine + ex.Message);
                }
            }));

            Ok(null);
        }
    }
}
