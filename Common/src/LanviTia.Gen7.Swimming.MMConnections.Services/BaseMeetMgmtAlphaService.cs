using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.MMConnections.Helpers;
using Microsoft.Extensions.Logging;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.MMConnections.Services
{
    /// <summary>
    /// A connection to the meet-management program in its "alpha" text format (see MeetMgmtAlphaProtocol).
    /// A derived class owns the transport (open, close, port, Write) and decides what to do with what arrives;
    /// this base reads the datagrams and writes the requests.
    /// </summary>
    public abstract class BaseMeetMgmtAlphaService : IDisposable
    {
        protected readonly ILogger _logger;

        /// <summary>The derived class's subscription to race changes (it asks for the new race's start list).</summary>
        protected SubscriptionToken _eventHeatChangedSubscription;

        protected BaseMeetMgmtAlphaService(ILogger logger)
        {
            _logger = logger;
        }

        public bool IsOpen { get; protected set; }

        /// <summary>Sets the port to use; reopen asks to apply it at once where the transport can.</summary>
        public abstract Task<bool> ChangePort(int port, bool reopen = false);

        public abstract Task<bool> Close();

        public abstract Task<bool> Open();

        public void RequestStartList(int eventNumber, int heatNumber) =>
            Write(MeetMgmtAlphaProtocol.StartListRequest(eventNumber, heatNumber));

        public void RequestCompleteResults(int eventNumber, EventRound eventRound) =>
            Write(MeetMgmtAlphaProtocol.ResultsRequest(eventNumber, eventRound));

        /// <summary>Asks for the team scores through an event (999: all events).</summary>
        public void RequestAllTeamScores(int scoreThru, Gender gender) =>
            Write(MeetMgmtAlphaProtocol.TeamScoresRequest(scoreThru, gender));

        /// <summary>Reads one datagram and hands the start list, results or team scores in it to the matching Save method.</summary>
        protected void ParseData(byte[] buffer)
        {
            try
            {
                switch (MeetMgmtAlphaProtocol.Parse(buffer))
                {
                    case StartList startList:
                        SaveStartList(startList);
                        break;
                    case MeetMgmtEventResults results:
                        SaveCompleteResults(results);
                        break;
                    case MeetMgmtTeamScores scores:
                        SaveTeamScores(scores);
                        break;
                    default:
                        _logger?.LogWarning("MM_ALPHA: ignored a datagram of {Length} bytes that holds no start list, results or scores",
                            buffer?.Length ?? 0);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "MM_ALPHA: ParseData failed");
            }
        }

        protected abstract void SaveCompleteResults(MeetMgmtEventResults results);

        protected abstract void SaveStartList(StartList startList);

        protected abstract void SaveTeamScores(MeetMgmtTeamScores scores);

        /// <summary>Sends text to the meet-management program.</summary>
        protected abstract void Write(string text);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _eventHeatChangedSubscription?.Dispose();
            }
        }
    }
}
