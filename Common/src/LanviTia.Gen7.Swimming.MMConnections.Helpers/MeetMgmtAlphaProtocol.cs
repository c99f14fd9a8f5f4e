using System.Globalization;
using System.Text;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.MMConnections.Helpers
{
    /// <summary>
    /// The meet-management "alpha" text format. A datagram is ASCII text: a header line, then one line per item;
    /// lines end in CR LF (or LF) and fields are separated by '|'. Rounds and genders go as their numbers.
    /// <code>
    /// STARTLIST|event|heat                   then per lane:  lane|name|team
    /// RESULTS|event|round|throughHeat|title  then per place: place|name|team|time
    /// TEAMSCORES|gender|scoreThru            then per team:  place|team|score
    /// </code>
    /// Requests to meet management are single lines: REQ|STARTLIST|event|heat, REQ|RESULTS|event|round and
    /// REQ|TEAMSCORES|scoreThru|gender.
    /// </summary>
    public static class MeetMgmtAlphaProtocol
    {
        public const char Separator = '|';
        public const string NewLine = "\r\n";
        public const string StartListHeader = "STARTLIST";
        public const string ResultsHeader = "RESULTS";
        public const string TeamScoresHeader = "TEAMSCORES";
        public const string RequestHeader = "REQ";

        /// <summary>The UDP port the client's listener opens on when the settings have it listen on this computer.</summary>
        public const int ClientUdpPort = 50300;

        public static string StartListRequest(int eventNumber, int heatNumber) =>
            Line(RequestHeader, StartListHeader, eventNumber, heatNumber);

        public static string ResultsRequest(int eventNumber, EventRound round) =>
            Line(RequestHeader, ResultsHeader, eventNumber, (int) round);

        public static string TeamScoresRequest(int scoreThru, Gender gender) =>
            Line(RequestHeader, TeamScoresHeader, scoreThru, (int) gender);

        /// <summary>Reads a datagram into a StartList, MeetMgmtEventResults or MeetMgmtTeamScores (null if it is none of them).</summary>
        public static object Parse(byte[] buffer)
        {
            var lines = Encoding.ASCII.GetString(buffer ?? [])
                .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (lines.Length == 0)
            {
                return null;
            }

            // At most five header fields, so that a results title keeps any separator it holds.
            var header = Fields(lines[0], 5);
            var items = lines.Skip(1).Select(l => Fields(l)).ToList();
            switch (header[0].ToUpperInvariant())
            {
                case StartListHeader when header.Length >= 3:
                    return new StartList
                    {
                        EventNumber = Int(header[1]),
                        HeatNumber = Int(header[2]),
                        Entries = items.Where(f => f.Length >= 3)
                            .Select(f => new StartListEntry { LaneNumber = Int(f[0]), Name = f[1], Team = f[2] })
                            .ToList()
                    };
                case ResultsHeader when header.Length >= 4:
                    return new MeetMgmtEventResults
                    {
                        EventNumber = Int(header[1]),
                        EventRound = Enum.TryParse(header[2], true, out EventRound round) ? round : EventRound.Final,
                        ThroughHeat = Int(header[3]),
                        Title = header.ElementAtOrDefault(4) ?? string.Empty,
                        ResultLines = items.Where(f => f.Length >= 4)
                            .Select(f => new MeetMgmtResultLine { Place = Int(f[0]), Name = f[1], Team = f[2], Time = f[3] })
                            .ToList()
                    };
                case TeamScoresHeader when header.Length >= 3:
                    return new MeetMgmtTeamScores
                    {
                        Gender = Enum.TryParse(header[1], true, out Gender gender) ? gender : Gender.Combined,
                        ScoreThru = Int(header[2]),
                        LastReceived = DateTime.Now,
                        Scores = items.Where(f => f.Length >= 3)
                            .Select(f => new MeetMgmtTeamScore
                            {
                                Place = Int(f[0]),
                                Team = f[1],
                                Score = decimal.TryParse(f[2], NumberStyles.Number, CultureInfo.InvariantCulture, out var s) ? s : 0
                            })
                            .ToList()
                    };
                default:
                    return null;
            }
        }

        private static string[] Fields(string line, int count = int.MaxValue) =>
            line.Split(Separator, count, StringSplitOptions.TrimEntries);

        /// <summary>A missing or unreadable number (e.g. the blank place of a disqualified swimmer) reads as 0.</summary>
        private static int Int(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        private static string Line(params object[] fields) =>
            string.Join(Separator, fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture))) + NewLine;
    }
}
