// Replacement for the unserved Telerik.Reporting library: what every report document has.
namespace Telerik.Reporting
{
    public interface IReportDocument
    {
    }
}
