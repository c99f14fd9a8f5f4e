/*
 * Checks FindFeature on sequences of licensed features: a feature counts only while its expiry
 * lies in the future, a name matches when it contains the requested text ignoring case, and of
 * several matches the one with the latest expiry is returned.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.Tests
{
    /// <summary>The client's licence rules (003).</summary>
    public class LicensingTests
    {
        [Theory]
        [InlineData(-1, false)]
        [InlineData(1, true)]
        [InlineData(null, false)] // no expiry: counts as not valid (a licence without its Base entry)
        public void FindFeatureTakesOnlyAFeatureThatHasNotExpired(int? daysLeft, bool found)
        {
            var features = new[] { Feature("G7SW Feature SCBD_OUTPUT_OMEGA", daysLeft) };
            // The stored name "G7SW Feature SCBD_OUTPUT_OMEGA" contains the request, so only the
            // expiry decides whether it is found.
            Assert.Equal(found, features.FindFeature("SCBD_OUTPUT_OMEGA") != null);
        }

        [Fact]
        public void FindFeatureTakesTheLatestExpiryOfTheNamesContainingTheRequestIgnoringCase()
        {
            var features = new[] { Feature("SCBD_OUTPUT_OMEGA", 10), Feature("SCBD_OUTPUT_OMEGA_X", 30), Feature("SCBD_OUTPUT_DAK_RTD", 60) };
            // "SCBD_OUTPUT_OMEGA" (10 days) and "SCBD_OUTPUT_OMEGA_X" (30 days) both contain the
            // lower-case request; the 30-day one wins. "SCBD_OUTPUT_DAK_RTD" does not match.
            Assert.Equal("SCBD_OUTPUT_OMEGA_X", features.FindFeature("scbd_output_omega").Name);
            Assert.Null(features.FindFeature("SCBD_OUTPUT_LEGACY485"));
            Assert.Null(((IEnumerable<LicensedFeature>)null).FindFeature("SCBD_OUTPUT_OMEGA"));
        }

        /// <summary>
        /// Expiry is set relative to the current time; a null daysLeft leaves it without an expiry.
        /// </summary>
        private static LicensedFeature Feature(string name, int? daysLeft) =>
            new() { Name = name, Expiration = daysLeft == null ? null : DateTimeOffset.Now.AddDays(daysLeft.Value) };
    }
}
