namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>Which of a four-answer question's answers was chosen.</summary>
    public enum QuadAnswer
    {
        Option1,
        Option2,
        Option3,
        Option4
    }
}
