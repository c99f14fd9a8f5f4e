/*
 * Builds a results list for one swim event from data held by the timer connection.
 * PopulateEventData stores the team and athlete lookups, cancels and awaits any build still
 * running, then starts PopulateEventTask. That task fetches the event for CurrentEventId with its
 * heats and lanes and makes one EventSummaryEntry per lane that is not turned off. It then gives
 * tied times the same place and shows the entries through a view sorted by place and filtered by
 * EntryCollectionFilter. Changes to bound properties and to Entries are passed through _execute to
 * the UI thread, and the caller sets CurrentEventId before calling PopulateEventData.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using LanviTia.CommonData.Enums;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.Logging;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels
{
    public class EventSummaryViewModel : ModelBase
    {
        private readonly IExecute _execute;
        private readonly ILogger<EventSummaryViewModel> _logger;
        private readonly ITimerClientManager _timerClientManager;

        public EventSummaryViewModel(ITimerClientManager timerClientManager, IExecute execute, ILogger<EventSummaryViewModel> logger)
        {
            _timerClientManager = timerClientManager;
            _execute = execute;
            _logger = logger;
        }

        /// <summary>
        /// Taken only while PopulateEventData swaps _teams and _athletes, so that the two lookups
        /// are replaced as a pair.
        /// </summary>
        private readonly object _teamAthleteLock = new();

        private IDictionary<int, Athlete> _athletes;

        /// <summary>
        /// Source and task of the most recently started build; a new PopulateEventData call
        /// replaces both.
        /// </summary>
        private CancellationTokenSource? _cts;
        private SwimEvent? _currentEvent;
        private int _currentEventId;
        private ObservableCollection<EventSummaryEntry> _entries;
        private bool _heatDataFound;
        private ICollectionView _entryCollection;
        private Task? _task;
        private IDictionary<int, Team> _teams;

        public SwimEvent? CurrentEvent
        {
            get => _currentEvent;
            set => SetProperty(ref _currentEvent, value);
        }

        public int CurrentEventId
        {
            get => _currentEventId;
            set => SetProperty(ref _currentEventId, value);
        }

        public ObservableCollection<EventSummaryEntry> Entries
        {
            get => _entries;
            set => SetProperty(ref _entries, value);
        }

        /// <summary>
        /// The setter moves the filter handler from the old view to the new one, so a dropped view
        /// no longer filters. Returning early on the same reference keeps the handler from being
        /// attached twice.
        /// </summary>
        public ICollectionView EntryCollection
        {
            get => _entryCollection;
            set
            {
                if (ReferenceEquals(value, _entryCollection))
                {
                    return;
                }

                if (_entryCollection is not null)
                {
                    _entryCollection.Filter -= EntryCollectionFilter;
                }

                _entryCollection = value;
                if (_entryCollection is not null)
                {
                    _entryCollection.Filter += EntryCollectionFilter;
                }

                RaisePropertyChanged(nameof(EntryCollection));
            }
        }

        public bool HeatDataFound
        {
            get => _heatDataFound;
            set => SetProperty(ref _heatDataFound, value);
        }

        /// <summary>
        /// Resolved on each access, so the build uses whatever connection is current when it makes
        /// its request.
        /// </summary>
        private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

        /// <summary>
        /// Shows an entry only if it got a place or has a status. An entry with no official time
        /// and no DQ, no-show or exhibition flag gets no Place and stays hidden.
        /// </summary>
        private bool EntryCollectionFilter(object obj)
        {
            if (obj is EventSummaryEntry entry)
            {
                return entry.Place is not null || entry.IsDisqualified || entry.IsExhibition || entry.IsNoShow;
            }

            return false;
        }

        /// <summary>
        /// Runs are serialized: any running build is cancelled and awaited before a new one starts,
        /// so two builds never fill Entries together; a call overtaken by a later one while it waits
        /// starts none. This is async void, so failures of the awaited previous run are logged here
        /// and not rethrown to the caller.
        /// </summary>
        public async void PopulateEventData(IDictionary<int, Team> teams, IDictionary<int, Athlete> athletes, RaceDataViewModel raceDataViewModel)
        {
            lock (_teamAthleteLock)
            {
                _teams = teams;
                _athletes = athletes;
            }

            // This call's source is stored before the wait, so a later call cancels and disposes
            // this one's source, not a newer one.
            var previousTask = _task;
            var previousCts = _cts;
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            if (previousTask != null)
            {
                Console.WriteLine("Cancelling Task");
                previousCts.Cancel();
                try
                {
                    await previousTask;
                }
                catch (OperationCanceledException e)
                {
                    _logger.LogWarning(e.Message);
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception.Message);
                }
                finally
                {
                    Console.WriteLine("Task Cancelled");
                    previousCts.Dispose();
                }
            }

            // ct belongs to this call's own source. It is only cancelled when a later call
            // replaced _cts and cancelled this source during the await above, and in that case the
            // later call starts the build instead.
            if (ct.IsCancellationRequested)
            {
                return;
            }

            // The task is stored, not awaited; the next call awaits it before starting its own.
            _task = PopulateEventTask(raceDataViewModel, ct);
        }

        private async Task PopulateEventTask(RaceDataViewModel raceDataViewModel, CancellationToken ct)
        {
            try
            {
                // The loading flag is set first, and each cancellation check below clears it
                // before throwing so the view does not stay busy.
                await _execute.OnUIThreadAsync(() =>
                {
                    raceDataViewModel.IsLoading = true;
                    return Task.CompletedTask;
                });
                // Created on the first run and reused after that; later runs only clear it.
                Entries ??= new ObservableCollection<EventSummaryEntry>();

                _execute.OnUIThread(() =>
                {
                    // Setting the view to null detaches its filter before the entries are cleared;
                    // a new view is built at the end.
                    EntryCollection = null;
                    Entries.Clear();
                    HeatDataFound = false;
                });

                if (ct.IsCancellationRequested)
                {
                    _execute.OnUIThread(() =>
                    {
                        raceDataViewModel.IsLoading = false;
                    });
                    Console.WriteLine("Task received cancel1");
                    ct.ThrowIfCancellationRequested();
                }
                Console.WriteLine($"Starting Task {CurrentEventId}");

                // Heats and their lanes are requested with the event, and the loop below depends on them.
                CurrentEvent = await TimerClient.GetSwimEventAsync(CurrentEventId, nameof(CurrentEvent.Heats) + '.' + nameof(SwimHeat.Lanes));

                if (ct.IsCancellationRequested)
                {
                    _execute.OnUIThread(() =>
                    {
                        raceDataViewModel.IsLoading = false;
                    });
                    Console.WriteLine("Task received cancel2");
                    ct.ThrowIfCancellationRequested();
                }

                // HeatDataFound is only ever set to true here. It was reset to false at the start
                // of the run.
                if (CurrentEvent.Heats.Any())
                {
                    HeatDataFound = true;
                }

                foreach (var heat in CurrentEvent.Heats)
                {
                    if (ct.IsCancellationRequested)
                    {
                        _execute.OnUIThread(() =>
                        {
                            raceDataViewModel.IsLoading = false;
                        });
                        Console.WriteLine("Task recevied cancel");
                        ct.ThrowIfCancellationRequested();
                    }

                    foreach (var lane in heat.Lanes)
                    {
                        if (lane.IsTurnedOff)
                        {
                            continue;
                        }

                        // The heat number comes from the lane's own heat when it is loaded, and
                        // otherwise from the heat being looped over.
                        var ese = new EventSummaryEntry
                        {
                            Time = lane.OfficialFinishTime,
                            IsDisqualified = lane.IsDisqualified,
                            IsExhibition = lane.IsExhibition,
                            IsNoShow = lane.IsNoShow,
                            HeatNumber = lane.SwimHeat?.HeatNumber ?? heat.HeatNumber
                        };

                        // Relay name: family names of the known athletes joined with ", ", and
                        // each relay record is also given its Athlete. An unknown athlete adds an
                        // empty string, and Trim only strips the ends. With an unknown first
                        // athlete, ", A, B" becomes "A, B", while an unknown middle athlete leaves
                        // "A, , B".
                        if (heat.IsRelay)
                        {
                            ese.Name = string.Join(", ", lane.RelayAthletes.Select(r =>
                            {
                                if (r.AthleteId is { } athleteId)
                                {
                                    if (_athletes.GetValue(athleteId) is { } athlete)
                                    {
                                        r.Athlete = athlete;
                                        return athlete.FamilyName;
                                    }
                                }
                                return string.Empty;
                            })).Trim(',', ' ');

                            // The team comes from the first relay athlete's team id. If that
                            // athlete is unknown, Team is left unset rather than empty.
                            if (lane.RelayAthletes.Count > 0)
                            {
                                if (lane.RelayAthletes.First().AthleteId is { } firstAthleteId && _athletes.GetValue(firstAthleteId) is { } athlete)
                                {
                                    ese.Team = _teams.GetValue(athlete.TeamId)?.Abbreviation ?? string.Empty;
                                }
                            }
                            else
                            {
                                ese.Team = string.Empty;
                            }
                        }
                        else
                        {
                            // An individual swimmer's team is read from the athlete's Team
                            // property, not from the _teams lookup.
                            if (lane.AthleteId is { } athleteId && _athletes.GetValue(athleteId) is { } athlete)
                            {
                                ese.Name = athlete.FormattedName;
                                ese.Team = athlete.Team?.Abbreviation ?? string.Empty;
                            }
                        }

                        // TimeString is only filled when there is an official time, and it is
                        // formatted at the heat's own timing resolution.
                        if (lane.OfficialFinishTime is { } officialFinishTime)
                        {
                            ese.TimeString = TimeSpanFormatter.TimeSpanToString(officialFinishTime, heat.TimingResolution);
                        }

                        // Each add is sent to the UI thread on its own, because the collection is
                        // bound.
                        _execute.OnUIThread(() =>
                        {
                            Entries.Add(ese);
                        });
                    }
                }

                // Places entries that have a time, in ascending time order. count moves on only
                // for ranked entries, and a place changes only when the time differs, so ties
                // share a place. For example, 50.1, 50.1 and 50.3 give places 1, 1 and 3. Because
                // previousTime starts at MinValue, the first ranked entry always gets place 1.
                var currentPlace = 1;
                var count = 1;
                var previousTime = TimeSpan.MinValue;
                foreach (var entry in from l in Entries where l.Time is not null orderby l.Time select l)
                {
                    if (!entry.IsDisqualified && !entry.IsNoShow && !entry.IsExhibition)
                    {
                        if (entry.Time is { } time && time != previousTime)
                        {
                            currentPlace = count;
                            previousTime = entry.Time.Value;
                        }

                        entry.Place = currentPlace;
                        entry.PlaceString = entry.Place.ToString();
                        count++;
                    }
                    else if (entry.IsDisqualified)
                    {
                        entry.PlaceString = Resources.DQ;
                    }
                    else if (entry.IsNoShow)
                    {
                        entry.PlaceString = Resources.NoShowAbbrev;
                    }
                    else if (entry.IsExhibition)
                    {
                        entry.PlaceString = Resources.ExhibitionAbbrev;
                    }
                }

                _execute.OnUIThread(() =>
                {
                    // The view is built only after places are set, so its filter and sort see the
                    // final values. Assigning it attaches the filter, and DeferRefresh turns the
                    // added sort into a single refresh.
                    EntryCollection = new ListCollectionView(Entries);
                    using (EntryCollection.DeferRefresh())
                    {
                        EntryCollection.SortDescriptions.Add(new SortDescription(nameof(EventSummaryEntry.Place), ListSortDirection.Ascending));
                    }
                });

                _execute.OnUIThread(() =>
                {
                    raceDataViewModel.IsLoading = false;
                });
            }
            catch (Exception e)
            {
                _logger.LogErrorWithCallerName(e);
                throw;
            }
        }
    }
}
