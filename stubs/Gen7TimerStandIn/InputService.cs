// Stand-in for the timer's hardware side: the lanes' timing inputs as the input diagnostics read them (streams, detection, speed lights).
using System.Text;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using Microsoft.AspNetCore.SignalR;

namespace LanviTia.Gen7.Swimming.TimerStandIn
{
    /// <summary>
    /// The inputs of each lane end of a course's configured lanes: every input is plugged in and reads open, or closed
    /// while the simulator holds it pressed. While a course's streams run, its readings are pushed at the stream rate.
    /// </summary>
    public sealed class InputService : IDisposable
    {
        private const byte OpenValue = 200;
        private const byte ClosedValue = 70;

        /// <summary>The inputs of a lane end, in the order the diagnostics show them.</summary>
        private static readonly TimingEventType[] Inputs =
            { TimingEventType.Start, TimingEventType.Pad, TimingEventType.ButtonA, TimingEventType.ButtonB, TimingEventType.ButtonC, TimingEventType.Relay };

        private readonly HashSet<(int Course, int Lane, TimingEventEnd End, TimingEventType Input)> _held = new();
        private readonly IHubContext<TimerHub> _hub;
        private readonly RaceService _race;
        private readonly TimerStore _store;
        private readonly Dictionary<int, Timer> _streams = new();

        public InputService(TimerStore store, RaceService race, IHubContext<TimerHub> hub)
        {
            _store = store;
            _race = race;
            _hub = hub;
        }

        /// <summary>A simulated input pressed (sensor state set) or released.</summary>
        public void Press(SimulatorInjectEventInfo info)
        {
            var input = info.EventType switch
            {
                TimingEventType.Lane => TimingEventType.Pad,
                TimingEventType.BackupA => TimingEventType.ButtonA,
                TimingEventType.BackupB => TimingEventType.ButtonB,
                TimingEventType.BackupC => TimingEventType.ButtonC,
                _ => info.EventType
            };
            var key = (info.CourseId, info.LaneNumber, info.End, input);
            lock (_store.Sync)
            {
                _ = info.SensorState ? _held.Add(key) : _held.Remove(key);
            }
        }

        /// <summary>Pushes the course's readings StreamRate times a second until the streams stop.</summary>
        public void StartStreams(StartAdcStreamsInfo info)
        {
            var period = 1000 / Math.Max(1, info.StreamRate);
            lock (_store.Sync)
            {
                _streams.Remove(info.CourseId, out var running);
                running?.Dispose();
                _streams[info.CourseId] = new Timer(_ => _ = _hub.Clients.All.SendAsync(nameof(AdcStreamValuesEvent),
                    new AdcStreamValuesEventInfo(info.CourseId, Readings(info.CourseId))), null, 0, period);
            }
        }

        public void StopStreams(int courseId)
        {
            lock (_store.Sync)
            {
                _streams.Remove(courseId, out var running);
                running?.Dispose();
            }
        }

        /// <summary>What the step response finds: each input of each configured lane end is plugged in.</summary>
        public List<LaneInputDetectionStatus> DetectLanes(int courseId) => Enumerable.Range(1, Lanes(courseId))
            .SelectMany(lane => new[] { TimingEventEnd.NearEnd, TimingEventEnd.FarEnd }.Select(end => new LaneInputDetectionStatus
            {
                LaneNumber = lane, End = end, DetectedPadInputType = TimingEventType.Pad, DetectedButtonAInputType = TimingEventType.ButtonA,
                DetectedButtonBInputType = TimingEventType.ButtonB, DetectedButtonCInputType = TimingEventType.ButtonC,
                DetectedRelayInputType = TimingEventType.Relay, DetectedStartInputType = TimingEventType.Start
            }))
            .ToList();

        /// <summary>The segment's speed lights all light: its lanes in the serial configuration file are good.</summary>
        public FlashSpeedlightSegmentResult FlashSegment(byte segmentId)
        {
            var courses = SerialCourses();
            var segments = courses.Where(c => c.NearEndSegmentId == segmentId).Select(c => c.NearEndSegment)
                .Concat(courses.Where(c => c.FarEndSegmentId == segmentId).Select(c => c.FarEndSegment));
            return new FlashSpeedlightSegmentResult
            {
                GoodLanes = segments.Where(s => s?.LaneMappings != null).SelectMany(s => s.LaneMappings).Select(m => m.LaneNumber).Distinct().Order().ToList()
            };
        }

        /// <summary>The course configurations of the serial configuration file, read from its first '{' (none without a file).</summary>
        public List<CourseMapping> SerialCourses()
        {
            string text;
            lock (_store.Sync)
            {
                text = Encoding.UTF8.GetString(_store.SerialConfigFile ?? Array.Empty<byte>());
            }

            var start = text.IndexOf('{');
            return (start < 0 ? null : SerialSystemNodeConfiguration.Deserialize(text[start..]))?.Courses ?? new();
        }

        public void Dispose()
        {
            lock (_store.Sync)
            {
                _streams.Values.ToList().ForEach(t => t.Dispose());
                _streams.Clear();
            }
        }

        /// <summary>The lanes of the course in its session's settings (the timer's default without a session).</summary>
        private int Lanes(int courseId)
        {
            lock (_store.Sync)
            {
                return _race.CurrentSession(courseId)?.Settings.PerCourseLaneMappings.ElementAtOrDefault(courseId - 1)?.LanesInPool
                       ?? _store.Settings.DefaultLanesInPool;
            }
        }

        /// <summary>One reading per input of each configured lane end; the lane byte has bit 7 set for the far end.</summary>
        private List<AdcChangedEventInfo> Readings(int courseId)
        {
            lock (_store.Sync)
            {
                return (from lane in Enumerable.Range(1, Lanes(courseId))
                        from end in new[] { TimingEventEnd.NearEnd, TimingEventEnd.FarEnd }
                        from input in Inputs
                        let pressed = _held.Contains((courseId, lane, end, input))
                        select new AdcChangedEventInfo(courseId, (byte)(lane | (end == TimingEventEnd.FarEnd ? 128 : 0)), input,
                            pressed ? ClosedValue : OpenValue, pressed ? InputState.ContactClosed : InputState.ContactOpen, 0)).ToList();
            }
        }
    }
}
