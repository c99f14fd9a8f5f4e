/*
 * Simulates a swimming timer board. Mouse presses on tagged buttons and mapped key presses become
 * sensor on and off events, which are injected through the timer client, and a start command
 * injects start signals. Start must run first: it records StartTime and sets the running flag, and
 * each later event's clock time is measured from it. A race reset event clears the flag, so events
 * are dropped until the next start. The course id is kept in step by a published event and is sent
 * with every injection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Commands;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.ServerSims.Simulators;

public class TimerBoardSimulatorViewModel : ModelBase
{
    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// Each value is "type:lane", where type is 1 to 5 and lane is 1 to 10. Each lane has its own
    /// keyboard column, so Q gives "2:1" and P gives "2:10". Lane 6 starts at D7, not D6.
    /// </summary>
    private readonly Dictionary<Key, string> KeyMap = new Dictionary<Key, string>
    {
        {Key.D1, "1:1"},
        {Key.Q, "2:1"},
        {Key.A, "3:1"},
        {Key.Z, "4:1"},
        {Key.F1, "5:1"},
        {Key.D2, "1:2"},
        {Key.W, "2:2"},
        {Key.S, "3:2"},
        {Key.X, "4:2"},
        {Key.F2, "5:2"},
        {Key.D3, "1:3"},
        {Key.E, "2:3"},
        {Key.D, "3:3"},
        {Key.C, "4:3"},
        {Key.F3, "5:3"},
        {Key.D4, "1:4"},
        {Key.R, "2:4"},
        {Key.F, "3:4"},
        {Key.V, "4:4"},
        {Key.F4, "5:4"},
        {Key.D5, "1:5"},
        {Key.T, "2:5"},
        {Key.G, "3:5"},
        {Key.B, "4:5"},
        {Key.F5, "5:5"},
        {Key.D7, "1:6"},
        {Key.Y, "2:6"},
        {Key.H, "3:6"},
        {Key.N, "4:6"},
        {Key.F6, "5:6"},
        {Key.D8, "1:7"},
        {Key.U, "2:7"},
        {Key.J, "3:7"},
        {Key.M, "4:7"},
        {Key.F7, "5:7"},
        {Key.D9, "1:8"},
        {Key.I, "2:8"},
        {Key.K, "3:8"},
        {Key.OemComma, "4:8"},
        {Key.F8, "5:8"},
        {Key.D0, "1:9"},
        {Key.O, "2:9"},
        {Key.L, "3:9"},
        {Key.OemPeriod, "4:9"},
        {Key.F9, "5:9"},
        {Key.OemMinus, "1:10"},
        {Key.P, "2:10"},
        {Key.OemSemicolon, "3:10"},
        {Key.OemQuestion, "4:10"},
        {Key.F10, "5:10"}
    };

    private readonly ITimerSwimmingFunctions _timerClient;
    /// <summary>
    /// The value is sent as courseId with every start and sensor injection.
    /// </summary>
    private int _courseId = 1;

    public TimerBoardSimulatorViewModel(IEventAggregator eventAggregator, ITimerSwimmingFunctions timerClient)
    {
        _eventAggregator = eventAggregator;
        _timerClient = timerClient;
        CourseId = ClientConstants.CurrentCourseId;
        StartEnd = TimingEventEnd.Near;

        // Both handlers run on the UI thread, so they change CourseId and _isRunning on the same
        // thread as the button and key handlers.
        _eventAggregator.GetEvent<CourseIdChangedEvent>().Subscribe(CourseIdChanged, ThreadOption.UIThread);
        _eventAggregator.GetEvent<RaceResetEvent>().Subscribe(OnSimulatorReset, ThreadOption.UIThread);
    }

    public int CourseId
    {
        get => _courseId;
        set => SetProperty(ref _courseId, value);
    }

    private DelegateCommand<string> _eventDownCommand;

    private DelegateCommand<string> _eventUpCommand;
    /// <summary>
    /// This flag is set only by Start and cleared only by a race reset, and it gates every
    /// EventDown and EventUp.
    /// </summary>
    private bool _isRunning;
    private DelegateCommand<KeyEventArgs> _previewKeyDownCommand;

    private DelegateCommand<KeyEventArgs> _previewKeyUpCommand;

    private DelegateCommand _resetCommand;

    private DelegateCommand _startCommand;

    public DelegateCommand StartCommand => _startCommand ??= new DelegateCommand(Start);

    private TimingEventEnd _startEnd;

    public TimingEventEnd StartEnd
    {
        get => _startEnd;
        set => SetProperty(ref _startEnd, value);
    }

    public DateTime StartTime { get; set; }

    public void Click(object sender, RoutedEventArgs e)
    {
    }

    private void CourseIdChanged(int courseId)
    {
        CourseId = courseId;
    }

    /// <summary>
    /// The tag is an end letter followed by "type:lane". "N" means Near and any other first
    /// character means Far. For example, "F2:1" gives Far, type value 2 and lane 1, and it injects
    /// sensorState true.
    /// </summary>
    private async void EventDown(string tag)
    {
        if (!_isRunning)
        {
            return;
        }

        var end = tag.StartsWith("N", StringComparison.Ordinal) ? TimingEventEnd.Near : TimingEventEnd.Far;
        var parts = tag[1..].Split(':');
        var lane = int.Parse(parts[1]);
        // Enum.Parse accepts the numeric text, so "2" becomes the TimingEventType whose underlying
        // value is 2.
        var eventType = (TimingEventType) Enum.Parse(typeof(TimingEventType), parts[0]);

        // The time since Start is divided by 2500 in ticks, so 10 s elapsed (100,000,000 ticks) is
        // sent as a TimeSpan of 40,000 ticks.
        await _timerClient.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(lane, end, eventType, sensorState: true, mmClockTime: new TimeSpan((DateTime.Now - StartTime).Ticks / 2500), courseId: _courseId));
    }

    private async void EventUp(string tag)
    {
        if (!_isRunning)
        {
            return;
        }

        var end = tag.StartsWith("N", StringComparison.Ordinal) ? TimingEventEnd.Near : TimingEventEnd.Far;
        var parts = tag[1..].Split(':');
        var lane = int.Parse(parts[1]);
        var eventType = (TimingEventType) Enum.Parse(typeof(TimingEventType), parts[0]);

        // One millisecond is added before scaling, so a release is always stamped after a press
        // made at the same instant.
        await _timerClient.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(lane, end, eventType, sensorState: false, mmClockTime: new TimeSpan(((DateTime.Now - StartTime) + TimeSpan.FromMilliseconds(1)).Ticks / 2500), courseId: _courseId));
    }

    public void MouseDown(object sender, RoutedEventArgs e)
    {
        // The button's Tag must hold a string in the N/F "type:lane" form that EventDown parses.
        EventDown((string) (sender as Button).Tag);
    }

    public void MouseUp(object sender, RoutedEventArgs e)
    {
        EventUp((string) (sender as Button).Tag);
    }

    private void OnSimulatorReset(RaceResetEventInfo info)
    {
        _isRunning = false;
    }

    internal void PreviewKeyDown(KeyEventArgs args)
    {
        var eventKey = string.Empty;

        if (!KeyMap.TryGetValue(args.Key, out eventKey))
            return;

        // Holding Shift sends the event for the Far end, and otherwise it goes to the Near end.
        // The same key then sends the matching release in PreviewKeyUp.
        if (args.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            EventDown("F" + eventKey);
        }
        else
        {
            EventDown("N" + eventKey);
        }
    }

    internal void PreviewKeyUp(KeyEventArgs args)
    {
        var eventKey = string.Empty;

        if (!KeyMap.TryGetValue(args.Key, out eventKey))
            return;

        if (args.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            EventUp("F" + eventKey);
        }
        else
        {
            EventUp("N" + eventKey);
        }
    }

    private async void Start()
    {
        await Start(true);
    }

    /// <summary>
    /// A second call while already running does nothing, so StartTime is not reset mid-race.
    /// </summary>
    internal async Task Start(bool sendMessages)
    {
        if (_isRunning)
        {
            return;
        }

        // StartTime is set before the flag is raised, so no event can measure its time from an old
        // start.
        StartTime = DateTime.Now;
        _isRunning = true;
        // Passing false only starts the local clock and injects no start signal.
        if (!sendMessages)
        {
            return;
        }

        await _timerClient.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(StartEnd, startSignal: true, mmClockTime: new TimeSpan((DateTime.Now - StartTime).Ticks / 2500), courseId: _courseId));
        // The start signal is injected twice, 250 ms apart, both times with startSignal true for
        // the same StartEnd.
        await Task.Delay(250);
        await _timerClient.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(StartEnd, startSignal: true, mmClockTime: new TimeSpan((DateTime.Now - StartTime).Ticks / 2500), courseId: _courseId));
    }
}
