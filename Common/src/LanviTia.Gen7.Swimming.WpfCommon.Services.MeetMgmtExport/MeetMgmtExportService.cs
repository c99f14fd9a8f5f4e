using System.Globalization;
using System.Text;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using Microsoft.Extensions.Logging;

namespace LanviTia.Gen7.Swimming.WpfCommon.Services.MeetMgmtExport
{
    /// <summary>
    /// Writes a race's results as a CSV file into the folder that meet management software imports from: one line
    /// per lane with its place, status, final and backup times and the cumulative split at each length.
    /// </summary>
    public static class MeetMgmtExportService
    {
        /// <summary>Writes the file (named after event, heat and race) and returns its path.</summary>
        public static string ExportRace(SwimHeat heat, string exportFolder, ILogger logger)
        {
            ArgumentNullException.ThrowIfNull(heat);
            if (string.IsNullOrWhiteSpace(exportFolder))
            {
                throw new ArgumentException("No meet management export folder is set.", nameof(exportFolder));
            }

            var eventNumber = heat.SwimEvent?.EventNumber ?? 0;
            var path = Path.Combine(exportFolder, $"E{eventNumber:000}H{heat.HeatNumber:00}R{heat.RaceNumber:000}.csv");
            var lengths = Math.Max(heat.Lengths, heat.Lanes.SelectMany(l => l.SplitTimes).Select(s => s.Length).DefaultIfEmpty(0).Max());
            var csv = new StringBuilder("Event,Heat,Race,Lane,Place,Status,FinalTime,BackupA,BackupB,BackupC");
            for (var length = 1; length <= lengths; length++)
            {
                csv.Append(",Split").Append(length);
            }

            csv.AppendLine();
            foreach (var lane in heat.Lanes.Where(l => l.IsActive).OrderBy(l => l.LaneNumber))
            {
                var status = lane.IsDisqualified ? "DQ" : lane.IsNoShow ? "NS" : lane.IsExhibition ? "EX" : string.Empty;
                csv.Append(string.Join(",", eventNumber, heat.HeatNumber, heat.RaceNumber, lane.LaneNumber,
                    lane.Place?.ToString(CultureInfo.InvariantCulture), status, Format(lane.OfficialFinishTime),
                    Format(lane.BackupATime), Format(lane.BackupBTime), Format(lane.BackupCTime)));
                for (var length = 1; length <= lengths; length++)
                {
                    var split = lane.SplitTimes.FirstOrDefault(s => s.Length == length && !s.DisregardThisSplit);
                    csv.Append(',').Append(Format(split?.PadTime));
                }

                csv.AppendLine();
            }

            Directory.CreateDirectory(exportFolder);
            File.WriteAllText(path, csv.ToString());
            logger?.LogInformation("Race {Race} exported for meet management to {Path}", heat.RaceNumber, path);
            return path;
        }

        /// <summary>"m:ss.ff" ("h:mm:ss.ff" from an hour, "s.ff" under a minute); empty without a time.</summary>
        private static string Format(TimeSpan? time) =>
            time?.ToString(time.Value.TotalHours >= 1 ? @"h\:mm\:ss\.ff" : time.Value.TotalMinutes >= 1 ? @"m\:ss\.ff" : @"s\.ff",
                CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
