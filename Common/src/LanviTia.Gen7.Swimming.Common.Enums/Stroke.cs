/*
 * Numbers event strokes 0 to 9 with Description text, which SwimEvent's description uses; Custom
 * uses CustomStroke instead, and an IndividualMedley relay reads Medley Relay.
 */
using System.ComponentModel;

namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>Stroke of an event. FR/Freestyle and Custom/CustomStroke are two names for one value.</summary>
    public enum Stroke
    {
        [Description("Freestyle")] Freestyle = 0,
        /// <summary>
        /// ToString may return either alias for 0; both carry the same Description, so SwimEvent's
        /// text is unchanged.
        /// </summary>
        [Description("Freestyle")] FR = Freestyle,
        [Description("Backstroke")] Backstroke = 1,
        [Description("Breaststroke")] Breaststroke = 2,
        [Description("Butterfly")] Butterfly = 3,
        [Description("Individual medley")] IndividualMedley = 4,
        [Description("Freestyle (all)")] FreestyleAll = 5,
        [Description("Freestyle (girls)")] FreestyleGirls = 6,
        [Description("Freestyle (boys)")] FreestyleBoys = 7,
        [Description("Diving")] Diving = 8,
        [Description("Custom")] CustomStroke = 9,
        [Description("Custom")] Custom = CustomStroke
    }
}
