namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The paper a report is printed or exported on.</summary>
    public enum PaperSizes
    {
        Letter,
        A4
    }
}
