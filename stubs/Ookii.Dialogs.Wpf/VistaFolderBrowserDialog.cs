// Replacement for the unserved Ookii.Dialogs.Wpf library: a folder browser that hands on to Microsoft.Win32.OpenFolderDialog.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        /// <summary>The folder the dialog opens in; after OK, the folder chosen.</summary>
        public string SelectedPath { get; set; }

        /// <summary>Whether more than one folder may be chosen (SelectedPath then holds the first).</summary>
        public bool Multiselect { get; set; }

        /// <summary>The folder dialog always lets the user make a new folder; kept for the callers.</summary>
        public bool ShowNewFolderButton { get; set; } = true;

        /// <summary>True when the user chose a folder, false when cancelled.</summary>
        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog { Multiselect = Multiselect };
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                dialog.InitialDirectory = SelectedPath;
            }

            var result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }

            return result;
        }
    }
}
