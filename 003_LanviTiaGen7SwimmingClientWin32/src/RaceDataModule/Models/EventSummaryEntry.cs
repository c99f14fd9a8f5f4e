/*
 * Holds one swimmer's row in an event summary: heat, name, team, place and time, each kept both as
 * a typed value and as display text. All but the three status flags raise change notifications
 * through the base class's SetProperty, so bound views refresh when they change.
 */
using System;
using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models;

public class EventSummaryEntry : ModelBase
{
    #region Fields

    private int _heatNumber;
    private string _name;
    private int? _place;
    private string _placeString;
    private string _team;
    private TimeSpan? _time;
    private string _timeString;

    #endregion Fields

    #region Properties

    public int HeatNumber
    {
        get => _heatNumber;
        set => SetProperty(ref _heatNumber, value);
    }

    /// <summary>
    /// These three flags are plain auto-properties, so unlike the rest they bypass SetProperty when
    /// set.
    /// </summary>
    public bool IsDisqualified { get; set; }
    public bool IsExhibition { get; set; }
    public bool IsNoShow { get; set; }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public int? Place
    {
        get => _place;
        set => SetProperty(ref _place, value);
    }

    public string PlaceString
    {
        get => _placeString;
        set => SetProperty(ref _placeString, value);
    }

    public string Team
    {
        get => _team;
        set => SetProperty(ref _team, value);
    }

    public TimeSpan? Time
    {
        get => _time;
        set => SetProperty(ref _time, value);
    }

    public string TimeString
    {
        get => _timeString;
        set => SetProperty(ref _timeString, value);
    }

    #endregion Properties
}
