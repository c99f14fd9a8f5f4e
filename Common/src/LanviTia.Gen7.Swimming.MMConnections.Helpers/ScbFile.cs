using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.MMConnections.Helpers
{
    /// <summary>
    /// A scoreboard-name file (.scb) that meet-management programs write, one event a file. Its first line is '#' and
    /// the event number (the event's title may follow); then come ten lines a heat, heat 1 first, one line a lane from
    /// lane 1: the swimmer's name (a relay's team), "--", then the team. A line with no name leaves its lane empty.
    /// </summary>
    public static class ScbFile
    {
        public const int LanesPerHeat = 10;

        /// <summary>The start list of each heat of the file's event that has swimmers.</summary>
        public static List<StartList> Read(string path)
        {
            var lines = File.ReadAllLines(path);
            var header = lines.FirstOrDefault() ?? string.Empty;
            if (!header.StartsWith('#') || !int.TryParse(new string(header.Skip(1).TakeWhile(char.IsDigit).ToArray()), out var eventNumber))
            {
                throw new InvalidDataException($"{Path.GetFileName(path)} is not a scoreboard-name file: it does not start with '#' and the event number.");
            }

            return lines.Skip(1).Chunk(LanesPerHeat).Select((heat, h) => new StartList
                {
                    EventNumber = eventNumber,
                    HeatNumber = h + 1,
                    Entries = heat.Select((line, l) => (Lane: l + 1, Fields: line.Split("--", 2)))
                        .Where(e => !string.IsNullOrWhiteSpace(e.Fields[0]))
                        .Select(e => new StartListEntry { LaneNumber = e.Lane, Name = e.Fields[0].Trim(), Team = e.Fields.ElementAtOrDefault(1)?.Trim() })
                        .ToList()
                })
                .Where(s => s.Entries.Count > 0)
                .ToList();
        }
    }
}
