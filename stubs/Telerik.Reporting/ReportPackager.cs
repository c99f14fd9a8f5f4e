// Replacement for the unserved Telerik.Reporting library: reads a packaged report definition (.trdp).
using System.IO.Compression;
using System.Xml.Linq;

namespace Telerik.Reporting
{
    /// <summary>
    /// A package is a zip archive with a "definition.xml" entry, or that XML alone. The XML's root
    /// element gives the report's Name attribute; each ReportParameter element below it (any XML
    /// namespace) declares a parameter by its Name and optional Value attribute. Everything else in
    /// the definition (layout, styles) is ignored: the stand-in shows the data source's rows.
    /// </summary>
    public class ReportPackager
    {
        private const string DefinitionEntryName = "definition.xml";

        public IReportDocument UnpackageDocument(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);

            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;

            var isZip = buffer.Length >= 2 && buffer.GetBuffer()[0] == (byte)'P' && buffer.GetBuffer()[1] == (byte)'K';
            XDocument definition;
            if (isZip)
            {
                using var archive = new ZipArchive(buffer, ZipArchiveMode.Read);
                var entry = archive.Entries.FirstOrDefault(e => string.Equals(e.FullName, DefinitionEntryName, StringComparison.OrdinalIgnoreCase))
                            ?? throw new InvalidDataException($"The report package has no '{DefinitionEntryName}'.");
                using var entryStream = entry.Open();
                definition = XDocument.Load(entryStream);
            }
            else
            {
                definition = XDocument.Load(buffer);
            }

            var root = definition.Root!;
            var report = new Report { Name = (string)root.Attribute("Name") };
            foreach (var parameter in root.Descendants().Where(e => e.Name.LocalName == "ReportParameter"))
            {
                report.ReportParameters.Add(new ReportParameter((string)parameter.Attribute("Name"), (string)parameter.Attribute("Value")));
            }

            return report;
        }
    }
}
