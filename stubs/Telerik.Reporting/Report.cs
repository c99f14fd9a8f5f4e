// Replacement for the unserved Telerik.Reporting library: a report, its parameters and its data source.
using System.Collections;

namespace Telerik.Reporting
{
    public class Report : IReportDocument
    {
        public string Name { get; set; }

        /// <summary>An ObjectDataSource, or any object or sequence that holds the report's rows.</summary>
        public object DataSource { get; set; }

        public ReportParameterCollection ReportParameters { get; } = new();

        /// <summary>The rows this report shows: those of its data source, none without one.</summary>
        public IEnumerable GetData()
        {
            return DataSource is ObjectDataSource ods ? ods.GetData() : ObjectDataSource.AsRows(DataSource);
        }
    }
}
