/*
 * Backs a dialog that edits the list of record times for one swim event, either as records or,
 * when IsEditingTags is set, as record tags. Records are added and removed through the two
 * commands, and both keep a record flagged for the scoreboard. The first record added to an empty
 * list gets the flag, and deleting the flagged record moves the flag to the first record left. The
 * title is set once in the constructor and rebuilt by the class's own PropertyChanged handler
 * whenever SwimEvent changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class EditRecordTimesViewModel : ConfirmationViewModelBase, IDialogViewModelBase
    {
        #region Fields

        private DelegateCommand _addRecordTimeCommand;
        private DelegateCommand<RecordTime> _deleteRecordTimeCommand;
        private bool _isEditingTags;
        private ObservableCollection<RecordTime> _recordTimes;
        private RecordTime _selectedRecordTime;
        private SwimEvent _swimEvent;
        private TimingResolution _timingResolution;

        #endregion Fields
        #region Constructors

        public EditRecordTimesViewModel(TimingResolution timingResolution, bool isEditingTags)
        {
            IsEditingTags = isEditingTags;
            // SwimEvent is not known yet here, so the event name is left out; OnPropertyChanged
            // adds it once SwimEvent is assigned.
            Title = isEditingTags ? Resources.EditRecordTags : $"{Resources.Edit} {Resources.Records}";
            _timingResolution = timingResolution;
            RecordTimes = new ObservableCollection<RecordTime>();

            // The view model listens to its own change notifications so that assigning SwimEvent
            // after construction refreshes Title.
            PropertyChanged += OnPropertyChanged;
        }

        #endregion Constructors

        #region Properties

        public DelegateCommand AddRecordTimeCommand => _addRecordTimeCommand ?? (_addRecordTimeCommand = new(AddRecordTime));

        /// <summary>
        /// The delete command is enabled only for a non-null record parameter.
        /// </summary>
        public DelegateCommand<RecordTime> DeleteRecordTimeCommand => _deleteRecordTimeCommand ?? (_deleteRecordTimeCommand = new(DeleteRecordTime, CanDeleteRecordTime));

        public bool IsEditingTags
        {
            get => _isEditingTags;
            set => SetProperty(ref _isEditingTags, value);
        }

        public ObservableCollection<RecordTime> RecordTimes
        {
            get => _recordTimes;
            set => SetProperty(ref _recordTimes, value);
        }

        public RecordTime SelectedRecordTime
        {
            get => _selectedRecordTime;
            set => SetProperty(ref _selectedRecordTime, value);
        }

        public SwimEvent SwimEvent
        {
            get => _swimEvent;
            set => SetProperty(ref _swimEvent, value);
        }

        public TimingResolution TimingResolution
        {
            get => _timingResolution;
            set => SetProperty(ref _timingResolution, value);
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A new record is flagged for the scoreboard only if the list is empty when it is added;
        /// adding to a list of two leaves the new record unflagged.
        /// </summary>
        private void AddRecordTime()
        {
            var record = new RecordTime();

            // first one has to be used for scoreboard

            if (!RecordTimes.Any())
                record.UsedForScoreboard = true;

            RecordTimes.Add(record);
        }

        private bool CanDeleteRecordTime(RecordTime? recordTime) => recordTime is not null;

        /// <summary>
        /// If the removed record held the scoreboard flag and others remain, the first remaining
        /// record takes the flag; deleting the first of three flags the former second. If the list
        /// becomes empty, no record is flagged until the next add.
        /// </summary>
        private void DeleteRecordTime(RecordTime? recordTime)
        {
            if (recordTime is not null)
            {
                RecordTimes.Remove(recordTime);

                if (recordTime.UsedForScoreboard && RecordTimes.Any())
                    RecordTimes.First().UsedForScoreboard = true;
            }
        }

        /// <summary>
        /// In tag-editing mode the title stays the same whatever the event.
        /// </summary>
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SwimEvent))
                Title = IsEditingTags ? Resources.EditRecordTags : $"{Resources.Edit} {Resources.Records}: {SwimEvent}";
        }

        #endregion Methods
    }
}
