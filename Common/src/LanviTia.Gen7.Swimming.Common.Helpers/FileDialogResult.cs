namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>What a file dialog returned: valid only when the user chose a file.</summary>
    public class FileDialogResult
    {
        public FileDialogResult(bool isValid, string fileName)
        {
            IsValid = isValid;
            FileName = fileName;
        }

        public bool IsValid { get; }

        public string FileName { get; }
    }
}
