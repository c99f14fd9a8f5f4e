using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>A session of a meet: its events and settings.</summary>
    public class Session : ModelBase
    {
        private int _sessionNumber;
        private SessionSettings _settings = new();
        private DateTime? _startTime;
        private SwimMeet _swimMeet;
        private int _swimMeetId;
        private string _tag;

        public int SwimMeetId { get => _swimMeetId; set => SetProperty(ref _swimMeetId, value); }

        public int SessionNumber
        {
            get => _sessionNumber;
            set => SetProperty(ref _sessionNumber, value, () => RaisePropertyChanged(nameof(NumberAndTag)));
        }

        public DateTime? StartTime { get => _startTime; set => SetProperty(ref _startTime, value); }

        /// <summary>Free text naming the session, e.g. "Finals".</summary>
        public string Tag { get => _tag; set => SetProperty(ref _tag, value, () => RaisePropertyChanged(nameof(NumberAndTag))); }

        /// <summary>The meet, when requested with the session (include "SwimMeet"); its Sessions are then not filled.</summary>
        public SwimMeet SwimMeet { get => _swimMeet; set => SetProperty(ref _swimMeet, value); }

        public SessionSettings Settings { get => _settings; set => SetProperty(ref _settings, value); }

        public List<SwimEvent> Events { get; set; } = new();

        /// <summary>The session number followed by its tag, e.g. "2 - Finals".</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string NumberAndTag => string.IsNullOrWhiteSpace(Tag) ? $"{SessionNumber}" : $"{SessionNumber} - {Tag}";

        /// <summary>Id of the serial course configuration this session used on a course (0 for none).</summary>
        public int GetSerialCourseConfigId(int courseId)
        {
            return Settings?.PerCourseLaneMappings.ElementAtOrDefault(courseId - 1)?.SerialCourseConfigId ?? 0;
        }
    }
}
