using System.Windows;
using LanviTia.WpfHelpers.Data;

namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Open and save file dialogs offering the given file types.</summary>
    public interface IFileDialogService
    {
        /// <summary>Asks for an existing file; the owner defaults to the main window.</summary>
        FileDialogResult ShowOpenFileDialog(Window owner = null, FileType[] types = null, FileType initialType = null);

        /// <summary>Asks where to save, proposing <paramref name="defaultFileName"/>.</summary>
        FileDialogResult ShowSaveFileDialog(Window owner, FileType[] types, FileType initialType, string defaultFileName);
    }
}
