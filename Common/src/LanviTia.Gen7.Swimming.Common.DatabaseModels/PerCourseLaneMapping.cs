using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>The lane set-up of one course of a session (item courseId - 1 of SessionSettings.PerCourseLaneMappings).</summary>
    public class PerCourseLaneMapping : ModelBase
    {
        private string _farEndAdvancedLaneMappingString;
        private LaneMapping _farEndLaneMapping;
        private int _lanesInPool = 8;
        private string _nearEndAdvancedLaneMappingString;
        private LaneMapping _nearEndLaneMapping;
        private int _serialCourseConfigId;

        public int CourseId { get; set; }

        public int LanesInPool { get => _lanesInPool; set => SetProperty(ref _lanesInPool, value); }

        public LaneMapping NearEndLaneMapping { get => _nearEndLaneMapping; set => SetProperty(ref _nearEndLaneMapping, value); }

        public LaneMapping FarEndLaneMapping { get => _farEndLaneMapping; set => SetProperty(ref _farEndLaneMapping, value); }

        /// <summary>Advanced near-end mapping in the form "1=1,2=2,3=" (touchpad lane = shown lane, empty for unused).</summary>
        public string NearEndAdvancedLaneMappingString { get => _nearEndAdvancedLaneMappingString; set => SetProperty(ref _nearEndAdvancedLaneMappingString, value); }

        public string FarEndAdvancedLaneMappingString { get => _farEndAdvancedLaneMappingString; set => SetProperty(ref _farEndAdvancedLaneMappingString, value); }

        /// <summary>Id of the serial course configuration the course used for this session (0 for none).</summary>
        public int SerialCourseConfigId { get => _serialCourseConfigId; set => SetProperty(ref _serialCourseConfigId, value); }
    }
}
