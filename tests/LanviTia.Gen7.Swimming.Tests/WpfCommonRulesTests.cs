using System.IO.Compression;
using System.Windows.Input;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Services;
using LanviTia.WpfHelpers.Data.Commands;
using Microsoft.Extensions.Logging.Abstractions;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>The rules of the client library (issue 7) that run without WPF, through the client's own view models where they use them.</summary>
    public class WpfCommonRulesTests
    {
        private static readonly TimeSpan QuietPeriod = DebouncedDelegateCommand<object>.QuietPeriod;

        /// <summary>The team scores dialog's OK (a debounced command): double-clicked it closes the dialog once; withdrawn during the quiet period it does nothing.</summary>
        [Fact]
        public async Task TeamScoresOkClosesOnceWhenDoubleClickedAndNotWhenWithdrawn()
        {
            var dialog = new SetTeamScoresViewModel();
            var closes = 0;
            dialog.CloseRequested += (_, _) => closes++;
            ((ICommand)dialog.OkCommand).Execute(null);
            ((ICommand)dialog.OkCommand).Execute(null);
            await Until(() => closes > 0);
            await Task.Delay(QuietPeriod * 2);
            Assert.Equal(1, closes);
            Assert.True(dialog.Confirmed);

            dialog.Confirmed = false;
            ((ICommand)dialog.OkCommand).Execute(null);
            dialog.IsOk = false;
            await Task.Delay(QuietPeriod * 3);
            Assert.Equal(1, closes);
            Assert.False(dialog.Confirmed);
        }

        /// <summary>The race data tree (003): an event node reads its heats from the timer once, when first selected or expanded.</summary>
        [Fact]
        public async Task EventNodeLoadsItsHeatsFromTheTimerOnceWhenFirstNeeded()
        {
            await using var server = await TimingServer.StartAsync("Demo");
            var manager = await server.ConnectAsync(new EventAggregator());
            var timer = manager.GetCurrentConnection<ISwimmingTimerClient>();
            var meet = await timer.GetSwimMeetAsync((await timer.GetAllSwimMeetsAsync()).Single().Id, nameof(SwimMeet.Sessions));
            var swimEvent = (await timer.GetSwimEventsForSessionAsync(meet.Sessions.Single().Id))[0];

            var node = new SwimmingEventTreeViewModel(swimEvent, manager, null, NullLogger<SwimmingEventTreeViewModel>.Instance);
            // Shown as expandable before anything is read.
            Assert.Single(node.Children);
            Assert.False(node.ChildrenLoaded);

            // The race data screen selects the node and waits for ChildrenLoaded.
            node.IsSelected = true;
            await Until(() => node.ChildrenLoaded);
            var heats = node.Children.Cast<SwimmingHeatTreeViewModel>().ToList();
            Assert.Equal(new[] { 1, 2 }, heats.Select(h => h.Heat.HeatNumber));
            Assert.All(heats, h => Assert.Same(swimEvent, h.Heat.SwimEvent));

            node.IsExpanded = true;
            node.IsSelected = false;
            node.IsSelected = true;
            Assert.True(node.ChildrenLoaded);
            Assert.Equal(heats, node.Children);
        }

        /// <summary>The firmware screen's offline package (003 FirmwareUpdateViewModel): newest version per product, and the file a device is given.</summary>
        [Fact]
        public async Task FirmwarePackageGivesTheNewestVersionPerProductAndStagesItsFile()
        {
            var package = Path.Combine(Path.GetTempPath(), $"firmware-{Guid.NewGuid():N}.fpk");
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                Write(zip, "manifest.json", """
                    [
                      { "product": "LaneReceiver", "version": "1.9.0", "semanticVersion": "1.9.0", "file": "lr-1.9.bin" },
                      { "product": "LaneReceiver", "version": "1.10.0", "semanticVersion": "1.10.0-beta.1", "file": "lr-1.10.bin" },
                      { "product": "Gen7Server", "version": "3.0", "semanticVersion": "3.0.0", "file": "server.bin" }
                    ]
                    """);
                Write(zip, "lr-1.9.bin", "old");
                Write(zip, "lr-1.10.bin", "new");
            }

            var service = new FirmwareUpdateService(null);
            try
            {
                var latest = await service.GetLatestVersionsFromFileAsync(package);
                Assert.Equal(new[] { (ProductTypeGen7.LaneReceiver, new Version(1, 10, 0), "1.10.0-beta.1"), (ProductTypeGen7.Gen7Server, new Version(3, 0), "3.0.0") },
                    latest.Select(r => (r.Product, r.Version, r.SemanticVersion)));

                // A backup lane receiver is offered its product group's newest version (as the screen sets it) and gets that file.
                var device = new Gen7DeviceNodeFirmwareUpdate { ProductType = ProductTypeGen7.LaneReceiverBackup };
                device.LatestVersion = latest.Where(f => f.Product == device.ProductGroup).Max(f => f.Version);
                var file = await service.SaveFirmwareFileToDiskAsync(device, true);
                Assert.Equal("new", await File.ReadAllTextAsync(file));

                await service.CleanupAsync();
                Assert.False(File.Exists(file));
            }
            finally
            {
                File.Delete(package);
            }
        }

        /// <summary>The firmware screen (003 FirmwareUpdateViewModel): a device ticked and then unticked stays unticked.</summary>
        [Fact]
        public void FirmwareDeviceUntickedStaysUnticked()
        {
            // Built through reflection: its file dialog parameter is typed in the WPF library, which the tests don't reference.
            var page = (FirmwareUpdateViewModel)Activator.CreateInstance(typeof(FirmwareUpdateViewModel), new EventAggregator(), null, null, null,
                new TeamsAndAthletesTests.NoUiThread(), null, NullLogger<FirmwareUpdateViewModel>.Instance, new CommandService());
            var device = new Gen7DeviceNodeFirmwareUpdate { ProductType = ProductTypeGen7.Gen7Server };
            page.Devices.Add(device);

            device.IsSelected = true;
            device.IsSelected = false;
            Assert.False(device.IsSelected);
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }

        private static Task Until(Func<bool> condition) => TimingServer.UntilAsync(() => Task.FromResult(condition()));
    }
}
