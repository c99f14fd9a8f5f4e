namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>
    /// A serial course configuration as the timer keeps it: the serial segment wired along each end of a course
    /// (0: none), the course using it now, and why it cannot be used with the system as connected now.
    /// </summary>
    public record SerialCourseConfig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? AssignedCourseId { get; set; }
        public int NearEndSegmentId { get; set; }
        public int FarEndSegmentId { get; set; }
        public bool IsValidUnderCurrentConfig { get; set; }
        public List<string> MappingErrors { get; set; } = new();
    }
}
