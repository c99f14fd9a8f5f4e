namespace LanviTia.Gen7.Swimming.WpfCommon.Interfaces
{
    /// <summary>The dialog that changes the race distance of a lane.</summary>
    public interface IChangeLaneRaceDistanceViewModel
    {
        bool Confirmed { get; set; }
    }
}
