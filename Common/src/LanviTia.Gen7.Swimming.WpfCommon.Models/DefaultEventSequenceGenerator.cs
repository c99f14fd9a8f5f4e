/*
 * Builds the fixed default event sequences a new session can start from. Ind and Relay turn each
 * event into a (distance, stroke, relay) tuple, and Pairs expands each tuple into two
 * DefaultEventSequenceItem entries, one for each gender, keeping the events in their listed order.
 * The high-school sequence lists 12 events and so yields 24 items; the college sequence lists 15
 * and yields 30.
 */
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;

namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>The standard event sequences a session can start from.</summary>
    public static class DefaultEventSequenceGenerator
    {
        /// <summary>
        /// Each call builds a new list with new DefaultEventSequence objects.
        /// </summary>
        public static List<DefaultEventSequence> GetDefaultEventSequences()
        {
            return
            [
                new DefaultEventSequence("High School Dual Meet", Pairs(Gender.Girls, Gender.Boys,
                    Relay(200, Stroke.IndividualMedley), Ind(200, Stroke.Freestyle), Ind(200, Stroke.IndividualMedley),
                    Ind(50, Stroke.Freestyle), Ind(1, Stroke.Diving), Ind(100, Stroke.Butterfly),
                    Ind(100, Stroke.Freestyle), Ind(500, Stroke.Freestyle), Relay(200, Stroke.Freestyle),
                    Ind(100, Stroke.Backstroke), Ind(100, Stroke.Breaststroke), Relay(400, Stroke.Freestyle))),
                new DefaultEventSequence("College Dual Meet", Pairs(Gender.Women, Gender.Men,
                    Relay(200, Stroke.IndividualMedley), Ind(1000, Stroke.Freestyle), Ind(200, Stroke.Freestyle),
                    Ind(100, Stroke.Backstroke), Ind(100, Stroke.Breaststroke), Ind(200, Stroke.Butterfly),
                    Ind(50, Stroke.Freestyle), Ind(1, Stroke.Diving), Ind(100, Stroke.Freestyle),
                    Ind(200, Stroke.Backstroke), Ind(200, Stroke.Breaststroke), Ind(500, Stroke.Freestyle),
                    Ind(100, Stroke.Butterfly), Ind(200, Stroke.IndividualMedley), Relay(200, Stroke.Freestyle)))
            ];
        }

        // Each event is swum by the first gender, then by the second.
        private static IEnumerable<DefaultEventSequenceItem> Pairs(Gender first, Gender second,
                                                                   params (int Distance, Stroke Stroke, bool IsRelay)[] events)
        {
            // Pairs is an iterator, so it makes items only when enumerated, and each enumeration
            // yields fresh item objects.
            foreach (var (distance, stroke, isRelay) in events)
            {
                // Gender is the inner loop, so both genders swim an event before the next one
                // starts: Girls 200 IM relay, Boys 200 IM relay, Girls 200 free, and so on.
                foreach (var gender in new[] { first, second })
                {
                    yield return new DefaultEventSequenceItem
                    {
                        Gender = gender, Distance = distance, Stroke = stroke, IsRelay = isRelay
                    };
                }
            }
        }

        // Diving events use distance 1 (the one-metre board).
        private static (int, Stroke, bool) Ind(int distance, Stroke stroke) => (distance, stroke, false);

        /// <summary>
        /// Relay differs from Ind only in setting IsRelay to true.
        /// </summary>
        private static (int, Stroke, bool) Relay(int distance, Stroke stroke) => (distance, stroke, true);
    }
}
