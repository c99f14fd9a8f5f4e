namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>The start list of one heat as sent by the meet-management program.</summary>
    public class StartList
    {
        public int EventNumber { get; set; }

        public int HeatNumber { get; set; }

        public List<StartListEntry> Entries { get; set; } = new();
    }

    /// <summary>The swimmer or relay in one lane of a heat.</summary>
    public class StartListEntry
    {
        public int LaneNumber { get; set; }

        public string Name { get; set; }

        public string Team { get; set; }
    }
}
