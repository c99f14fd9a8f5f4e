/*
 * Drives a demo swim race for the client. A command string picks a generated heat, and the heat's
 * split, relay and backup times are flattened into one time-ordered event list. A background loop
 * then replays that list to the current timer connection in 250 ms steps. StartRace builds the
 * list and the cancellation token, RunDemoRace consumes them, and StopRace only cancels that
 * token. The running flag is shared state that gates both commands and is set and cleared through
 * the UI-thread helper, while course changes from the event aggregator update the course id sent
 * with every injection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.FakeData;
using LanviTia.Gen7.Swimming.ServerSims.Simulators;
using LanviTia.Gen7.Swimming.WpfCommon;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.ClientWin32.Views;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels
{
    public class DemoRaceViewModel : ModelBase
    {
        private readonly List<Athlete> _athletes;
        private readonly IEventAggregator _eventAggregator;
        private readonly WpfHelpers.Helpers.Execute _execute;
        private readonly ILogger<DemoRaceViewModel> _logger;
        private readonly IList<Team> _teams;
        private readonly TimerBoardSimulatorView _timerBoardSimulatorView;
        private readonly TimerBoardSimulatorViewModel _timerBoardSimulatorViewModel;
        private readonly ITimerClientManager _timerClientManager;
        /// <summary>
        /// Replay schedule for the current race, sorted by time with null times first. StartRace
        /// replaces it before each run and RunDemoRace only reads it.
        /// </summary>
        private IList<(int laneNumber, TimeSpan? time, int length, TimingEventType eventType, TimingEventEnd end)> _allEvents;
        private CancellationToken _ct;
        private SwimHeat? _currentHeat;
        private string _currentRaceTitle;
        /// <summary>
        /// Race clock of the replay, advanced by a quarter second per loop pass. It is not tied to
        /// wall time, so slow injections stretch the race.
        /// </summary>
        private TimeSpan _elapsedRaceTime;
        private string _inputSimText;
        private bool _raceRunning;
        /// <summary>
        /// Course id sent with every injected start and event. The constructor overwrites this
        /// default from ClientConstants, and CourseIdChanged keeps it current.
        /// </summary>
        private int _courseId = 1;
        private DelegateCommand _showInputSimulatorCommand;
        private DelegateCommand<string> _startRaceCommand;
        private DelegateCommand _stopRaceCommand;
        private CancellationTokenSource _tokenSource;

        public DemoRaceViewModel(ITimerClientManager timerClientManager, 
            IEventAggregator eventAggregator, ILogger<DemoRaceViewModel> logger)
        {
            _execute = new WpfHelpers.Helpers.Execute();
            _timerClientManager = timerClientManager;
            _eventAggregator = eventAggregator;
            _logger = logger;

            // The simulator view model gets the timer connection that is current at construction.
            // Later connection changes reach RunDemoRace through TimerClient but not this object.
            _timerBoardSimulatorViewModel = new TimerBoardSimulatorViewModel(_eventAggregator, TimerClient);
            _timerBoardSimulatorView = new TimerBoardSimulatorView(_timerBoardSimulatorViewModel);
            _teams = MeetGenerator.GetTeams(2, 20, 20);
            CourseId = ClientConstants.CurrentCourseId;
            // This flattened pool of all generated athletes is what RaceGenerator draws each
            // heat's swimmers from.
            _athletes = _teams.SelectMany(t => t.Athletes).ToList();

            CurrentRaceTitle = "None";
            InputSimText = "Show Input Simulator";


            // UIThread delivery makes CourseId raise its change notification on the dispatcher
            // thread.
            _eventAggregator.GetEvent<CourseIdChangedEvent>().Subscribe(CourseIdChanged, ThreadOption.UIThread);
        }

        public int CourseId
        {
            get => _courseId;
            set => SetProperty(ref _courseId, value);
        }

        public string CurrentRaceTitle
        {
            get => _currentRaceTitle;
            set => SetProperty(ref _currentRaceTitle, value);
        }

        public string InputSimText
        {
            get => _inputSimText;
            set => SetProperty(ref _inputSimText, value);
        }

        /// <summary>
        /// Commands are created on first access and then reused, so RaiseCanExecuteChanged always
        /// notifies the same instances the view bound to.
        /// </summary>
        public DelegateCommand ShowInputSimulatorCommand =>
            _showInputSimulatorCommand ?? (_showInputSimulatorCommand = new DelegateCommand(ShowInputSimulator));

        public DelegateCommand<string> StartRaceCommand =>
            _startRaceCommand ?? (_startRaceCommand = new DelegateCommand<string>(StartRace, CanStartRace));

        public DelegateCommand StopRaceCommand =>
            _stopRaceCommand ?? (_stopRaceCommand = new DelegateCommand(StopRace, CanStopRace));

        /// <summary>
        /// Looked up on each access, so every inject call goes to whatever connection the manager
        /// reports as current at that moment.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        /// <summary>
        /// Both guards read only the running flag. The parameter is ignored, so every race code is
        /// enabled whenever no race runs.
        /// </summary>
        private bool CanStartRace(string arg) => !_raceRunning;

        private bool CanStopRace() => _raceRunning;


        private void CourseIdChanged(int courseId)
        {
            CourseId = courseId;
        }

        private void RaiseCanExecuteChanged()
        {
            StopRaceCommand.RaiseCanExecuteChanged();
            StartRaceCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Replays _allEvents against the timer client. After two start injections 250 ms apart,
        /// each pass advances the clock, stops once every timed event lies before it, and otherwise
        /// sends the events falling in the next quarter-second window. Completion, failure and
        /// cancellation all clear the running flag on the UI thread.
        /// </summary>
        private async Task RunDemoRace()
        {
            _execute.OnUIThread(() =>
            {
                _raceRunning = true;
                RaiseCanExecuteChanged();
            });

            try
            {
                _elapsedRaceTime = TimeSpan.Zero;
                await _timerBoardSimulatorViewModel.Start(false);


                // Two course starts are injected, the second after a 250 ms wait and with an
                // offset of 2500 ticks.
                await TimerClient.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(
                    TimingEventEnd.Course,
                    true,
                    TimeSpan.Zero,
                    _courseId));
                await Task.Delay(250, _ct);
                await TimerClient.SimulatorInjectStartAsync(new SimulatorInjectStartInfo(
                    TimingEventEnd.Course,
                    true,
                    new TimeSpan(2500L),
                    _courseId));

                while (true)
                {
                    // A cancel throws here or in the wait below; the catch logs it and resets the
                    // UI, as for any other failure.
                    _ct.ThrowIfCancellationRequested();

                    var sw = Stopwatch.StartNew();
                    // TicksPerSecond / 4 is 2,500,000 ticks, that is 250 ms, matching the wait at
                    // the bottom of the loop.
                    _elapsedRaceTime += TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 4);

                    // are we done with the race?
                    var elapsed = _elapsedRaceTime;
                    // The race ends once every event has a time earlier than the clock. An event
                    // whose time is null is never sent, so it counts as done.
                    if (_allEvents.All(s => s.time == null || s.time < elapsed))
                    {
                        break;
                    }

                    // The window is half-open. With the clock at 0.5 s it selects times from 0.5 s
                    // up to but not including 0.75 s, so no event is sent in two passes.
                    var events = _allEvents.Where(s =>
                        s.time != null && s.time >= _elapsedRaceTime &&
                        s.time < _elapsedRaceTime + TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 4)).ToList();

                    foreach (var e in events)
                    {
                        // Early BackupA events, such as start reactions under 3 s, and every relay
                        // event are sent with the flag false. All other events are sent with true.
                        if ((e.eventType == TimingEventType.BackupA && e.time < TimeSpan.FromSeconds(3.0)) ||
                            e.eventType == TimingEventType.Relay)
                        {
                            // Event times are scaled down by 2500 before sending. A 25 s time is
                            // 250,000,000 ticks, giving 100,000 ticks, a 10 ms TimeSpan. The null
                            // fallback to zero never applies, because the window filter already
                            // drops null times.
                            await TimerClient.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(e.laneNumber,
                                e.end, e.eventType, false,
                                TimeSpan.FromTicks((e.time?.Ticks ?? 0L) / 2500L), _courseId));
                        }
                        else
                        {
                            await TimerClient.SimulatorInjectEventAsync(new SimulatorInjectEventInfo(e.laneNumber,
                                e.end,
                                e.eventType, true,
                                TimeSpan.FromTicks((e.time?.Ticks ?? 0L) / 2500L), _courseId));
                        }
                    }

                    sw.Stop();

                    // The wait takes the token, so StopRace ends a sleeping pass at once with a
                    // cancellation exception.
                    await Task.Delay(250, _ct);
                }

                // This reset runs on normal completion; a failure or cancel is reset in the catch.
                _execute.OnUIThread(() =>
                {
                    CurrentRaceTitle = "None";
                    _raceRunning = false;
                    RaiseCanExecuteChanged();
                });
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
                _execute.OnUIThread(() =>
                {
                    // Both a stop and an error arrive here, and checking the token tells them
                    // apart for the title.
                    CurrentRaceTitle = _ct.IsCancellationRequested ? "Cancelled" : "None";
                    _raceRunning = false;
                    RaiseCanExecuteChanged();
                });
            }
        }

        /// <summary>
        /// Toggles the simulator window. The button text always names the action the next click
        /// will take.
        /// </summary>
        private void ShowInputSimulator()
        {
            if (_timerBoardSimulatorView.IsVisible)
            {
                _timerBoardSimulatorView.Hide();
                InputSimText = "Show Input Simulator";
            }
            else
            {
                _timerBoardSimulatorView?.Show();
                InputSimText = "Hide Input Simulator";
            }
        }

        /// <summary>
        /// Parses the command parameter: an "R" anywhere marks a relay and is removed, and the
        /// remaining number picks the distance. For example, "2R" becomes a 100yd relay heat titled
        /// "100yd Relay". Codes other than 1, 2 or 4, or non-numeric text, leave no heat and return
        /// without changing the title or starting anything.
        /// </summary>
        private void StartRace(string race)
        {
            // Repeats the CanStartRace check, so a direct call while a race runs is ignored.
            if (_raceRunning)
            {
                return;
            }

            var isRelay = false;
            if (race.Contains("R", StringComparison.Ordinal))
            {
                isRelay = true;
                race = race.Replace("R", "", StringComparison.Ordinal);
            }

            if (int.TryParse(race, out var lengthCode))
            {
                switch (lengthCode)
                {
                    case 1:
                        _currentHeat = RaceGenerator.GetHeat(1, 1, 8, Gender.Girls, 50, Stroke.FR, isRelay, true, _athletes);
                        CurrentRaceTitle = "50yd";
                        break;
                    case 2:
                        _currentHeat = RaceGenerator.GetHeat(1, 1, 8, Gender.Girls, 100, Stroke.FR, isRelay, true, _athletes);
                        CurrentRaceTitle = "100yd";
                        break;
                    case 4:
                        _currentHeat = RaceGenerator.GetHeat(1, 1, 8, Gender.Girls, 200, Stroke.FR, isRelay, true, _athletes);
                        CurrentRaceTitle = "200yd";
                        break;
                    default:
                        _currentHeat = null;
                        break;
                }
            }
            else
            {
                _currentHeat = null;
            }

            if (_currentHeat is null)
            {
                return;
            }

            CurrentRaceTitle += isRelay ? " Relay" : string.Empty;

            // build pad events
            var swim = _currentHeat.Lanes.SelectMany(l => l.SplitTimes)
                .Where(sp => sp.PadTime != null).Select(sp => (sp.Lane.LaneNumber, sp.PadTime,
                    sp.Length, TimingEventType.Lane,
                    sp.End)).ToList();

            // build relay events
            var relay = _currentHeat.Lanes.SelectMany(l => l.SplitTimes)
                .Where(sp => sp.RelayTime != null).Select(sp => (sp.Lane.LaneNumber, sp.RelayTime + sp.PadTime,
                    sp.Length, TimingEventType.Relay, sp.End)).ToList();

            // The relay events above are timed at relay time plus pad time. When a split's pad
            // time is null that sum is null, so the event stays in the list but is never sent.
            var fakeEvents = new List<(int laneNumber, TimeSpan? time, int length, TimingEventType eventType, TimingEventEnd end)>();
            // Each lane adds a start reaction and three backup finish presses. These may have null
            // times, which are never sent.
            foreach (var lane in _currentHeat.Lanes)
            {
                fakeEvents.Add((lane.LaneNumber, lane.StartReaction, _currentHeat.Lengths, TimingEventType.BackupA,
                    _currentHeat.StartEnd));
                fakeEvents.Add((lane.LaneNumber,
                    lane.BackupATime, _currentHeat.Lengths, TimingEventType.BackupA, _currentHeat.FinishEnd));
                fakeEvents.Add((lane.LaneNumber, lane.BackupBTime, _currentHeat.Lengths,
                    TimingEventType.BackupB, _currentHeat.FinishEnd));
                fakeEvents.Add((lane.LaneNumber, lane.BackupCTime, _currentHeat.Lengths,
                    TimingEventType.BackupC, _currentHeat.FinishEnd));
            }

            // Union drops exact duplicate tuples across the three lists. OrderBy on the nullable
            // time puts null-timed events first and the rest ascending, and within each window
            // events are sent in this order.
            _allEvents = swim.Union(relay).Union(fakeEvents).OrderBy(s => s.Item2).ToList();

            // Each race gets a new token source, which StopRace cancels. Because the token is also
            // passed to Task.Run, a cancel before the task starts keeps RunDemoRace from running
            // at all.
            _tokenSource = new CancellationTokenSource();
            _ct = _tokenSource.Token;
            // The returned task is not awaited, so RunDemoRace's own catch is the only place its
            // failures are handled.
            Task.Run(RunDemoRace, _ct);
        }

        private void StopRace()
        {
            // Only a cancel request is made here. The running flag is cleared by the race loop at
            // its next pass or when its wait is cancelled, so RaiseCanExecuteChanged sees the old
            // state until then.
            _tokenSource.Cancel();
            RaiseCanExecuteChanged();
        }
    }
}
