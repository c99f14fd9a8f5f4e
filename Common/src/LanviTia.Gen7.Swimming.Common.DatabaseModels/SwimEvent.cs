using System.ComponentModel;
using System.Reflection;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>An event of a session (e.g. "Girls 100 Yard Freestyle"), with its place in the sequence and its heats.</summary>
    public class SwimEvent : ModelBase
    {
        private string _customGender;
        private string _customRound;
        private string _customStroke;
        private int _distance;
        private int _eventNumber;
        private Gender _gender;
        private bool _isRelay;
        private int? _lowerAge;
        private int _order;
        private int _poolLength;
        private PoolUnit _poolUnit;
        private RaceOptions _raceOptions;
        private EventRound _round;
        private int _sessionId;
        private TimingEventEnd _startEnd;
        private Stroke _stroke;
        private int? _upperAge;

        public int SessionId { get => _sessionId; set => SetProperty(ref _sessionId, value); }

        public int EventNumber { get => _eventNumber; set => SetProperty(ref _eventNumber, value, DescriptionChanged); }

        /// <summary>Position in the session's event sequence (1 = first).</summary>
        public int Order { get => _order; set => SetProperty(ref _order, value); }

        public int Distance { get => _distance; set => SetProperty(ref _distance, value, LengthsChanged); }

        public int PoolLength { get => _poolLength; set => SetProperty(ref _poolLength, value, LengthsChanged); }

        public PoolUnit PoolUnit { get => _poolUnit; set => SetProperty(ref _poolUnit, value, DescriptionChanged); }

        public Gender Gender { get => _gender; set => SetProperty(ref _gender, value, DescriptionChanged); }

        /// <summary>Gender text used when Gender is Custom.</summary>
        public string CustomGender { get => _customGender; set => SetProperty(ref _customGender, value, DescriptionChanged); }

        public Stroke Stroke { get => _stroke; set => SetProperty(ref _stroke, value, DescriptionChanged); }

        /// <summary>Stroke text used when Stroke is Custom.</summary>
        public string CustomStroke { get => _customStroke; set => SetProperty(ref _customStroke, value, DescriptionChanged); }

        public EventRound Round { get => _round; set => SetProperty(ref _round, value, DescriptionChanged); }

        /// <summary>Round text used when Round is Custom.</summary>
        public string CustomRound { get => _customRound; set => SetProperty(ref _customRound, value, DescriptionChanged); }

        /// <summary>Lowest age of the event (null: no lower limit).</summary>
        public int? LowerAge { get => _lowerAge; set => SetProperty(ref _lowerAge, value, DescriptionChanged); }

        /// <summary>Highest age of the event (null: no upper limit).</summary>
        public int? UpperAge { get => _upperAge; set => SetProperty(ref _upperAge, value, DescriptionChanged); }

        public bool IsRelay { get => _isRelay; set => SetProperty(ref _isRelay, value, DescriptionChanged); }

        /// <summary>The end the race starts from.</summary>
        public TimingEventEnd StartEnd { get => _startEnd; set => SetProperty(ref _startEnd, value); }

        public RaceOptions RaceOptions { get => _raceOptions; set => SetProperty(ref _raceOptions, value); }

        public List<RecordTime> RecordTimes { get; set; } = new();

        public List<SwimHeat> Heats { get; set; } = new();

        /// <summary>The session, set by the client after loading.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public Session Session { get; set; }

        /// <summary>Whether the race has an even number of lengths (and so finishes at its start end).</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool EvenLengthCount => PoolLength <= 0 || Distance / PoolLength % 2 == 0;

        /// <summary>E.g. "Girls 11-12 100 Yard Freestyle Prelims".</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string EventDescriptionAndRound
        {
            get
            {
                var gender = Gender == Gender.Custom ? CustomGender : Describe(Gender);
                var ages = (LowerAge, UpperAge) switch
                {
                    ({ } low, { } high) => $"{low}-{high}",
                    (null, { } high) => $"{high} & Under",
                    ({ } low, null) => $"{low} & Over",
                    _ => null
                };
                var stroke = Stroke == Stroke.Custom ? CustomStroke : Describe(Stroke);
                if (IsRelay)
                {
                    stroke = Stroke == Stroke.IndividualMedley ? "Medley Relay" : $"{stroke} Relay";
                }

                var unit = PoolUnit == PoolUnit.Yards ? "Yard" : "Meter";
                var round = Round == EventRound.Custom ? CustomRound : Describe(Round);
                return string.Join(" ", new[] { gender, ages, $"{Distance} {unit}", stroke, round }.Where(p => !string.IsNullOrWhiteSpace(p)));
            }
        }

        /// <summary>The event number followed by the description, e.g. "#3 Girls 100 Yard Freestyle Prelims".</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string NumberDescriptionAndRound => $"#{EventNumber} {EventDescriptionAndRound}";

        /// <summary>
        /// The event's race options with far-end splits set as the session's far-end defaults give
        /// them: on when the defaults request splits, the event is not longer than the distance
        /// limit (0: no limit) and, for a relay, relays are included.
        /// </summary>
        public static RaceOptions FarEndSplitOn(SwimEvent swimEvent, SessionSettings settings)
        {
            var on = settings.DefaultFarEndOptions.HasFlag(RaceOptions.RequestSplits)
                     && (settings.DefaultFarEndMaxRaceDistance == 0 || swimEvent.Distance <= settings.DefaultFarEndMaxRaceDistance)
                     && (!swimEvent.IsRelay || settings.DefaultFarEndRelay);
            return on ? swimEvent.RaceOptions | RaceOptions.RequestSplits : swimEvent.RaceOptions & ~RaceOptions.RequestSplits;
        }

        private static string Describe(Enum value)
        {
            var name = value.ToString();
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        private void LengthsChanged()
        {
            RaisePropertyChanged(nameof(EvenLengthCount));
            DescriptionChanged();
        }

        private void DescriptionChanged()
        {
            RaisePropertyChanged(nameof(EventDescriptionAndRound));
            RaisePropertyChanged(nameof(NumberDescriptionAndRound));
        }
    }
}
