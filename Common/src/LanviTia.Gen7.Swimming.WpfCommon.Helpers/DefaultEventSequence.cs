using System.ComponentModel;
using System.Reflection;
using LanviTia.Gen7.Swimming.Common;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>A named standard order of events, e.g. a high-school dual meet.</summary>
    public class DefaultEventSequence
    {
        public DefaultEventSequence(string name, IEnumerable<DefaultEventSequenceItem> sequenceItems)
        {
            Name = name;
            SequenceItems = sequenceItems.ToList();
        }

        public string Name { get; }

        public IReadOnlyList<DefaultEventSequenceItem> SequenceItems { get; }

        /// <summary>
        /// The sequence with each event followed by its junior-varsity event: the same event for
        /// the custom gender "JV " and the gender's name (e.g. "JV Girls").
        /// </summary>
        public IEnumerable<DefaultEventSequenceItem> GetSequenceWithJvEvents()
        {
            foreach (var item in SequenceItems)
            {
                yield return item;
                yield return new DefaultEventSequenceItem
                {
                    Gender = Gender.Custom,
                    CustomGender = "JV " + (item.Gender == Gender.Custom ? item.CustomGender : Describe(item.Gender)),
                    Distance = item.Distance,
                    Stroke = item.Stroke,
                    IsRelay = item.IsRelay,
                    Round = item.Round
                };
            }
        }

        public override string ToString() => Name;

        private static string Describe(Gender gender)
        {
            var name = gender.ToString();
            return typeof(Gender).GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
