/*
 * Obtains licences in a fixed order of preference: first the online feature service, keyed on the
 * connected timer's serial number, then the licence file already stored on the timer, then an
 * empty License. An online result is serialised to JSON and streamed to the timer in numbered
 * 1024-byte packets. Reading the timer's own file back joins its packets and deserialises them.
 * GetLicense fills _license lazily and RefreshLicense overwrites it; the TimerConnectedEvent
 * handler calls RefreshLicense on a background thread and then publishes LicenseChangedEvent.
 */
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Events;
using System.Runtime.CompilerServices;
using System.Text;
using LanviTia.TenDukeClients.Services.Interfaces;

namespace LanviTia.Gen7.Swimming.ClientWin32.Services;

/// <summary>
/// Fetches feature licences online by timer serial number, keeps them in memory and writes them to
/// the timer. Each time the client connects to a timer the licence is refreshed and then announced as changed.
/// </summary>
public class LicensingService : ILicensingService
{
    private readonly IDeviceFeatureService _deviceFeatureService;
    private readonly IEventAggregator _eventAggregator;
    private readonly ILogger<LicensingService> _logger;
    private readonly ITimerClientManager _timerClientManager;
    private License _license;

    public LicensingService(
        IDeviceFeatureService deviceFeatureService,
        ITimerClientManager timerClientManager,
        ILogger<LicensingService> logger,
        IEventAggregator eventAggregator)
    {
        _deviceFeatureService = deviceFeatureService;
        _timerClientManager = timerClientManager;
        _logger = logger;
        _eventAggregator = eventAggregator;
        // The true argument keeps a strong reference to the handler, so every timer connection
        // triggers a refresh for as long as the aggregator lives.
        _eventAggregator.GetEvent<TimerConnectedEvent>().Subscribe(OnTimerConnected, ThreadOption.BackgroundThread, true);
    }

    private ISwimmingTimerClient TimerClient => _timerClientManager.GetCurrentConnection<ISwimmingTimerClient>();

    public async Task<License> GetLicense()
    {
        _license ??= await GetLicenseFromTimer();

        return _license;
    }

    public async Task<License> RefreshLicense()
    {
        _license = await PopulateLicense();

        return _license;
    }

    /// <summary>
    /// Exceptions are caught because this async void handler has no caller to receive them.
    /// LicenseChangedEvent is published even when the refresh failed, in which case _license keeps
    /// its previous value.
    /// </summary>
    private async void OnTimerConnected()
    {
        try
        {
            await RefreshLicense();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to refresh the licenses");
        }

        _eventAggregator.GetEvent<LicenseChangedEvent>().Publish();
    }

    private static async IAsyncEnumerable<DataPacket> CreateLicenseDataForTimerAsync(License license, [EnumeratorCancellation] CancellationToken ct = default)
    {
        DataPacket command = null;
        string json = JsonConvert.SerializeObject(license);
        byte[] data = Encoding.UTF8.GetBytes(json);
        int count = Encoding.UTF8.GetByteCount(json);
        const int iPacketSize = 1024;
        // Example: a 2500-byte JSON gives packets 0, 1 and 2, carrying 1024, 1024 and 452 bytes.
        // Each packet is labelled with a total of 2500 / 1024 + 1 = 3.
        for (int i = 0; i * iPacketSize < count; i++)
        {
            await Task.Delay(0, ct);
            IEnumerable<byte> subData = data.Skip(i * iPacketSize).Take(iPacketSize);
            command = new DataPacket(
                       (long)i,
                       (long)count / iPacketSize + 1,
                       subData);
            yield return command;
        }
    }

    private async Task<License> GetLicenseFromTimer()
    {
        try
        {
            IAsyncEnumerable<DataPacket> dataPackets = TimerClient.GetLicenseFileAsync();
            var data = new List<byte>();
            // Packet indices are ignored, so the bytes are joined in the order the timer yields
            // them. Only FileNotFoundException and NullReferenceException become null; any other
            // failure propagates.
            await foreach ((_, _, IEnumerable<byte> d) in dataPackets)
            {
                byte[] dd = d as byte[] ?? d.ToArray();
                data.AddRange(dd);
            }

            return JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(data.ToArray()));
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        catch (NullReferenceException)
        {
            return null;
        }
    }

    private async Task<License> GetLicenseOnline()
    {
        try
        {
            string serial = TimerClient.ServerInfo.SerialNumber;
            string hardwareId = $"GEN7-TMR|{serial}";
            // The online lookup is cancelled after 10 seconds. Any exception, including that
            // cancellation, makes this method return null, so PopulateLicense falls back to the
            // timer's stored file.
            var licenseToken = new CancellationTokenSource(10000);
            var licensedFeatures = (await _deviceFeatureService.GetLicensedFeaturesForHardwareId(hardwareId, licenseToken.Token)).ToList();

            // The first entry whose name contains Base sets the expiry for the whole licence. When
            // no such entry exists, the expiry stays null and is compared as
            // DateTimeOffset.MaxValue, so the licence never counts as expired.
            DateTimeOffset? expirationDate = licensedFeatures
                    .FirstOrDefault(lf => lf.name.Contains("Base", StringComparison.OrdinalIgnoreCase))?
                    .validUntil;

            if ((expirationDate ?? DateTimeOffset.MaxValue) < DateTimeOffset.Now)
            {

                return null;
            }



            // Only entries whose name contains Feature become features. Each has the text G7SW
            // Feature removed from its name and carries the Base expiry.
            var license = new License
            {
                FeatureCollection =
                        licensedFeatures
                            .Where(li => li.name.Contains("Feature", StringComparison.OrdinalIgnoreCase))
                            .Select(f => new LicensedFeature
                            {
                                Name = f.name.Replace("G7SW Feature ", string.Empty),
                                DisplayName = f.displayName,
                                Count = f.licensedItemCount,
                                Expiration = expirationDate
                            })
                            .ToObservableCollection()
            };

            return license;
        }
        catch
        {
            return null;
        }
    }

    private async Task<License> PopulateLicense()
    {
        // This is the only path on which RefreshLicense yields null; every other path ends with at
        // least an empty License.
        if (TimerClient?.IsConnected != true)
        {
            _logger.LogWarning("Unable to activate licenses, Timer is not connected");

            return null;
        }

        License license = await GetLicenseOnline();
        if (license != null)
        {

            await TimerClient.UpdateLicenseFileAsync(CreateLicenseDataForTimerAsync(license));
        }

        license ??= await GetLicenseFromTimer();
        license ??= new License();

        return license;
    }
}
