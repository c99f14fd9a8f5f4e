/*
 * Builds a twelve-slot table that maps each physical lane index to the pool lane number shown for
 * it. The table is built from StartingLane, LanesInPool and the mapping direction. Each command
 * adjusts the direction or the starting lane and then calls AssignLanes, which rebuilds Mappings
 * from scratch. StartingLane may go below 1, which cuts lanes off the front of the pool while
 * keeping at least one slot visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

public class EditLaneMappingsViewModel : ConfirmationViewModelBase
{
    private LaneMapping _direction;
    private TimingEventEnd _end;
    private int _lanesInPool;
    private ObservableCollection<LaneMappingEntry> _mappings;
    private DebouncedDelegateCommand _resetCommand;
    private DebouncedDelegateCommand _setNormalCommand;
    private DebouncedDelegateCommand _setReversedCommand;
    private DebouncedDelegateCommand _shiftDownCommand;
    private DebouncedDelegateCommand _shiftUpCommand;
    private int _startingLane;

    public EditLaneMappingsViewModel()
    {
        Title = Resources.EditLaneMappings;
        PropertyChanged += OnPropertyChanged;
    }

    public LaneMapping Direction
    {
        get => _direction;
        set => SetProperty(ref _direction, value);
    }

    public TimingEventEnd End
    {
        get => _end;
        set => SetProperty(ref _end, value);
    }

    public int LanesInPool
    {
        get => _lanesInPool;
        set => SetProperty(ref _lanesInPool, value);
    }

    public ObservableCollection<LaneMappingEntry> Mappings
    {
        get => _mappings;
        set => SetProperty(ref _mappings, value);
    }

    public DebouncedDelegateCommand ResetCommand => _resetCommand ??= new DebouncedDelegateCommand(Reset);

    public DebouncedDelegateCommand SetNormalCommand => _setNormalCommand ??= new DebouncedDelegateCommand(SetNormal);

    public DebouncedDelegateCommand SetReverseCommand => _setReversedCommand ??= new DebouncedDelegateCommand(SetReversed);

    public DebouncedDelegateCommand ShiftDownCommand => _shiftDownCommand ??= new DebouncedDelegateCommand(ShiftDown);

    public DebouncedDelegateCommand ShiftUpCommand => _shiftUpCommand ??= new DebouncedDelegateCommand(ShiftUp);

    public int StartingLane
    {
        get => _startingLane;
        set => SetProperty(ref _startingLane, value);
    }

    /// <summary>
    /// Rebuilds Mappings from the current state; the owner should set LanesInPool and StartingLane
    /// before the first call.
    /// </summary>
    internal void AssignLanes()
    {
        var results = new List<LaneMappingEntry>(12);
        var poolLaneNumber = 1;
        // Reverse mapping counts down, so it must start from the highest lane that still lands on
        // a visible slot.
        if (_direction == LaneMapping.ReverseLaneMapping)
        {
            // handle the (weird) situation where they use a starting lane argument to reverse-map some final lanes
            if (StartingLane >= 1)
            {
                poolLaneNumber = LanesInPool;
            }
            else
            {
                // Example: with eight lanes and StartingLane -2, this gives 8 - 1 - 2 = 5. Slots 1
                // to 5 are visible and show 5, 4, 3, 2, 1.
                poolLaneNumber = LanesInPool - (Math.Abs(StartingLane) - 1) - 2;
            }
        }

        for (var laneIndex = 1; laneIndex <= 12; laneIndex++)
        {
            // Visible slots run from StartingLane to StartingLane + LanesInPool - 1. For example,
            // start 3 with 6 lanes shows slots 3 to 8.
            if (laneIndex < StartingLane || laneIndex > StartingLane + LanesInPool - 1)
            {
                // Not in the range of this meet, just set this one to not visible
                results.Add(new LaneMappingEntry(laneIndex, null));
            }
            else
            {
                // With normal mapping and start 3, slot 3 shows lane 1 and slot 8 shows lane 6;
                // with reverse mapping they show 6 and 1.
                results.Add(new LaneMappingEntry(laneIndex, poolLaneNumber));
                if (_direction == LaneMapping.NormalLaneMapping)
                {
                    poolLaneNumber++;
                }
                else if (_direction == LaneMapping.ReverseLaneMapping)
                {
                    poolLaneNumber--;
                }
            }
        }

        Mappings = new ObservableCollection<LaneMappingEntry>(results.OrderBy(m => m.LaneNumber));
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(LanesInPool))
        {
        }
    }

    private void Reset()
    {
        // Returns to slot 1 holding pool lane 1, the plain one-to-one layout.
        StartingLane = 1;
        _direction = LaneMapping.NormalLaneMapping;
        AssignLanes();
    }

    private void SetNormal()
    {
        _direction = LaneMapping.NormalLaneMapping;
        AssignLanes();
    }

    private void SetReversed()
    {
        _direction = LaneMapping.ReverseLaneMapping;
        AssignLanes();
    }

    /// <summary>
    /// Shifts the available lanes down, but still enforces that a lane is visible.
    /// </summary>
    private void ShiftDown()
    {
        if (StartingLane < 12)
        {
            StartingLane++;
        }

        AssignLanes();
    }

    /// <summary>
    /// Shifts the available lanes up, but still enforces that a lane is visible.
    /// </summary>
    private void ShiftUp()
    {
        // The lower bound keeps slot 1 visible. With eight lanes the start stops at -6, and -6 + 8
        // - 1 = 1.
        if (StartingLane > 2 - LanesInPool)
        {
            StartingLane--;
        }

        AssignLanes();
    }
}
