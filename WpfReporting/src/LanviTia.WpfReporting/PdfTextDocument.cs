using System.Globalization;
using System.IO;
using System.Text;

namespace LanviTia.WpfReporting
{
    /// <summary>
    /// Writes lines of text as a PDF document in a fixed-width font (so the columns of a report table line up),
    /// as many pages as the lines need.
    /// </summary>
    internal static class PdfTextDocument
    {
        private const double Margin = 36;
        private const double FontSize = 8;
        private const double Leading = 10;

        /// <summary>Page width and height are in points (1/72 inch). Every character is one byte (Latin-1), so lengths and offsets are counted in characters.</summary>
        public static void Write(Stream stream, IReadOnlyList<string> lines, double pageWidth, double pageHeight)
        {
            var linesPerPage = Math.Max(1, (int)((pageHeight - 2 * Margin) / Leading));
            var pages = lines.Chunk(linesPerPage).DefaultIfEmpty(Array.Empty<string>()).ToList();

            // Objects: 1 catalog, 2 page tree, 3 font, then a page object and its content stream per page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"
            };
            foreach (var (page, index) in pages.Select((p, i) => (p, i)))
            {
                var content = new StringBuilder(FormattableString.Invariant(
                    $"BT /F1 {FontSize} Tf {Leading} TL {Margin} {pageHeight - Margin - FontSize} Td\n"));
                foreach (var line in page)
                {
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                }

                content.Append("ET");
                objects.Add(FormattableString.Invariant(
                    $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {pageWidth:0.##} {pageHeight:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * index} 0 R >>"));
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }

            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }

            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = Latin1(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Escape(string text) =>
            new string(text.Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");

        private static byte[] Latin1(string text) => Encoding.Latin1.GetBytes(text);
    }
}
