namespace LanviTia.Gen7.Swimming.Common.BaseClasses
{
    /// <summary>A team of a meet and its athletes.</summary>
    public class Team : ModelBase
    {
        private string _abbreviation;
        private string _fullName;

        public int SwimMeetId { get; set; }

        public string FullName { get => _fullName; set => SetProperty(ref _fullName, value); }

        public string Abbreviation { get => _abbreviation; set => SetProperty(ref _abbreviation, value); }

        /// <summary>
        /// Starts as an empty list, so it is never null unless set to null. Neither this nor
        /// SwimMeetId raises PropertyChanged.
        /// </summary>
        public List<Athlete> Athletes { get; set; } = new();
    }
}
