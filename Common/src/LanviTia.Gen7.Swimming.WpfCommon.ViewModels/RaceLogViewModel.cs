using System.Collections.ObjectModel;

using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Models;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;

using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.WpfCommon.ViewModels
{
    /// <summary>The race log window's content: the parsed lines of one heat's raw timer log.</summary>
    public class RaceLogViewModel : BindableBase
    {
        private ObservableCollection<RaceLogLineItem> _logItems = new();
        private SwimHeat _swimHeat;

        public ObservableCollection<RaceLogLineItem> LogItems
        {
            get => _logItems;
            set => SetProperty(ref _logItems, value);
        }

        /// <summary>The heat the log belongs to.</summary>
        public SwimHeat SwimHeat
        {
            get => _swimHeat;
            set => SetProperty(ref _swimHeat, value);
        }
    }
}
