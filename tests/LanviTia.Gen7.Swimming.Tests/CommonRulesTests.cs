using LanviTia.CommonData.Enums;
using LanviTia.CommonData.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Helpers;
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
        [InlineData("00:00:59.999", TimingResolution.Hundredths, "59.99")]
        [InlineData("00:00:05.05", TimingResolution.Hundredths, "5.05")]
        [InlineData("00:01:02.34", TimingResolution.Hundredths, "1:02.34")]
        [InlineData("00:10:00", TimingResolution.Hundredths, "10:00.00")]
        [InlineData("01:02:03.4", TimingResolution.Hundredths, "1:02:03.40")]
        [InlineData("00:00:59.876", TimingResolution.Tenths, "59.8")]
        [InlineData("00:00:59.8765", TimingResolution.Thousandths, "59.876")]
        [InlineData("00:00:00.007", TimingResolution.Thousandths, "0.007")]
        public void ResultTimesAreTruncatedToTheResolution(string time, TimingResolution resolution, string text)
        {
            Assert.Equal(text, TimeSpanFormatter.TimeSpanToString(TimeSpan.Parse(time), resolution));
        }

        /// <summary>The race summary report's rows (RaceDataViewModel prints them from the heat).</summary>
        [Fact]
        public void RaceSummaryRowsShowTheSwimmingLanesWithTheirResults()
        {
            var heat = new SwimHeat { HeatNumber = 2, RaceNumber = 17, TimingResolution = TimingResolution.Hundredths, FirstLane = FirstLane.One };
            var winner = new Lane(3) { IsActive = true, Place = 1, OfficialFinishTime = TimeSpan.FromSeconds(59.876), BackupATime = TimeSpan.FromSeconds(59.91) };
            winner.SplitTimes.AddRange(new[]
            {
                new SplitTime { Length = 2, PadTime = TimeSpan.FromSeconds(59.876) },
                new SplitTime { Length = 1, PadTime = TimeSpan.FromSeconds(28.999) },
                new SplitTime { Length = 1, PadTime = TimeSpan.FromSeconds(27), DisregardThisSplit = true },
                new SplitTime { Length = int.MaxValue, PadTime = TimeSpan.FromSeconds(65) }
            });
            heat.Lanes.AddRange(new[]
            {
                new Lane(2) { IsActive = true, Place = 1, OfficialFinishTime = TimeSpan.FromSeconds(58), PlaceAdjustments = PlaceAdjustmentFlags.Disqualify },
                winner,
                new Lane(1) { IsActive = true, PlaceAdjustments = PlaceAdjustmentFlags.NoShow },
                new Lane(4) { IsActive = true, IsTurnedOff = true },
                new Lane(5)
            });

            var rows = heat.GetRaceSummaryData();

            // Lanes in order, turned-off and unused lanes left out, numbered from 0 (FirstLane.One).
            Assert.Equal(new[] { 0, 1, 2 }, rows.Select(r => r.LaneNumber));
            Assert.Equal(new[] { "NS", "DQ", "1" }, rows.Select(r => r.Place));
            Assert.Equal(("59.87", "28.99 59.87", "59.91"), (rows[2].FinalTime, rows[2].Splits, rows[2].BackupTimes));
            Assert.Equal(string.Empty, rows[0].FinalTime);
        }

        /// <summary>The shell's status shows the course by its short name (the alias names included) and the scoreboard protocol by its description.</summary>
        [Fact]
        public void ShellStatusTextsAreCourseShortNamesAndProtocolDescriptions()
        {
            var enumToString = new EnumToString();
            Assert.Equal(new[] { "LCM", "SCY", "SCM" },
                new[] { AvailableCourse.FINA, AvailableCourse.USAS, AvailableCourse.NCSA }.Select(c => enumToString.GetString(c, true)));
            Assert.Equal("Long course meters", enumToString.GetString(AvailableCourse.FINA, false));
            Assert.Equal("Gen7 Standard", new EnumDisplayer(typeof(ScoreboardOutputProtocol)).Convert(ScoreboardOutputProtocol.BlueSquare, null, null, null));
        }

        /// <summary>The event dialog (003) offers each gender, swimming stroke and round once, though several have two names.</summary>
        [Fact]
        public void EventDialogOffersEachValueOnce()
        {
            var vm = new SetEventPropertiesViewModel(null);
            Assert.Equal(new[] { Gender.Mixed, Gender.Women, Gender.Men, Gender.Girls, Gender.Boys, Gender.Custom, Gender.All }, vm.Genders);
            Assert.Equal(new[]
            {
                Stroke.Freestyle, Stroke.Backstroke, Stroke.Breaststroke, Stroke.Butterfly, Stroke.IndividualMedley, Stroke.FreestyleAll,
                Stroke.FreestyleGirls, Stroke.FreestyleBoys, Stroke.Custom
            }, vm.Strokes);
            Assert.Equal(new[] { EventRound.Prelims, EventRound.Semis, EventRound.Finals, EventRound.SwimOff, EventRound.TimeTrial, EventRound.Custom },
                vm.Rounds);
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
