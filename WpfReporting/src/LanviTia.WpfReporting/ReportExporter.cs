/*
 * Turns report data into one table (ReportTable.From) and renders it in one of two ways: as padded
 * plain-text lines written through PdfTextDocument for PDF export, or as a WPF FlowDocument sent
 * to a print queue. The same Document builder also feeds ReportViewControl, so the screen and the
 * printout share one layout. Printing runs on a new STA thread that the caller blocks on, and any
 * exception raised there is rethrown on the caller's thread. PDF export runs entirely on the
 * calling thread.
 */
using System.IO;
using System.Printing;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.WpfCommon.ReportData;
using LanviTia.WpfHelpers.Data;

namespace LanviTia.WpfReporting
{
    /// <summary>
    /// Prints a report or exports it as PDF, without showing it. Both may be called from any thread.
    /// </summary>
    public static class ReportExporter
    {
        /// <summary>
        /// Caps each text column in the PDF layout; longer cells are cut to this many characters.
        /// </summary>
        private const int MaxColumnWidth = 40;

        /// <summary>Writes the report as a PDF file on the paper size (turned for landscape reports).</summary>
        /// <param name="exported">Called with the path once the file is written.</param>
        public static void ExportToPdf(ReportViewerData reportViewerData, string path, PaperSizes paperSize,
            Action<string> exported)
        {
            var table = ReportTable.From(reportViewerData);
            // Sizes are PDF points (1/72 inch): A4 is 595.28 x 841.89, and any other paper size
            // gives 612 x 792.
            var (width, height) = paperSize == PaperSizes.A4 ? (595.28, 841.89) : (612.0, 792.0);
            // Landscape swaps the pair, so A4 becomes 841.89 wide by 595.28 high.
            if (reportViewerData.IsLandscape)
            {
                (width, height) = (height, width);
            }

            // File.Create overwrites an existing file, and the stream is closed before the
            // callback runs, so the file is complete when exported gets the path.
            using (var file = File.Create(path))
            {
                PdfTextDocument.Write(file, TextLines(table), width, height);
            }

            exported?.Invoke(path);
        }

        /// <summary>Prints the report on the named printer (the default printer for null).</summary>
        /// <exception cref="ArgumentException">No printer has that name.</exception>
        public static void PrintDirectly(ReportViewerData reportViewerData, string printerName, int copies)
        {
            // The table is built on the caller's thread, before the thread switch; only the WPF
            // and printing work runs on the STA thread.
            var table = ReportTable.From(reportViewerData);
            RunOnStaThread(() =>
            {
                using var server = new LocalPrintServer();
                // A null name picks the default queue. Otherwise each queue's FullName is compared
                // with the name, ignoring case, and no match throws ArgumentException, which
                // RunOnStaThread rethrows to the caller.
                var queue = printerName == null
                    ? LocalPrintServer.GetDefaultPrintQueue()
                    : server.GetPrintQueues().FirstOrDefault(q => string.Equals(q.FullName, printerName, StringComparison.OrdinalIgnoreCase))
                      ?? throw new ArgumentException($"The printer '{printerName}' was not found.", nameof(printerName));
                // Copies and orientation go onto the queue's default ticket. The capabilities are
                // then queried with that ticket, so the oriented media size below already follows
                // the landscape setting.
                var ticket = queue.DefaultPrintTicket;
                ticket.CopyCount = copies;
                ticket.PageOrientation = reportViewerData.IsLandscape ? PageOrientation.Landscape : PageOrientation.Portrait;
                var capabilities = queue.GetPrintCapabilities(ticket);
                var document = Document(table);
                // When the printer reports no size, the page falls back to 816 x 1056 units, which
                // at WPF's 96 units per inch is 8.5 x 11 inches.
                document.PageWidth = capabilities.OrientedPageMediaWidth ?? 816;
                document.PageHeight = capabilities.OrientedPageMediaHeight ?? 1056;
                // Setting the column width to the page width keeps the report in one column;
                // otherwise a FlowDocument may split a wide page into several columns.
                document.ColumnWidth = document.PageWidth;
                PrintQueue.CreateXpsDocumentWriter(queue).Write(((IDocumentPaginatorSource)document).DocumentPaginator, ticket);
            });
        }

        /// <summary>The report as a flow document: title, parameters and a table of the rows.</summary>
        internal static FlowDocument Document(ReportTable table)
        {
            var document = new FlowDocument { FontFamily = new FontFamily("Segoe UI"), FontSize = 11, PagePadding = new Thickness(48) };
            document.Blocks.Add(new Paragraph(new Run(table.Title)) { FontSize = 18, FontWeight = FontWeights.Bold });
            foreach (var parameter in table.Parameters)
            {
                document.Blocks.Add(new Paragraph(new Run(parameter)) { Margin = new Thickness(0) });
            }

            var grid = new Table { CellSpacing = 0, Margin = new Thickness(0, 12, 0, 0) };
            var group = new TableRowGroup();
            // The column names form a bold first row, and each data row follows in order, with one
            // cell per string.
            group.Rows.Add(Row(table.Columns, FontWeights.Bold));
            foreach (var row in table.Rows)
            {
                group.Rows.Add(Row(row, FontWeights.Normal));
            }

            grid.RowGroups.Add(group);
            document.Blocks.Add(grid);
            return document;
        }

        private static TableRow Row(IEnumerable<string> cells, FontWeight weight)
        {
            var row = new TableRow { FontWeight = weight };
            foreach (var cell in cells)
            {
                // With CellSpacing 0, the right padding of 8 is what separates the columns.
                row.Cells.Add(new TableCell(new Paragraph(new Run(cell))) { Padding = new Thickness(2, 1, 8, 1) });
            }

            return row;
        }

        /// <summary>The report as text lines with the columns padded to line up.</summary>
        private static List<string> TextLines(ReportTable table)
        {
            // Each width is the longest of the header and its cells, capped at MaxColumnWidth; a
            // header of 4 characters with cells of 7 and 52 characters gives 40. Every row needs
            // at least as many cells as there are columns, because r[i] is read for each column.
            var widths = table.Columns
                .Select((c, i) => Math.Min(MaxColumnWidth, table.Rows.Select(r => r[i].Length).Append(c.Length).Max()))
                .ToList();
            // Cells are cut or right-padded to their column width, joined by two spaces, and the
            // trailing spaces are trimmed; with widths 4 and 6, "Ann" and "Smith" give "Ann
            // Smith".
            string Line(IReadOnlyList<string> cells) =>
                string.Join("  ", cells.Select((c, i) => (c.Length > widths[i] ? c[..widths[i]] : c).PadRight(widths[i]))).TrimEnd();

            // A null title gives an empty first line, and an empty line separates the parameters
            // from the header.
            var lines = new List<string> { table.Title ?? string.Empty };
            lines.AddRange(table.Parameters);
            lines.Add(string.Empty);
            lines.Add(Line(table.Columns));
            // The dashes span the widths plus the two-space gaps; widths 4 and 6 give 4 + 6 + 2 =
            // 12 dashes, and no columns gives an empty line.
            lines.Add(new string('-', widths.Sum() + 2 * Math.Max(0, widths.Count - 1)));
            lines.AddRange(table.Rows.Select(Line));
            return lines;
        }

        // WPF documents and printing need a single-threaded apartment, which callers' worker threads are not.
        private static void RunOnStaThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // The apartment state has to be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks the caller until the action ends, so PrintDirectly returns only after
            // printing has finished or failed. Join also makes the worker's write to error visible
            // here.
            thread.Join();
            if (error != null)
            {
                // Rethrows the worker's exception itself, keeping its original stack trace, rather
                // than wrapping it.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
