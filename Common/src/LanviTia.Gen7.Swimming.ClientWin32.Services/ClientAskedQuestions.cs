using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanviTia.Gen7.Swimming.ClientWin32.Services
{
    /// <summary>
    /// The answers the client remembers (e.g. "connect to the timer automatically", "don't show what's new for this
    /// release"), kept as JSON in the user's application-data folder.
    /// </summary>
    public class ClientAskedQuestions
    {
        private static readonly Lazy<ClientAskedQuestions> LazyInstance = new(() => Load(DefaultFilePath));

        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        public static ClientAskedQuestions Instance => LazyInstance.Value;

        public static string DefaultFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanviTia", "Gen7Swimming",
            "ClientAskedQuestions.json");

        [JsonIgnore]
        public string FilePath { get; private set; }

        public bool AutoConnectTimer { get; set; }

        /// <summary>The other answers by their key.</summary>
        public Dictionary<string, JsonElement> Settings { get; set; } = new();

        /// <summary>The answer saved under the key; default (e.g. null for bool?) when there is none.</summary>
        public T GetSetting<T>(string key)
        {
            return key != null && Settings.TryGetValue(key, out var value) ? value.Deserialize<T>(JsonOptions) : default;
        }

        public void SetSetting<T>(string key, T value)
        {
            Settings[key] = JsonSerializer.SerializeToElement(value, JsonOptions);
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

        /// <summary>The answers saved in the file, or none when there is no file or it cannot be read.</summary>
        public static ClientAskedQuestions Load(string filePath)
        {
            ClientAskedQuestions questions = null;
            try
            {
                if (File.Exists(filePath))
                {
                    questions = JsonSerializer.Deserialize<ClientAskedQuestions>(File.ReadAllText(filePath), JsonOptions);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
            {
                questions = null;
            }

            questions ??= new ClientAskedQuestions();
            questions.Settings ??= new Dictionary<string, JsonElement>();
            questions.FilePath = filePath;
            return questions;
        }
    }
}
