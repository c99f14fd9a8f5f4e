namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    public static class StringExtensions
    {
        /// <summary>The text with every character that a file name cannot hold replaced by '_'.</summary>
        public static string MakeValidFileName(this string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToHashSet();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        }
    }
}
