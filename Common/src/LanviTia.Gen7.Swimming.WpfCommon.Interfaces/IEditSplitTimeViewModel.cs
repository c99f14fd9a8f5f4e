using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>The dialog that edits one time (of the type TypeToEdit) of a lane.</summary>
    public interface IEditSplitTimeViewModel
    {
        bool Confirmed { get; }
        string Title { get; set; }
        Lane Lane { get; set; }
        TimingResolution TimingResolution { get; set; }
        TimingEventType TypeToEdit { get; set; }
        TimeSpan? TimeToEdit { get; set; }
    }
}
