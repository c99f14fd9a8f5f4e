using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Extensions;
using Microsoft.Extensions.Logging.Abstractions;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>The Common library's rules as the client's screens and reports use them.</summary>
    public class CommonRulesTests
    {
        /// <summary>The scoreboard definitions dialog (003) swaps modules through ItemChanged, which must name the row's current index.</summary>
        [Fact]
        public void ScoreboardModuleSwapFollowsTheRowsAsTheListChanges()
        {
            var vm = new ScoreboardMappingsViewModel(null, NullLogger<ScoreboardMappingsViewModel>.Instance);
            Load(vm);
            var earlier = vm.Mappings.ToList();

            // Opened again: the dialog's list is cleared and refilled; the earlier rows no longer count.
            vm.SwapTrackingEnabled = false;
            Load(vm);
            earlier[0].MappedModule = 3;
            Assert.Equal(new int?[] { 1, 2, 3, 4, 5 }, vm.Mappings.Select(m => m.MappedModule));

            // Channel 2 takes module 4: channel 4 gets channel 2's module.
            vm.Mappings[1].MappedModule = 4;
            Assert.Equal(new int?[] { 1, 4, 3, 2, 5 }, vm.Mappings.Select(m => m.MappedModule));

            // Channel 1 removed (and no longer followed), the rows move up: channel 3 (now the second row) takes module 5 from channel 5.
            var removed = vm.Mappings[0];
            vm.Mappings.RemoveAt(0);
            removed.MappedModule = 3;
            vm.Mappings[1].MappedModule = 5;
            Assert.Equal(new int?[] { 4, 5, 2, 3 }, vm.Mappings.Select(m => m.MappedModule));

            // A row replaced: the old one is no longer followed, the new one is.
            var replaced = vm.Mappings[0];
            vm.Mappings[0] = new SessionSpecificScoreboardMapping { ChannelNumber = 2, MappedModule = 4, LastMapping = 4 };
            replaced.MappedModule = 5;
            vm.Mappings[0].MappedModule = 2;
            Assert.Equal(new int?[] { 2, 5, 4, 3 }, vm.Mappings.Select(m => m.MappedModule));
        }

        /// <summary>Results cut times off (never round them up) at the heat's resolution and show no leading zero fields.</summary>
        [Theory]
        [InlineData("00:00:59.876", TimingResolution.Hundredths, "59.87")]
        [InlineData("00:01:02.34", TimingResolution.Hundredths, "1:02.34")]
        [InlineData("01:02:03.4", TimingResolution.Hundredths, "1:02:03.40")]
        [InlineData("00:00:59.876", TimingResolution.Tenths, "59.8")]
        [InlineData("00:00:00.007", TimingResolution.Thousandths, "0.007")]
        public void ResultTimesAreTruncatedToTheResolution(string time, TimingResolution resolution, string text)
        {
            Assert.Equal(text, TimeSpanFormatter.TimeSpanToString(TimeSpan.Parse(time), resolution));
        }

        /// <summary>Fills the dialog as the scoreboard settings do: channels 1 to 5 on modules 1 to 5, then swap tracking on.</summary>
        private static void Load(ScoreboardMappingsViewModel vm)
        {
            vm.Mappings.Clear();
            foreach (var channel in Enumerable.Range(1, 5))
            {
                vm.Mappings.Add(new SessionSpecificScoreboardMapping { ChannelNumber = channel, MappedModule = channel, LastMapping = channel });
            }

            vm.SwapTrackingEnabled = true;
        }
    }
}
