using System.Reflection;
using System.Runtime.CompilerServices;
using AutoMapper;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Profiles;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>A timer on a serial backplane with a serial configuration file (Gen7Server's Timer settings), as the client's new session uses it.</summary>
    public class SerialTimerTests
    {
        [Fact]
        public async Task ANewSessionKeepsTheChosenCourseMappingAsTheCoursesCurrentConfiguration()
        {
            await using var server = await TimingServer.StartAsync(null, "--Timer:BackplaneType=Serial",
                $"--Timer:SerialConfigFile={Path.Combine(AppContext.BaseDirectory, "Data", "SerialConfig.json")}");
            var container = await server.ClientContainerAsync(new EventAggregator());
            var manager = container.Resolve<ITimerClientManager>();
            var timer = manager.GetCurrentConnection<ISwimmingTimerClient>();
            Assert.Equal(BackplaneType.Serial, timer.ServerInfo.BackplaneType);
            var race = container.Resolve<ClientRaceController>();
            await race.SetCourseAsync(1);
            await timer.UpdateSwimMeetAsync(new UpdateSwimMeetInfo(1, new SwimMeet { Title = "Serial" }));
            var meetId = (await timer.GetAllSwimMeetsAsync()).Single().Id;

            // The session step's choice among the file's configurations, mapped as the step maps them (its property changes need WPF).
            var mapper = new MapperConfiguration(c => c.AddProfile<CourseMappingProfile>()).CreateMapper();
            var chosen = mapper.Map<CourseMapping>((await timer.GetAllSerialCourseConfigsAsync()).Single(c => c.Name == "Dive pool"));

            // Created by the race screen's own method (its constructor needs WPF's input types), then made the course's session.
            var screen = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            typeof(MainViewModel).GetField("_timerClientManager", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(screen, manager);
            var create = typeof(MainViewModel).GetMethod("CreateSessionAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
            await race.ChangeSessionAsync(await (Task<int>)create.Invoke(screen, new object[] { meetId, new NewSessionData(chosen) })!);

            Assert.Equal(chosen.Id, await timer.GetCurrentSerialCourseConfigAsync(new GetCurrentCourseSerialCourseConfigInfo(1)));
        }

        /// <summary>What the session step hands over: session 1 with the chosen course mapping.</summary>
        private sealed record NewSessionData(CourseMapping SelectedCourseMapping, int? SessionNumber = 1, DateTime? SessionStartDateTime = null,
            string SessionTag = null, AvailableCourse? SelectedLengthAndUnit = null, bool IsAddingDefaultEvents = false,
            IEnumerable<DefaultEventSequenceItem> DefaultEventSequenceItems = null) : INewSessionData;
    }
}
