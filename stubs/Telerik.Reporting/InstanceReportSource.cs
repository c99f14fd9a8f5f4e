// Replacement for the unserved Telerik.Reporting library: a report source that hands over a report instance.
namespace Telerik.Reporting
{
    public class InstanceReportSource
    {
        public IReportDocument ReportDocument { get; set; }
    }
}
