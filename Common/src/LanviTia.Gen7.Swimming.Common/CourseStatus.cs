namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The state of one course (pool) of the timer.</summary>
    public class CourseStatus
    {
        public int CourseId { get; set; }

        /// <summary>A timing console already works on this course.</summary>
        public bool IsActive { get; set; }

        /// <summary>The course's timing hardware is connected.</summary>
        public bool IsConnected { get; set; }

        public override string ToString() => $"Course {CourseId}";
    }
}
