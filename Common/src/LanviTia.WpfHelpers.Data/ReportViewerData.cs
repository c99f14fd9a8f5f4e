using Telerik.Reporting;

namespace LanviTia.WpfHelpers.Data
{
    /// <summary>
    /// A report ready to show, print or export: the report definition, the data it shows and the values of its
    /// parameters.
    /// </summary>
    public class ReportViewerData
    {
        public ReportViewerData(ObjectDataSource dataSource)
        {
            DataSource = dataSource;
        }

        public string ReportName { get; set; }

        /// <summary>The report definition (e.g. unpackaged from a .trdp resource).</summary>
        public Report ReportInstance { get; set; }

        public ObjectDataSource DataSource { get; set; }

        public bool IsLandscape { get; set; }

        /// <summary>Parameter values by parameter name, applied to the report before it is rendered.</summary>
        public Dictionary<string, object> ReportParameters { get; } = new();
    }
}
