using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// A serial course configuration: which serial segment is wired along each end of a course,
    /// and whether it can be used with the system as it is connected now.
    /// </summary>
    public class CourseMapping : ModelBase
    {
        private int? _assignedCourseId;
        private Gen7SerialSegment _farEndSegment;
        private int _farEndSegmentId;
        private bool _isValidUnderCurrentConfig;
        private Gen7SerialSegment _nearEndSegment;
        private int _nearEndSegmentId;

        public string Name { get; set; }

        /// <summary>The course that uses this configuration now (null: none).</summary>
        public int? AssignedCourseId { get => _assignedCourseId; set => SetProperty(ref _assignedCourseId, value); }

        public int NearEndSegmentId { get => _nearEndSegmentId; set => SetProperty(ref _nearEndSegmentId, value); }

        public int FarEndSegmentId { get => _farEndSegmentId; set => SetProperty(ref _farEndSegmentId, value); }

        public Gen7SerialSegment NearEndSegment
        {
            get => _nearEndSegment;
            set => SetProperty(ref _nearEndSegment, value, () => RaisePropertyChanged(nameof(LaneCount)));
        }

        public Gen7SerialSegment FarEndSegment
        {
            get => _farEndSegment;
            set => SetProperty(ref _farEndSegment, value, () => RaisePropertyChanged(nameof(LaneCount)));
        }

        /// <summary>The number of lanes the segments serve: the highest lane number wired at either end.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int LaneCount => new[] { NearEndSegment, FarEndSegment }
            .Where(s => s?.LaneMappings != null)
            .SelectMany(s => s.LaneMappings)
            .Select(m => m.LaneNumber)
            .DefaultIfEmpty(0)
            .Max();

        public bool IsValidUnderCurrentConfig
        {
            get => _isValidUnderCurrentConfig;
            set => SetProperty(ref _isValidUnderCurrentConfig, value);
        }

        /// <summary>Why the configuration cannot be used now, one reason per item.</summary>
        public List<string> MappingErrors { get; set; } = new();

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string MappingErrorsString => string.Join(Environment.NewLine, MappingErrors ?? new List<string>());

        public override string ToString() => string.IsNullOrWhiteSpace(Name) ? $"Configuration {Id}" : Name;
    }
}
