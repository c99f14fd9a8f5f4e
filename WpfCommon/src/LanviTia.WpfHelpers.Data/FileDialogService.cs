using System.Windows;
using LanviTia.Gen7.Swimming.Common.Helpers;
using Microsoft.Win32;

namespace LanviTia.WpfHelpers.Data
{
    /// <summary>
    /// The system's open and save file dialogs, filtered to the given file types with the initial type selected.
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
        public FileDialogResult ShowOpenFileDialog(Window owner = null, FileType[] types = null, FileType initialType = null) =>
            Show(new OpenFileDialog { CheckFileExists = true }, owner, types, initialType);

        public FileDialogResult ShowSaveFileDialog(Window owner, FileType[] types, FileType initialType, string defaultFileName) =>
            Show(new SaveFileDialog { FileName = defaultFileName ?? string.Empty, OverwritePrompt = true }, owner, types, initialType);

        private static FileDialogResult Show(FileDialog dialog, Window owner, FileType[] types, FileType initialType)
        {
            if (types is { Length: > 0 })
            {
                dialog.Filter = string.Join("|", types.Select(t => t.Filter));
                // FilterIndex counts from 1.
                dialog.FilterIndex = Math.Max(0, Array.IndexOf(types, initialType)) + 1;
                dialog.DefaultExt = (initialType ?? types[0]).Extension;
            }

            var parent = owner ?? Application.Current?.MainWindow;
            var ok = parent != null ? dialog.ShowDialog(parent) : dialog.ShowDialog();
            return new FileDialogResult(ok == true, ok == true ? dialog.FileName : null);
        }
    }
}
