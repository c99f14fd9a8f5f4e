using LanviTia.Gen7.Swimming.ClientWin32.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>The client's licensing service (003), registered as its App does, with the refusing licence server and Gen7Server.</summary>
    public class LicensingTests
    {
        [Fact]
        public async Task WithoutAStoredLicenceTheConnectedTimerHasAnEmptyOneAndALostTimerNone()
        {
            await using var server = await TimingServer.StartAsync();
            var (licensing, timer) = await LicensingAsync(server);

            var licence = await licensing.RefreshLicense();
            Assert.Empty(licence.FeatureCollection);
            Assert.Same(licence, await licensing.GetLicense());
            // The refused look-up writes nothing to the timer.
            Assert.Empty(await ReadAsync(timer.GetLicenseFileAsync()));

            await server.App.StopAsync();
            await TimingServer.UntilAsync(() => Task.FromResult(!timer.IsConnected));
            Assert.Null(await licensing.RefreshLicense());
        }

        [Theory]
        [InlineData(-1, false)]
        [InlineData(1, true)]
        [InlineData(null, false)] // no expiry: counts as not valid (a licence without its Base entry)
        public void FindFeatureTakesOnlyAFeatureThatHasNotExpired(int? daysLeft, bool found)
        {
            var features = new[] { Feature("G7SW Feature SCBD_OUTPUT_OMEGA", daysLeft) };
            Assert.Equal(found, features.FindFeature("SCBD_OUTPUT_OMEGA") != null);
        }

        [Fact]
        public void FindFeatureTakesTheLatestExpiryOfTheNamesContainingTheRequestIgnoringCase()
        {
            var features = new[] { Feature("SCBD_OUTPUT_OMEGA", 10), Feature("SCBD_OUTPUT_OMEGA_X", 30), Feature("SCBD_OUTPUT_DAK_RTD", 60) };
            Assert.Equal("SCBD_OUTPUT_OMEGA_X", features.FindFeature("scbd_output_omega").Name);
            Assert.Null(features.FindFeature("SCBD_OUTPUT_LEGACY485"));
            Assert.Null(((IEnumerable<LicensedFeature>)null).FindFeature("SCBD_OUTPUT_OMEGA"));
        }

        private static async Task<(ILicensingService, ISwimmingTimerClient)> LicensingAsync(TimingServer server)
        {
            var container = await server.ClientContainerAsync(new EventAggregator());
            container.RegisterSingleton<ILicensingService, LicensingService>().Add10DukeService();
            return (container.Resolve<ILicensingService>(),
                container.Resolve<ITimerClientManager>().GetCurrentConnection<ISwimmingTimerClient>());
        }

        private static LicensedFeature Feature(string name, int? daysLeft) =>
            new() { Name = name, Expiration = daysLeft == null ? null : DateTimeOffset.Now.AddDays(daysLeft.Value) };

        private static async Task<byte[]> ReadAsync(IAsyncEnumerable<DataPacket> packets)
        {
            var bytes = new List<byte>();
            await foreach (var (_, _, data) in packets)
            {
                bytes.AddRange(data);
            }

            return bytes.ToArray();
        }
    }
}
