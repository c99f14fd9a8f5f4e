using System.Text.Json;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.Common.BaseClasses
{
    /// <summary>The serial system's node configuration file: the course configurations and how their segments are wired.</summary>
    public class SerialSystemNodeConfiguration
    {
        /// <summary>Id of the pseudo configuration for a timer with nothing connected; real ids are below it.</summary>
        public const int DisconnectedSystemPseudoId = 1000;

        /// <summary>Id of the pseudo configuration for lanes wired through a cable harness.</summary>
        public const int CableHarnessPseudoId = 1001;

        private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

        public List<CourseMapping> Courses { get; set; } = new();

        /// <summary>Reads a configuration from its JSON text; null when the text is not a configuration.</summary>
        public static SerialSystemNodeConfiguration Deserialize(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<SerialSystemNodeConfiguration>(json, Options);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
