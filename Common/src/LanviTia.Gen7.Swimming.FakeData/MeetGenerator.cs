/*
 * Builds random teams of athletes for demo mode. Team names come from a fixed table of eight,
 * given names from the girl or boy list by gender, and family names from one shared list. GetTeams
 * numbers teams and athletes with running ids and links each athlete to its team by both object
 * and id.
 */
using LanviTia.Gen7.Swimming.Common.BaseClasses;

namespace LanviTia.Gen7.Swimming.FakeData
{
    /// <summary>Makes up teams and athletes for demo mode.</summary>
    public static class MeetGenerator
    {
        /// <summary>
        /// Teams are indexed into this table modulo its length, so when there are more teams than
        /// entries, the names repeat with a number added.
        /// </summary>
        private static readonly (string FullName, string Abbreviation)[] TeamNames =
        {
            ("Riverside Dolphins", "RVD"), ("Lakeview Sharks", "LVS"), ("Hillcrest Marlins", "HCM"), ("Bayside Barracudas", "BSB"),
            ("Northgate Otters", "NGO"), ("Westfield Stingrays", "WFS"), ("Eastwood Orcas", "EWO"), ("Southport Seals", "SPS")
        };

        private static readonly string[] GirlNames =
        {
            "Emma", "Olivia", "Ava", "Sophia", "Mia", "Isabella", "Charlotte", "Amelia", "Harper", "Evelyn",
            "Abigail", "Emily", "Ella", "Grace", "Chloe", "Lily", "Zoe", "Nora", "Hannah", "Leah"
        };

        private static readonly string[] BoyNames =
        {
            "Liam", "Noah", "Oliver", "Elijah", "James", "William", "Benjamin", "Lucas", "Henry", "Mason",
            "Ethan", "Logan", "Jacob", "Jack", "Owen", "Samuel", "Daniel", "Ryan", "Caleb", "Nathan"
        };

        private static readonly string[] FamilyNames =
        {
            "Smith", "Johnson", "Williams", "Brown", "Jones", "Garcia", "Miller", "Davis", "Rodriguez", "Martinez",
            "Wilson", "Anderson", "Taylor", "Thomas", "Moore", "Jackson", "Martin", "Lee", "Thompson", "White",
            "Harris", "Clark", "Lewis", "Walker", "Hall", "Young", "King", "Wright", "Scott", "Green"
        };

        /// <summary>The given number of teams, each with that many girls and boys with made-up names; ids count from 1.</summary>
        public static IList<Team> GetTeams(int teamCount, int girlsPerTeam, int boysPerTeam)
        {
            var random = Random.Shared;
            var teams = new List<Team>();
            // Athlete ids keep counting across teams: with 3 girls and 2 boys per team, the second
            // team's athletes are 6 to 10.
            var athleteId = 1;
            // With a teamCount of zero or less the loop never runs, and the result is an empty
            // list.
            for (var t = 0; t < teamCount; t++)
            {
                // For t = 9 with eight names, index 9 % 8 = 1 gives Lakeview Sharks, and the
                // number 9 / 8 + 1 = 2 gives "Lakeview Sharks 2" and "LVS2".
                var (fullName, abbreviation) = TeamNames[t % TeamNames.Length];
                var team = new Team
                {
                    Id = t + 1,
                    FullName = t < TeamNames.Length ? fullName : $"{fullName} {t / TeamNames.Length + 1}",
                    Abbreviation = t < TeamNames.Length ? abbreviation : $"{abbreviation}{t / TeamNames.Length + 1}"
                };
                for (var i = 0; i < girlsPerTeam + boysPerTeam; i++)
                {
                    // The first girlsPerTeam athletes of each team are girls and the rest are
                    // boys.
                    var isGirl = i < girlsPerTeam;
                    var givenNames = isGirl ? GirlNames : BoyNames;
                    team.Athletes.Add(new Athlete
                    {
                        Id = athleteId++,
                        TeamId = team.Id,
                        Team = team,
                        Gender = isGirl ? Gender.Girls : Gender.Boys,
                        GivenName = givenNames[random.Next(givenNames.Length)],
                        FamilyName = FamilyNames[random.Next(FamilyNames.Length)]
                    });
                }

                teams.Add(team);
            }

            return teams;
        }
    }
}
