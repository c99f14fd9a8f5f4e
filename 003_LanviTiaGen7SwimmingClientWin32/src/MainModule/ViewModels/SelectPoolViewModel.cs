/*
 * Drives the dialog for choosing a course from AvailableCourses. SelectedCourse has a Required
 * check plus a custom error when the chosen course is both active and connected. An active course
 * that is not connected passes validation, but OK then asks for confirmation. Cancel is labelled
 * Exit and closes the application's main window instead of only the dialog.
 */
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Data.Commands;
using Prism.Commands;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels
{
    public class SelectPoolViewModel : ConfirmationViewModelBindableBase
    {
        private readonly IDialogService _dialogService;
        // ReSharper disable once InconsistentNaming
        private bool _showCancelButton;
        private bool _showOkCancelButtons;
        private List<CourseStatus> _availableCourses;
        private CourseStatus _selectedCourse;

        public SelectPoolViewModel(IDialogService dialogService)
        {
            _dialogService = dialogService;
            CanEscape = true;
            // SelectedCourse is still null here, so IsOk starts false and the first validation
            // runs against null.
            IsOk = SelectedCourse != null;
            ShowCancelButton = true;
            CancelText = Common.Properties.Resources.Exit;
            CancelCommand = new DebouncedDelegateCommand(() => { Application.Current.MainWindow!.Close(); });
            Title = Common.Properties.Resources.MultiPoolRacing;
            AvailableCourses = new List<CourseStatus>();
            ValidateProperty(SelectedCourse, nameof(SelectedCourse));
            ValidateCourseSelection();
            PropertyChanged += OnPropertyChanged;
        }

        public List<CourseStatus> AvailableCourses
        {
            get => _availableCourses;
            set => SetProperty(ref _availableCourses, value);
        }

        [Required]
        public CourseStatus SelectedCourse
        {
            get => _selectedCourse;
            set
            {
                // An equal value returns early, so neither validation nor the re-query runs.
                // SetProperty raises PropertyChanged, which makes OnPropertyChanged refresh the
                // custom error and IsOk before OkCommand is told to query again.
                if (value == _selectedCourse) return;
                ValidateProperty(value, nameof(SelectedCourse));
                SetProperty(ref _selectedCourse, value);
                OkCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ShowCancelButton
        {
            get => _showCancelButton;
            set => SetProperty(ref _showCancelButton, value);
        }

        public bool ShowOkCancelButtons
        {
            get => _showOkCancelButtons;
            set => SetProperty(ref _showOkCancelButtons, value);
        }

        protected override async void Ok(object? obj)
        {
            // An active course needs a Yes to the question before the dialog closes through
            // base.Ok. A No leaves the dialog open with the selection unchanged.
            if (SelectedCourse.IsActive)
            {
                if (await _dialogService.ShowYesNoQuestionAsync(
                        "You are connecting to a course that is already active\r\nIf you are reconnecting, you may proceed.\r\nIf another user is using the course, please re-seelct.\r\n\r\nProceed?"))
                {
                    base.Ok(obj);
                }
            }
            else
            {
                base.Ok(obj);
            }
        }

        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(SelectedCourse))
            {
                ValidateCourseSelection();
                IsOk = SelectedCourse != null;
            }
        }

        private void ValidateCourseSelection()
        {
            // Earlier errors for SelectedCourse are cleared first, so a stale message disappears
            // when the user picks another course. A null selection adds nothing here.
            _errorsContainer.ClearErrors(nameof(SelectedCourse));
            if (SelectedCourse?.IsActive ?? false)
            {
                // Only a course that is both active and connected gets the CourseNumberAlreadyUsed
                // error.
                if (SelectedCourse?.IsConnected ?? false)
                {
                    _errorsContainer.SetErrors(nameof(SelectedCourse), new List<ValidationResult>
                    {
                        new(Common.Properties.Resources.CourseNumberAlreadyUsed)
                    });
                }
            }
        }
    }
}
