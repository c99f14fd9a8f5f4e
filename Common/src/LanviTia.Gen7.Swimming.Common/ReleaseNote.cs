namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>One line of release notes; a header line starts a version's section.</summary>
    public class ReleaseNote
    {
        public bool IsHeader { get; set; }

        public string Note { get; set; }
    }
}
