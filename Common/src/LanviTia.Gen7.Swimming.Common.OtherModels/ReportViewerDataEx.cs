using LanviTia.WpfHelpers.Data;
using Telerik.Reporting;

namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>Report data that also says whether it covers a whole event or all races (those always open in preview).</summary>
    public class ReportViewerDataEx : ReportViewerData
    {
        public ReportViewerDataEx(ObjectDataSource dataSource) : base(dataSource)
        {
        }

        public bool PrintEntireEvent { get; set; }

        public bool PrintAllRaces { get; set; }
    }
}
