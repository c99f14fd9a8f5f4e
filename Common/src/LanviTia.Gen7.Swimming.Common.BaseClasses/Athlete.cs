namespace LanviTia.Gen7.Swimming.Common.BaseClasses
{
    /// <summary>A swimmer of a team.</summary>
    public class Athlete : ModelBase
    {
        private string _familyName;
        private Gender _gender;
        private string _givenName;
        private int _teamId;

        public int TeamId { get => _teamId; set => SetProperty(ref _teamId, value); }

        public string FamilyName { get => _familyName; set => SetProperty(ref _familyName, value, () => RaisePropertyChanged(nameof(FormattedName))); }

        public string GivenName { get => _givenName; set => SetProperty(ref _givenName, value, () => RaisePropertyChanged(nameof(FormattedName))); }

        public Gender Gender { get => _gender; set => SetProperty(ref _gender, value); }

        /// <summary>The team, set by whoever loads the athlete with it.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Team Team { get; set; }

        /// <summary>"Family, Given", or the family name alone when there is no given name.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string FormattedName => string.IsNullOrWhiteSpace(GivenName) ? FamilyName : $"{FamilyName}, {GivenName}";
    }
}
