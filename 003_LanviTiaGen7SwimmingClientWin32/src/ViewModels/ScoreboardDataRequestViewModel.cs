/*
 * Lets the user ask for scoreboard data, either complete event results or team scores. It sends
 * each request through one of two routes: directly through the UDP listener service, or through
 * the current timer connection. The route is chosen by two flags that SettingsChanged derives from
 * the timer's MMAlphaUdpServiceMode setting. SettingsChanged runs once from the constructor and
 * again on every SettingsChangedEvent. If neither flag is set, the three send methods do nothing.
 * EventHeatChanged moves the default event numbers as the current event changes, and the two lists
 * feed the round and gender pickers.
 */
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Settings;
using LanviTia.Gen7.Swimming.MMConnections.Services;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.BaseClasses;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

public class ScoreboardDataRequestViewModel : ModelBase
{
    #region Public Fields

    /// <summary>
    /// Event number used by the results request. It starts at 1 and is overwritten by
    /// EventHeatChanged.
    /// </summary>
    public int EventResultsEventNumber
    {
        get => _eventResultsEventNumber;
        set => SetProperty(ref _eventResultsEventNumber, value);
    }

    #endregion Public Fields

    #region Public Properties

    public EventRound EventResultsRound
    {
        get => _eventResultsRound;
        set => SetProperty(ref _eventResultsRound, value);
    }

    public List<EventRoundWithDescription> EventRoundsList
    {
        get => _eventRoundsList;
        set => SetProperty(ref _eventRoundsList, value);
    }

    public List<GenderWithDescription> GenderList
    {
        get => _genderList;
        set => SetProperty(ref _genderList, value);
    }

    /// <summary>
    /// Each command is created on first access and the same instance is returned afterwards.
    /// </summary>
    public DelegateCommand SendAllTeamScoresRequestCommand =>
        _sendAllTeamScoresRequestCommand ?? (_sendAllTeamScoresRequestCommand = new DelegateCommand(SendAllTeamScoresRequest));

    public DelegateCommand SendEventResultsRequestCommand =>
        _sendEventResultsRequestCommand ?? (_sendEventResultsRequestCommand = new DelegateCommand(SendEventResultsRequest));

    public DelegateCommand SendSpecificTeamScoresRequestCommand =>
        _sendSpecificTeamScoresRequestCommand ?? (_sendSpecificTeamScoresRequestCommand = new DelegateCommand(SendSpecificTeamScoresRequest));

    public int TeamScoresEventNumber
    {
        get => _teamScoresEventNumber;
        set => SetProperty(ref _teamScoresEventNumber, value);
    }

    public Gender TeamScoresGender
    {
        get => _teamScoresGender;
        set => SetProperty(ref _teamScoresGender, value);
    }

    /// <summary>
    /// Looked up from the manager on every access rather than stored, so it uses whatever
    /// connection is current at call time.
    /// </summary>
    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Sends the fixed value 999 in place of TeamScoresEventNumber, so the event-number field does
    /// not affect this request. On the timer route the returned task is not awaited, so the method
    /// returns at once.
    /// </summary>
    private void SendAllTeamScoresRequest()
    {
        if (_udpListenerOnClient)
        {
            _udpListener.RequestAllTeamScores(999, TeamScoresGender);
        }
        else if(_udpListenerOnTimer)
        {
            TimerClient.RequestTeamScoresAsync(new TeamScoresUpdatedEventInfo(new MeetMgmtTeamScores { ScoreThru = 999, Gender = TeamScoresGender }, true));
        }
    }

    /// <summary>
    /// Sends the chosen event number and round through whichever route is active. As above, the
    /// timer call is not awaited.
    /// </summary>
    private void SendEventResultsRequest()
    {
        if (_udpListenerOnClient)
        {
            _udpListener.RequestCompleteResults(EventResultsEventNumber, EventResultsRound);
        }
        else if (_udpListenerOnTimer)
        {
            TimerClient.RequestCompleteResultsAsync(new CompleteResultsUpdatedEventInfo(new MeetMgmtEventResults() { EventNumber = EventResultsEventNumber, EventRound = EventResultsRound }, true));
        }
    }

    /// <summary>
    /// Gender.All is expanded into three requests in the order Combined, Women, Men, with 2000 ms
    /// between them. A full sequence therefore takes about 4 s. Any other gender sends one request.
    /// Because the method is async void, the command returns before the sequence ends, and a second
    /// click can interleave with a running sequence.
    /// </summary>
    private async void SendSpecificTeamScoresRequest()
    {
        if (_udpListenerOnClient)
        {
            if (TeamScoresGender == Gender.All)
            {
                _udpListener.RequestAllTeamScores(TeamScoresEventNumber, Gender.Combined);
                await Task.Delay(2000);
                _udpListener.RequestAllTeamScores(TeamScoresEventNumber, Gender.Women);
                await Task.Delay(2000);
                _udpListener.RequestAllTeamScores(TeamScoresEventNumber, Gender.Men);
            }
            else
            {
                _udpListener.RequestAllTeamScores(TeamScoresEventNumber, TeamScoresGender);
            }
        }
        else if (_udpListenerOnTimer)
        {
            if (TeamScoresGender == Gender.All)
            {
                await TimerClient.RequestTeamScoresAsync(new TeamScoresUpdatedEventInfo(new MeetMgmtTeamScores { ScoreThru = TeamScoresEventNumber, Gender = Gender.Combined }, true));
                await Task.Delay(2000);
                await TimerClient.RequestTeamScoresAsync(new TeamScoresUpdatedEventInfo(new MeetMgmtTeamScores { ScoreThru = TeamScoresEventNumber, Gender = Gender.Women }, true));
                await Task.Delay(2000);
                await TimerClient.RequestTeamScoresAsync(new TeamScoresUpdatedEventInfo(new MeetMgmtTeamScores { ScoreThru = TeamScoresEventNumber, Gender = Gender.Men }, true));
            }
            else
            {
                await TimerClient.RequestTeamScoresAsync(new TeamScoresUpdatedEventInfo(new MeetMgmtTeamScores { ScoreThru = TeamScoresEventNumber, Gender = TeamScoresGender }, true));
            }
        }
    }

    /// <summary>
    /// The setting name is ignored, so any settings change re-reads the whole settings object from
    /// the timer. Until the await completes, the flags keep their previous values, which are false
    /// right after construction.
    /// </summary>
    private async void SettingsChanged(string settingName)
    {
        var settings = await TimerClient.GetSwimmingSettingsAsync();

        // The flags are mutually exclusive. A mode that is neither Client nor Timer leaves both
        // false, and all send methods then do nothing.
        _udpListenerOnClient = settings.MMAlphaUdpServiceMode == MMAlphaUdpServiceMode.Client;
        _udpListenerOnTimer = settings.MMAlphaUdpServiceMode == MMAlphaUdpServiceMode.Timer;
    }

#endregion Private Methods

#region Private Fields

    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<ScoreboardDataRequestViewModel> _logger;
    private readonly ITimerClientManager _timerClientManager;
    private readonly BaseMeetMgmtAlphaService _udpListener;
    private int _eventResultsEventNumber;
    private EventRound _eventResultsRound;
    /// <summary>
    /// Null until the first heat change is received, and afterwards holds the latest event number
    /// seen.
    /// </summary>
    private int? _currentEvent = null;
    private List<EventRoundWithDescription> _eventRoundsList;
    private List<GenderWithDescription> _genderList;
    private DelegateCommand _sendAllTeamScoresRequestCommand;
    private DelegateCommand _sendEventResultsRequestCommand;
    private DelegateCommand _sendSpecificTeamScoresRequestCommand;
    private int _teamScoresEventNumber;
    private Gender _teamScoresGender;
    private string _title;
    private bool _udpListenerOnClient;
    private bool _udpListenerOnTimer;

    #endregion Private Fields

    #region Public Constructors

        /// <summary>
        /// Defaults are set before the subscriptions. The initial SettingsChanged call comes last,
        /// so the flags are first derived while the view model is already listening for later
        /// changes.
        /// </summary>
        public ScoreboardDataRequestViewModel(ITimerClientManager timerClientManager, BaseMeetMgmtAlphaService udpListener,
        IEventAggregator eventAggregator, ILogger<ScoreboardDataRequestViewModel> logger)
    {
        _timerClientManager = timerClientManager;
        _udpListener = udpListener;
        _eventAggregator = eventAggregator;
        _logger = logger;

        Title = Resources.ScoreboardDataRequest;

        EventResultsEventNumber = 1;
        TeamScoresEventNumber = 1;

        EventRoundsList =
        [
            new(Resources.Prelims, EventRound.Standard),
            new(Resources.SemiFinals, EventRound.SemiFinal),
            new(Resources.Finals, EventRound.Final)
        ];

        GenderList =
        [
            new(Resources.Womens, Gender.Women),
            new(Resources.Mens, Gender.Men),
            new(Resources.Combined, Gender.Combined),
            new(Resources.AllScores, Gender.All)
        ];

        EventResultsRound = EventRound.Final;
        TeamScoresGender = Gender.Combined;

        _eventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(SettingsChanged, ThreadOption.UIThread);
        _eventAggregator.GetEvent<CurrentEventHeatChangedEvent>().Subscribe(EventHeatChanged, ThreadOption.UIThread);

        // Passing null is harmless because SettingsChanged does not use the name.
        SettingsChanged(null);
    }

    /// <summary>
    /// Both request fields take the event number that was current before this change, not the new
    /// one. Trace: with _currentEvent null, an event-3 message sets both fields to 1 and stores 3.
    /// A following event-4 message sets both fields to 3 and stores 4. Either way, values the user
    /// typed are overwritten.
    /// </summary>
    private void EventHeatChanged(CurrentEventHeatChangeEventInfo info)
    {
        // A repeated message for the same event, such as a heat change within one event, returns
        // early and leaves the user's entries untouched.
        if (_currentEvent == info.EventNumber)
        {
            return;
        }

        EventResultsEventNumber = _currentEvent ?? 1;
        TeamScoresEventNumber = _currentEvent ?? 1;

        _currentEvent = info.EventNumber;
    }

    #endregion Public Constructors
}
