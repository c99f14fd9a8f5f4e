/*
 * Holds the data for a confirmation dialog where the user picks one log file, carrying the session
 * number alongside the list; the title comes from the SelectLogFile resource.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Microsoft.Extensions.Logging;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public class ReplayLogViewModel : ConfirmationViewModelBindableBase
    {
        private ObservableCollection<string> _fileNames;
        private string _selectedFile;
        private int _sessionNumber;

        public ReplayLogViewModel(int sessionNumber, IEnumerable<string> fileNames)
        {
            Title = Common.Properties.Resources.SelectLogFile;

            // Only the file-name part of each path is kept, in the input order. SelectedFile
            // therefore holds a bare name, and whoever opens the file has to supply the directory
            // again.
            FileNames = new ObservableCollection<string>(fileNames.Select(Path.GetFileName));
            SessionNumber = sessionNumber;
        }

        public ObservableCollection<string> FileNames
        {
            get => _fileNames;
            set => SetProperty(ref _fileNames, value);
        }

        public string SelectedFile
        {
            get => _selectedFile;
            set => SetProperty(ref _selectedFile, value);
        }

        public int SessionNumber
        {
            get => _sessionNumber;
            set => SetProperty(ref _sessionNumber, value);
        }
    }
}
