using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;

namespace LanviTia.Gen7.Swimming.WpfCommon.Records
{
    /// <summary>One firmware release in a firmware package: for which product, its version and release notes.</summary>
    public record FirmwareRecord
    {
        public ProductTypeGen7 Product { get; init; }

        public Version Version { get; init; }

        /// <summary>Full version text, e.g. "2.4.1-beta.2".</summary>
        public string SemanticVersion { get; init; }

        public DateTime DateReleased { get; init; }

        public List<string> ReleaseNotes { get; init; } = new();
    }
}
