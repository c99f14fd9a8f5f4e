// Replacement for the unserved Telerik.Reporting library: reads a packaged report definition (.trdp).
using System.Xml.Linq;

namespace Telerik.Reporting
{
    /// <summary>
    /// A package is the report definition's XML. Its root element gives the report's Name attribute;
    /// each ReportParameter element below it declares a parameter by its Name and optional Value
    /// attribute. Layout is not read: the stand-in shows the data source's rows.
    /// </summary>
    public class ReportPackager
    {
        public IReportDocument UnpackageDocument(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            var root = XDocument.Load(stream).Root!;
            var report = new Report { Name = (string)root.Attribute("Name") };
            foreach (var parameter in root.Descendants("ReportParameter"))
            {
                report.ReportParameters.Add(new ReportParameter((string)parameter.Attribute("Name"), (string)parameter.Attribute("Value")));
            }

            return report;
        }
    }
}
