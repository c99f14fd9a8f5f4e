/*
 * Backs the dialog that edits a SwimEvent's distance, gender, stroke and round. The constructor
 * fills the choice lists from the enums' display values, leaving out diving strokes, and the
 * pool-aware constructor also builds the distance list for the course and units and sizes that
 * list from its entry count. Changes to IsMetric or IsShortCourse reset the custom minimum and
 * interval through the view model's own PropertyChanged handler. Each Set command writes straight
 * into Event, and choosing Custom first asks for a tag in a dialog and applies it only when
 * confirmed.
 */
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.ViewModels;
using LanviTia.WpfHelpers.Converters;
using LanviTia.WpfHelpers.Data;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Resources = LanviTia.Gen7.Swimming.Common.Properties.Resources;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public class SetEventPropertiesViewModel : ConfirmationViewModelBindableBase
    {
        private readonly IDialogService _dialogService;
        // Long-course values: a long-course yards pool leaves both flags false, so no change sets them.
        private int _customInterval = 50;
        private int _customMinimum = 50;
        private ObservableCollection<int> _distances;
        private int _distancesHeight;
        private SwimEvent _event;
        private ObservableCollection<Gender> _genders;
        private bool _isMetric;
        private bool _isShortCourse;
        private ObservableCollection<EventRound> _rounds;
        private DelegateCommand<int?> _setDistanceCommand;
        private DelegateCommand<Gender?> _setGenderCommand;
        private DelegateCommand<EventRound?> _setRoundCommand;
        private DelegateCommand<Stroke?> _setStrokeCommand;
        private ObservableCollection<Stroke> _strokes;
        private string _units;

        public SetEventPropertiesViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;

            Title = Resources.SetEventProperties;
            Genders = new ObservableCollection<Gender>(new EnumDisplayer(typeof(Gender)).DisplayValues.Cast<Gender>());
            var allStrokes = new EnumDisplayer(typeof(Stroke)).DisplayValues.Cast<Stroke>().ToList();
            Strokes = new ObservableCollection<Stroke>();
            foreach (Stroke stroke in allStrokes)
            {
                // Strokes for which IsDiving is true are skipped, so they never appear as choices.
                if (stroke.IsDiving()) continue;
                Strokes.Add(stroke);
            }
            Rounds = new ObservableCollection<EventRound>(new EnumDisplayer(typeof(EventRound)).DisplayValues.Cast<EventRound>());

            // Subscribed in the constructor so the IsMetric and IsShortCourse setters in the
            // pool-aware constructor already reach OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Example: short-course metric gives 25, 50, 100, 200, 400, 800, 1500, seven entries, so
        /// DistancesHeight is 7 × 46 = 322; long-course yards gives 50, 100, 200, 500, 1000, 1650,
        /// six entries, height 276.
        /// </summary>
        public SetEventPropertiesViewModel(IDialogService dialogService, bool isMetric, bool isShortCourse) : this(dialogService)
        {
            // IsMetric is set before the list is built because the three longer distances below
            // read the IsMetric property.
            IsMetric = isMetric;
            IsShortCourse = isShortCourse;
            // Distances is created only here; with the single-argument constructor it stays null
            // and DistancesHeight stays 0.
            Distances = new ObservableCollection<int>();
            if (isShortCourse)
            {
                Distances.Add(25);
            }
            Distances.Add(50);
            Distances.Add(100);
            Distances.Add(200);
            Distances.Add(IsMetric ? 400 : 500);
            Distances.Add(IsMetric ? 800 : 1000);
            Distances.Add(IsMetric ? 1500 : 1650);
            // Each entry counts 46 toward the list height, so the height grows with the number of
            // distances.
            DistancesHeight = Distances.Count * 46;
        }

        public int CustomInterval
        {
            get { return _customInterval; }
            set { SetProperty(ref _customInterval, value); }
        }

        public int CustomMinimum
        {
            get { return _customMinimum; }
            set { SetProperty(ref _customMinimum, value); }
        }

        public ObservableCollection<int> Distances
        {
            get { return _distances; }
            set { SetProperty(ref _distances, value); }
        }

        public int DistancesHeight
        {
            get { return _distancesHeight; }
            set { SetProperty(ref _distancesHeight, value); }
        }

        /// <summary>
        /// Must be assigned before any Set command runs, since each one reads or writes through
        /// Event.
        /// </summary>
        public SwimEvent Event
        {
            get { return _event; }
            set { SetProperty(ref _event, value); }
        }

        public ObservableCollection<Gender> Genders
        {
            get { return _genders; }
            set { SetProperty(ref _genders, value); }
        } 
        public bool IsMetric
        {
            get { return _isMetric; }
            set { SetProperty(ref _isMetric, value); }
        }

        public bool IsShortCourse
        {
            get { return _isShortCourse; }
            set { SetProperty(ref _isShortCourse, value); }
        }

        public ObservableCollection<EventRound> Rounds
        {
            get { return _rounds; }
            set { SetProperty(ref _rounds, value); }
        }

        public DelegateCommand<int?> SetDistanceCommand => _setDistanceCommand ?? (_setDistanceCommand = new DelegateCommand<int?>(SetDistance));

        public DelegateCommand<Gender?> SetGenderCommand => _setGenderCommand ?? (_setGenderCommand = new DelegateCommand<Gender?>(SetGender));

        public DelegateCommand<EventRound?> SetRoundCommand => _setRoundCommand ?? (_setRoundCommand = new DelegateCommand<EventRound?>(SetRound));

        public DelegateCommand<Stroke?> SetStrokeCommand => _setStrokeCommand ?? (_setStrokeCommand = new DelegateCommand<Stroke?>(SetStroke));

        public ObservableCollection<Stroke> Strokes
        {
            get { return _strokes; }
            set { SetProperty(ref _strokes, value); }
        }

        public string Units
        {
            get { return _units; }
            set { SetProperty(ref _units, value); }
        }

        /// <summary>
        /// Only IsMetric and IsShortCourse changes act; Units is listed but does nothing, and every
        /// other name falls through. Short course sets minimum and interval to 25 whatever the
        /// units, long course to 50; for example, the constructor with isShortCourse true ends with
        /// both at 25. Any change notification raised by the CustomMinimum and CustomInterval
        /// setters re-enters this handler, which ignores those names.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Units):
                    break;

                case nameof(IsMetric):
                case nameof(IsShortCourse):
                    if (IsShortCourse)
                    {
                        if (IsMetric)
                        {
                            CustomMinimum = 25;
                            CustomInterval = 25;
                        }
                        else
                        {
                            CustomMinimum = 25;
                            CustomInterval = 25;
                        }
                    }
                    else
                    {
                        if (IsMetric)
                        {
                            CustomMinimum = 50;
                            CustomInterval = 50;
                        }
                        else
                        {
                            CustomMinimum = 50;
                            CustomInterval = 50;
                        }
                    }
                    break;
            }
        }

        private void SetDistance(int? distance)
        {
            // A null parameter leaves Event.Distance unchanged.
            if (distance == null) return;
            Event.Distance = (int)distance;
        }

        /// <summary>
        /// For Custom, the prompt is prefilled with the current custom tag and Event keeps its
        /// gender unless the dialog is confirmed. A null parameter is not equal to Custom, so it
        /// reaches the else branch and is ignored.
        /// </summary>
        private async void SetGender(Gender? parameter)
        {
            if (parameter == Gender.Custom)
            {
                var vm = new CustomInputViewModel("Custom Gender Tag", "Enter Custom Gender Tag:", Event.CustomGender);
                CustomInputViewModel result = await _dialogService.ShowDialogFromViewModelAsync<CustomInputViewModel>(vm);
                if (result.Confirmed)
                {
                    // The tag is stored before the gender, so anything reacting to Gender becoming
                    // Custom already sees the new tag.
                    Event.CustomGender = result.Input;
                    Event.Gender = Gender.Custom;
                }
            }
            else
            {
                if (parameter == null) return;
                Event.Gender = (Gender)parameter;
            }
        }

        /// <summary>
        /// Same flow as SetGender, for the round: Custom asks for a tag and applies it only on
        /// confirmation, and null is ignored.
        /// </summary>
        private async void SetRound(EventRound? parameter)
        {
            if (parameter == EventRound.Custom)
            {
                var vm = new CustomInputViewModel("Custom Round", "Enter Custom Round Tag:", Event.CustomRound);
                CustomInputViewModel result = await _dialogService.ShowDialogFromViewModelAsync<CustomInputViewModel>(vm);
                if (result.Confirmed)
                {
                    Event.CustomRound = result.Input;
                    Event.Round = EventRound.Custom;
                }
            }
            else
            {
                if (parameter == null) return;
                Event.Round = (EventRound)parameter;
            }
        }

        /// <summary>
        /// Same flow again for the stroke, using the event's custom stroke tag.
        /// </summary>
        private async void SetStroke(Stroke? parameter)
        {
            if (parameter == Stroke.Custom)
            {
                var vm = new CustomInputViewModel("Custom Stroke", "Enter Custom Stroke Tag:", Event.CustomStroke);
                CustomInputViewModel result = await _dialogService.ShowDialogFromViewModelAsync<CustomInputViewModel>(vm);
                if (result.Confirmed)
                {
                    Event.CustomStroke = result.Input;
                    Event.Stroke = Stroke.Custom;
                }
            }
            else
            {
                if (parameter == null) return;
                Event.Stroke = (Stroke)parameter;
            }
        }
    }
}
