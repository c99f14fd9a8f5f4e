using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Settings;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// What the settings pages load from and save into: the timer's settings and the current
    /// session's settings, plus what the pages report back while saving.
    /// </summary>
    public class SaveSettingsPackage
    {
        public SwimmingSettings SwimmingSettings { get; set; }

        public SessionSettings SessionSpecificSettings { get; set; }

        /// <summary>Only fill in the values to store as defaults; save nothing else.</summary>
        public bool JustGatherDefaults { get; set; }

        /// <summary>A start end setting changed, so the user is asked whether to apply it to the events.</summary>
        public bool OfferToUpdateStartEnd { get; set; }

        /// <summary>The session's event sequence to send to the timer; null when it is not to be saved.</summary>
        public IList<SwimEvent> EventsToSave { get; set; }

        /// <summary>The session the events belong to.</summary>
        public int SessionIdToSave { get; set; }

        /// <summary>The current meet (its scoring) to send to the timer; null when it is not to be saved.</summary>
        public SwimMeet SwimMeetToSave { get; set; }
    }
}
