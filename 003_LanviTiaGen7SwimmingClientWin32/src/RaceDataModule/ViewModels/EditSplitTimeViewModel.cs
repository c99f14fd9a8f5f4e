/*
 * Holds the values a split-time edit dialog works on: the lane, the split time, the time being
 * edited, the timing resolution and the timing event type. Each setter goes through SetProperty,
 * so bound views are told of every change; nothing in the class reads, checks or saves these
 * values.
 */
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels
{
    public class EditSplitTimeViewModel : ConfirmationViewModelBase, IEditSplitTimeViewModel    {
        private Lane _lane;
        private SplitTime _splitTime;
        /// <summary>
        /// Nullable, so the edited time can be left without a value.
        /// </summary>
        private TimeSpan? _timeToEdit;
        /// <summary>
        /// The resolution enum comes from the CommonData namespace, not from the Gen7 Common.Enums
        /// namespace imported above.
        /// </summary>
        private CommonData.Enums.TimingResolution _timingResolution;
        private TimingEventType _typeToEdit;

        public EditSplitTimeViewModel()
        {
            PropertyChanged += OnPropertyChanged;
        }

        public Lane Lane
        {
            get => _lane;
            set => SetProperty(ref _lane, value);
        }

        public SplitTime SplitTime
        {
            get => _splitTime;
            set => SetProperty(ref _splitTime, value);
        }

        public TimeSpan? TimeToEdit
        {
            get => _timeToEdit;
            set => SetProperty(ref _timeToEdit, value);
        }

        public CommonData.Enums.TimingResolution TimingResolution
        {
            get => _timingResolution;
            set => SetProperty(ref _timingResolution, value);
        }

        public TimingEventType TypeToEdit
        {
            get => _typeToEdit;
            set => SetProperty(ref _typeToEdit, value);
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
        }
    }
}
