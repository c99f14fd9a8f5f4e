/*
 * Pairs a physical lane slot with the pool lane number shown for it. A null DisplayedLaneNumber
 * marks a slot outside the pool's range, which AssignLanes produces for lanes hidden in this meet.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

public class LaneMappingEntry : ModelBase
{
    private int? _displayedLaneNumber;
    private int _laneNumber;

    public LaneMappingEntry(int laneNumber, int? displayedLaneNumber)
    {
        _laneNumber = laneNumber;
        _displayedLaneNumber = displayedLaneNumber;
    }

    public int? DisplayedLaneNumber
    {
        get => _displayedLaneNumber;
        set => SetProperty(ref _displayedLaneNumber, value);
    }

    public int LaneNumber
    {
        get => _laneNumber;
        set => SetProperty(ref _laneNumber, value);
    }
}
