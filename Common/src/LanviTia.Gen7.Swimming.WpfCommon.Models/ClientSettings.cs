using System.Text.Json;
using System.Text.Json.Serialization;
using LanviTia.Gen7.Swimming.Common;

namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>
    /// The client's own settings (timer address, theme, printing, meet-management export), kept
    /// as JSON in the user's application-data folder. Demo and diagnostic mode come from the
    /// command line (--demo, --diag) and are not saved.
    /// </summary>
    public class ClientSettings : IClientSettings
    {
        /// <summary>The address of this machine, where the local (demo) timing server runs.</summary>
        public const string LocalAddress = "127.0.0.1";

        private static readonly Lazy<ClientSettings> LazyInstance = new(() => Load(DefaultFilePath));

        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        public static ClientSettings Instance => LazyInstance.Value;

        public static string DefaultFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanviTia", "Gen7Swimming",
            "ClientSettings.json");

        /// <summary>The file this instance is loaded from and saved to.</summary>
        [JsonIgnore]
        public string FilePath { get; private set; }

        /// <summary>Where the timer is: "local" (this machine), "auto" (discover it) or an address.</summary>
        public string Server { get; set; } = "local";

        public string Theme { get; set; } = "BaseLight";

        public string Accent { get; set; } = "Blue";

        public bool EnableAnimations { get; set; } = true;

        public bool EnableMeetMgmtExport { get; set; }

        public string MeetMgmtExportPath { get; set; } = string.Empty;

        /// <summary>The printer's name, or "default" for the system's default printer.</summary>
        public string SelectedPrinter { get; set; } = "default";

        public PaperSizes PaperSize { get; set; } = PaperSizes.Letter;

        public bool ShowPrintPreview { get; set; }

        public bool AutoPrintOnReset { get; set; }

        /// <summary>The password that enables admin mode; none by default, so admin mode stays off until an administrator sets one.</summary>
        public string AdminPassword { get; set; }

        [JsonIgnore]
        public bool IsDemo { get; set; } = HasArgument("--demo");

        [JsonIgnore]
        public bool IsDiagMode { get; set; } = HasArgument("--diag");

        /// <summary>
        /// The address to connect to: this machine in demo or diagnostic mode (where the client starts
        /// the timing server) or for "local", null for "auto" (the address must be discovered), else
        /// the address set in <see cref="Server"/>.
        /// </summary>
        [JsonIgnore]
        public string TimerAddress =>
            IsDemo || IsDiagMode || string.IsNullOrWhiteSpace(Server) || Server == "local" ? LocalAddress
            : Server == "auto" ? null
            : Server;

        /// <summary>The settings saved in the file, or the defaults when there is none or it cannot be read.</summary>
        public static ClientSettings Load(string filePath)
        {
            ClientSettings settings = null;
            try
            {
                if (File.Exists(filePath))
                {
                    settings = JsonSerializer.Deserialize<ClientSettings>(File.ReadAllText(filePath), JsonOptions);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
            {
                settings = null;
            }

            settings ??= new ClientSettings();
            settings.FilePath = filePath;
            return settings;
        }

        public void SaveSettings()
        {
            var directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, JsonOptions));
        }

        private static bool HasArgument(string name)
        {
            var bare = name.TrimStart('-');
            return Environment.GetCommandLineArgs().Skip(1).Any(a =>
                string.Equals(a.TrimStart('-', '/'), bare, StringComparison.OrdinalIgnoreCase));
        }
    }
}
