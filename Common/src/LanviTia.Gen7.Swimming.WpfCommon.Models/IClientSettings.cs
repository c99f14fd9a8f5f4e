using LanviTia.Gen7.Swimming.Common;

namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>The client's own settings, as registered in the container.</summary>
    public interface IClientSettings
    {
        string Server { get; set; }

        /// <summary>The address to connect to (null: discover the timer).</summary>
        string TimerAddress { get; }

        bool IsDemo { get; }

        bool IsDiagMode { get; }

        string Theme { get; set; }

        string Accent { get; set; }

        bool EnableAnimations { get; set; }

        bool EnableMeetMgmtExport { get; set; }

        string MeetMgmtExportPath { get; set; }

        string SelectedPrinter { get; set; }

        PaperSizes PaperSize { get; set; }

        bool ShowPrintPreview { get; set; }

        bool AutoPrintOnReset { get; set; }

        void SaveSettings();
    }
}
