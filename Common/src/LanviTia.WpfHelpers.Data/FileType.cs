namespace LanviTia.WpfHelpers.Data
{
    /// <summary>
    /// One entry of a file dialog's type list, e.g. ("PDF Files", ".pdf").
    /// </summary>
    public class FileType
    {
        public FileType(string description, string extension)
        {
            Description = description;
            Extension = extension;
        }

        public string Description { get; }

        /// <summary>The extension with its leading dot.</summary>
        public string Extension { get; }

        /// <summary>The file dialog filter entry, e.g. "PDF Files (*.pdf)|*.pdf".</summary>
        public string Filter => $"{Description} (*{Extension})|*{Extension}";
    }
}
