/*
 * Listens for UDP datagrams on a configurable port, hands each payload to the base class's
 * ParseData, and sends replies from Write to whoever sent the last datagram. The start list for
 * the current event and heat is requested again when that sender changes and whenever a
 * CurrentRaceChangedEvent arrives. The Save overrides forward parsed data to the current timer
 * client connection. Results and team scores go in batches of 20, followed by one call that
 * carries only the header fields and a true flag. ChangePort must come before Open, since Open
 * binds the socket to the stored port.
 */
#region

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.MMConnections.Services;
using LanviTia.Gen7.Swimming.WpfCommon;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Ioc;

#endregion

namespace LanviTia.Gen7.Swimming.ClientWin32.Services;

internal class
    MeetMgmtAlphaUdpService_Client : BaseMeetMgmtAlphaService
{
    private readonly IContainerProvider _containerProvider;
    private readonly IEventAggregator _eventAggregator;
    private readonly ITimerClientManager _timerClientManager;

    /// <summary>
    /// Null until the first datagram arrives, so Write drops anything sent before then.
    /// </summary>
    private IPEndPoint? _lastReceiveAddress;
    /// <summary>
    /// Read by ReceiveTask on another thread; Close and Dispose clear it so a receive failure ends
    /// the loop instead of being logged.
    /// </summary>
    private bool _running;
    private UdpClient? _listener;
    /// <summary>
    /// Defaults to 0, which makes UdpClient bind to a port the system picks.
    /// </summary>
    private int _udpPortNumber;

    public MeetMgmtAlphaUdpService_Client(IEventAggregator eventAggregator, IContainerProvider containerProvider,
        ITimerClientManager timerClientManager, ILogger<MeetMgmtAlphaUdpService_Client> logger) : base(logger)
    {
        _eventAggregator = eventAggregator;
        _containerProvider = containerProvider;
        _timerClientManager = timerClientManager;
        // Runs EventHeatChanged on a background thread and keeps the subscriber alive; the token
        // is stored so Dispose can unsubscribe.
        _eventHeatChangedSubscription = _eventAggregator.GetEvent<CurrentRaceChangedEvent>()
            .Subscribe(EventHeatChanged, ThreadOption.BackgroundThread, true);
    }

    public IPEndPoint? LastReceiveAddress
    {
        get => _lastReceiveAddress;
        set
        {
            // Only a new sender triggers a request: repeated datagrams from the same endpoint do
            // nothing, but a datagram from a different endpoint asks for the current heat's start
            // list again.
            if (_lastReceiveAddress == null || _lastReceiveAddress.Equals(value) == false)
            {
                _lastReceiveAddress = value;
                var currentRaceControl = _containerProvider.Resolve<ClientRaceController>();
                // Both event and heat are needed to build the request, so nothing is sent before a
                // race is selected.
                if (currentRaceControl?.CurrentEvent != null && currentRaceControl?.CurrentHeat != null)
                {
                    RequestStartList(currentRaceControl.CurrentEvent.EventNumber,
                        currentRaceControl.CurrentHeat.HeatNumber);
                }
            }
        }
    }

    /// <summary>
    /// Looked up again on every access, so a connection swap is picked up. If it is null, the Save
    /// methods throw inside their try and only log.
    /// </summary>
    private ISwimmingTimerClient? TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    public override Task<bool> ChangePort(int port, bool reopen = false)
    {
        return Task.Run(() =>
        {
            // Only stores the port; an open socket keeps its binding until the next Open.
            _udpPortNumber = port;
            return true;
        });
    }

    public override Task<bool> Close()
    {
        return Task.Run(() =>
        {
            try
            {
                // The flag is cleared before the socket closes, so the pending receive's exception
                // fails the `when (_running)` filter and ends ReceiveTask.
                _running = false;
                _listener?.Close();
                _logger.LogInformation("MM_ALPHA UDP_CLIENT: Close: SUCCESS");
                IsOpen = false;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogInformation("MM_ALPHA UDP_CLIENT: Close: ERROR " + ex.Message);
                IsOpen = false;
                return false;
            }
        });
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribe from events
            _eventAggregator.GetEvent<CurrentRaceChangedEvent>().Unsubscribe(_eventHeatChangedSubscription!);
            _eventHeatChangedSubscription?.Dispose();
            // Ends the receive loop as Close does.
            _running = false;
            _listener?.Close();
            _listener?.Dispose();
            _listener = null;
        }
    }

    protected void EventHeatChanged(SwimHeat heat)
    {
        // Uses the heat's own event number rather than the race controller's current values.
        RequestStartList(heat.SwimEvent.EventNumber, heat.HeatNumber);
    }

    public override Task<bool> Open()
    {
        return Task.Run(() =>
        {
            try
            {
                // Broadcast is enabled so replies can go to a broadcast endpoint as well as to a
                // single sender.
                _listener = new(_udpPortNumber) { EnableBroadcast = true, DontFragment = false };
                // Set before the loop starts, otherwise ReceiveTask would see false and exit at
                // once.
                _running = true;

                // Not awaited, so Open returns while the loop keeps running on the thread pool.
                _ = Task.Run(ReceiveTask);
                _logger.LogInformation("MM_ALPHA UDP_CLIENT: Open: SUCCESS");
                IsOpen = true;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogInformation("MM_ALPHA UDP_CLIENT: Open: ERROR " + ex.Message);
                IsOpen = false;
                return false;
            }
        });
    }

    /// <summary>
    /// Loops until Close clears _running; a pending receive on a closed socket throws, which ends
    /// this task. An error while running (e.g. a receive failing after a reply to a vanished
    /// sender) is logged and the loop goes on.
    /// </summary>
    private async Task ReceiveTask()
    {
        while (_running)
        {
            try
            {
                var result = await _listener!.ReceiveAsync().ConfigureAwait(false);
                // Setting the sender can send a start-list request before this datagram is parsed.
                LastReceiveAddress = result.RemoteEndPoint;
                ParseData(result.Buffer);
            }
            catch (Exception ex) when (_running)
            {
                _logger.LogErrorWithCallerName(ex, "{0}|", nameof(ReceiveTask));
            }
        }
    }

    /// <summary>
    /// Async void gives callers nothing to await, so every failure is caught and logged here.
    /// Batches are awaited one at a time so they arrive in order.
    /// </summary>
    protected override async void SaveCompleteResults(MeetMgmtEventResults results)
    {
        try
        {
            // For example, 45 lines become batches of 20, 20 and 5, each sent with false, then the
            // header-only call sent with true.
            foreach (var resultLines in results.ResultLines.Chunk(20))
            {
                var batch = new MeetMgmtEventResults()
                    { ResultLines = resultLines.ToList(), Title = results.Title, ThroughHeat = results.ThroughHeat, EventRound = results.EventRound, EventNumber = results.EventNumber };

                await TimerClient!.UpdateCompleteResultsAsync(new(batch, false));
            }

            var completeResult = new MeetMgmtEventResults()
                { Title = results.Title, ThroughHeat = results.ThroughHeat, EventRound = results.EventRound, EventNumber = results.EventNumber };
            await TimerClient!.UpdateCompleteResultsAsync(new(completeResult, true));
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex, "{0}|", nameof(SaveCompleteResults));
        }
    }

    protected override async void SaveStartList(StartList startList)
    {
        try
        {
            // The session is resolved by its named registration on every call, so a session change
            // takes effect at the next start list.
            var startListInfo = new UpdateStartListInfo(_containerProvider.Resolve<Session>(ClientConstants.CurrentSession).Id,
                startList);
            await TimerClient!.UpdateStartListAsync(startListInfo);
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex, "{0}|", nameof(SaveStartList));
        }
    }

    protected override async void SaveTeamScores(MeetMgmtTeamScores scores)
    {
        try
        {
            // Follows the same chunk-then-final-call order as SaveCompleteResults, with 20 scores
            // per batch.
            foreach (var teamScores in scores.Scores.Chunk(20))
            {
                var batch = new MeetMgmtTeamScores() { Scores = teamScores.ToList(), LastReceived = scores.LastReceived, ScoreThru = scores.ScoreThru, Gender = scores.Gender };

                await TimerClient!.UpdateTeamScoresAsync(new(batch, false));
            }

            var completeResult = new MeetMgmtTeamScores() { LastReceived = scores.LastReceived, ScoreThru = scores.ScoreThru, Gender = scores.Gender };
            await TimerClient!.UpdateTeamScoresAsync(new(completeResult, true));
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithCallerName(ex, "{0}|", nameof(SaveTeamScores));
        }
    }

    protected override void Write(string text)
    {
        // ASCII encoding turns any non-ASCII character into '?'.
        var bytes = Encoding.ASCII.GetBytes(text);
        if (LastReceiveAddress != null)
        {
            // Replies reuse the listening socket, so they leave from the bound port and go to the
            // last sender.
            _listener!.Send(bytes, bytes.Length, LastReceiveAddress);
        }
    }
}
