using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.WpfCommon.Extensions;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Records;

namespace LanviTia.Gen7.Swimming.WpfCommon.Services
{
    /// <summary>
    /// Finds firmware in an offline package (.fpk) or on the update site, and stages the file a device
    /// needs in a temporary folder. A package is a zip archive holding "manifest.json" (the firmware
    /// records, each with the name of its file) and the firmware files; the update site (the
    /// "FirmwareUpdateService" HttpClient's base address) has the same layout.
    /// </summary>
    public class FirmwareUpdateService : IFirmwareUpdateService
    {
        private const string ManifestName = "manifest.json";

        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly string _stagingFolder = Path.Combine(Path.GetTempPath(), "gen7_firmware");
        private string _packageFile;
        private List<PackageEntry> _packageEntries = new();

        public FirmwareUpdateService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public Task CleanupAsync() => Task.Run(() =>
        {
            if (Directory.Exists(_stagingFolder)) Directory.Delete(_stagingFolder, true);
        });

        public async Task<List<FirmwareRecord>> GetLatestVersionsFromFileAsync(string packageFile)
        {
            using var archive = ZipFile.OpenRead(packageFile);
            var manifest = archive.GetEntry(ManifestName) ?? throw new InvalidDataException($"{packageFile} has no {ManifestName}.");
            await using (var stream = manifest.Open())
            {
                _packageEntries = await JsonSerializer.DeserializeAsync<List<PackageEntry>>(stream, JsonOptions) ?? new();
            }

            _packageFile = packageFile;
            return _packageEntries.GroupBy(e => e.Product).Select(g => (FirmwareRecord)Newest(g)).ToList();
        }

        public async Task<string> SaveFirmwareFileToDiskAsync(Gen7DeviceNodeFirmwareUpdate device, bool usingOfflineFile,
            CancellationToken cancellationToken = default)
        {
            Directory.CreateDirectory(_stagingFolder);
            if (usingOfflineFile)
            {
                var entry = FindFirmware(_packageEntries, device);
                var target = Path.Combine(_stagingFolder, Path.GetFileName(entry.File));
                using var archive = ZipFile.OpenRead(_packageFile);
                var file = archive.GetEntry(entry.File) ?? throw new InvalidDataException($"{_packageFile} has no {entry.File}.");
                await using var source = file.Open();
                await using var destination = File.Create(target);
                await source.CopyToAsync(destination, cancellationToken);
                return target;
            }

            var client = _httpClientFactory.CreateClient(HttpClientNames.FirmwareUpdateService);
            var entries = await client.GetFromJsonAsync<List<PackageEntry>>(ManifestName, JsonOptions, cancellationToken) ?? new();
            var online = FindFirmware(entries, device);
            var downloaded = Path.Combine(_stagingFolder, Path.GetFileName(online.File));
            await using (var response = await client.GetStreamAsync(online.File, cancellationToken))
            await using (var destination = File.Create(downloaded))
            {
                await response.CopyToAsync(destination, cancellationToken);
            }

            return downloaded;
        }

        /// <summary>The firmware of the device's product: the version offered to it (LatestVersion), else the newest.</summary>
        private static PackageEntry FindFirmware(IEnumerable<PackageEntry> entries, Gen7DeviceNodeFirmwareUpdate device)
        {
            var forProduct = entries.Where(e => e.Product == device.ProductGroup).ToList();
            return forProduct.FirstOrDefault(e => device.LatestVersion != null && e.Version == device.LatestVersion)
                   ?? (forProduct.Count > 0 ? Newest(forProduct) : throw new InvalidOperationException($"No firmware for {device.ProductGroup}."));
        }

        private static PackageEntry Newest(IEnumerable<PackageEntry> entries) => entries.MaxBy(e => e.Version);

        /// <summary>A manifest line: a firmware record and the name of its file in the package (or on the site).</summary>
        private sealed record PackageEntry : FirmwareRecord
        {
            public string File { get; init; }
        }
    }
}
