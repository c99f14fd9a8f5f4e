using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>One event of a standard event sequence (what it is, not where it is swum).</summary>
    public class DefaultEventSequenceItem
    {
        public Gender Gender { get; set; }

        /// <summary>Gender text when Gender is Custom (e.g. "JV Girls").</summary>
        public string CustomGender { get; set; }

        public int Distance { get; set; }

        public Stroke Stroke { get; set; }

        public bool IsRelay { get; set; }

        public EventRound Round { get; set; } = EventRound.Final;

        /// <summary>A new event of this kind; pool, start end, number and order are for the caller to set.</summary>
        public SwimEvent AsSwimEvent()
        {
            return new SwimEvent
            {
                Gender = Gender,
                CustomGender = CustomGender,
                Distance = Distance,
                Stroke = Stroke,
                IsRelay = IsRelay,
                Round = Round
            };
        }
    }
}
