/*
 * A dialog view model that lets the user either pick an existing pace clock workout or describe a
 * new one. Ok is enabled only while the chosen mode has what it needs. Each change to the
 * selection, mode, description or start time goes through OnPropertyChanged into ValidateManually,
 * which sets IsOk and refreshes OkCommand. While the dialog is open it listens for
 * PaceClockNewDataLoadedEvent and reloads the workout list from the timer client, sorted by date;
 * Ok and Cancel both unsubscribe before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.PaceClockW32.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.WpfHelpers.Data;

namespace LanviTia.Gen7.Swimming.PaceClockW32.MainModule.ViewModels;

public sealed class ChangeWorkoutViewModel : ConfirmationViewModelBindableBase
{
	private readonly ClientPaceClockController _paceClockController;
	private readonly IDialogService _dialogService;
	private readonly IEventAggregator _eventAggregator;
	private readonly IPaceClockTimerClient _paceClockTimerClient;
	private bool _createNewWorkout;
	private DelegateCommand _deleteWorkoutCommand;
	private string _newWorkoutDescription;
	private DateTime? _newWorkoutStartTime;
	private PaceClockWorkout _selectedWorkout;
	private bool _useExistingWorkout;
	private DelegateCommand _useSelectedWorkoutCommand;
	private ObservableCollection<PaceClockWorkout> _workouts;

	public ChangeWorkoutViewModel(IDialogService dialogService, IEventAggregator eventAggregator, IPaceClockTimerClient paceClockTimerClient, ClientPaceClockController paceClockController)
	{
		_dialogService = dialogService;
		_eventAggregator = eventAggregator;
		_paceClockTimerClient = paceClockTimerClient;
		_paceClockController = paceClockController;
		Title = Resources.ChangeWorkout;
		UseExistingWorkout = true;
		NewWorkoutStartTime = DateTime.Now.NextHour();
		// The handler is attached only after the defaults above are assigned, so they trigger no
		// validation; IsOk is therefore computed once by hand right after.
		PropertyChanged += OnPropertyChanged;
		IsOk = ValidateManually();
		// Workouts stays null until this event first fires and NewDataLoaded fills it.
		_eventAggregator.GetEvent<PaceClockNewDataLoadedEvent>().Subscribe(NewDataLoaded);
	}

	public bool CreateNewWorkout
	{
		get
		{
			return _createNewWorkout;
		}
		set
		{
			SetProperty(ref _createNewWorkout, value);
		}
	}

	public DelegateCommand DeleteWorkoutCommand
	{
		get
		{
			// Delete can run only with a selection, so OnPropertyChanged must raise
			// CanExecuteChanged whenever SelectedWorkout changes.
			return _deleteWorkoutCommand ?? (_deleteWorkoutCommand = new DelegateCommand(DeleteWorkout, CanDeleteWorkout));
		}
	}

	public string NewWorkoutDescription
	{
		get
		{
			return _newWorkoutDescription;
		}
		set
		{
			SetProperty(ref _newWorkoutDescription, value);
		}
	}

	[Required]
	public DateTime? NewWorkoutStartTime
	{
		get
		{
			return _newWorkoutStartTime;
		}
		set
		{
			// Reassigning the same value skips validation and notification. ValidateProperty
			// checks the incoming value against Required before the field is stored, so null is
			// reported.
			if (value != _newWorkoutStartTime)
			{
				ValidateProperty(value);
				SetProperty(ref _newWorkoutStartTime, value);
			}
		}
	}

	public PaceClockWorkout SelectedWorkout
	{
		get
		{
			return _selectedWorkout;
		}
		set
		{
			SetProperty(ref _selectedWorkout, value);
		}
	}

	public bool UseExistingWorkout
	{
		get
		{
			return _useExistingWorkout;
		}
		set
		{
			SetProperty(ref _useExistingWorkout, value);
		}
	}

	public DelegateCommand UseSelectedWorkoutCommand
	{
		get
		{
			return _useSelectedWorkoutCommand ?? (_useSelectedWorkoutCommand = new DelegateCommand(UseSelectedWorkout));
		}
	}

	public ObservableCollection<PaceClockWorkout> Workouts
	{
		get
		{
			return _workouts;
		}
		set
		{
			SetProperty(ref _workouts, value);
		}
	}

	protected override void Cancel()
	{
		_eventAggregator.GetEvent<PaceClockNewDataLoadedEvent>().Unsubscribe(NewDataLoaded);
		base.Cancel();
	}

	private bool CanDeleteWorkout()
	{
		return SelectedWorkout != null;
	}

	private async void DeleteWorkout()
	{
		if (await _dialogService.ShowYesNoQuestionAsync($"Really delete workout {SelectedWorkout.Description}\r\n from {SelectedWorkout.WorkoutDate:yyyy-MMM-dd HH:mm}"))
		{
			// The workout is also removed from the local list, so it disappears without waiting
			// for a reload.
			_paceClockController.DeleteWorkout(SelectedWorkout);
			Workouts.Remove(SelectedWorkout);
			if (!Workouts.Any())
			{
				// After the last workout is deleted, the dialog switches to new-workout mode;
				// these setters revalidate through OnPropertyChanged.
				UseExistingWorkout = false;
				CreateNewWorkout = true;
			}
		}
	}

	private async void NewDataLoaded(PaceClockNewDataInfo obj)
	{
		// The range from MinValue to MaxValue requests workouts of every date. The result replaces
		// the collection rather than merging into it, and the event payload is ignored.
		var request = new PaceClockGetWorkoutsRequest(DateTime.MinValue, DateTime.MaxValue);
		var workouts = await _paceClockTimerClient.PaceClockGetWorkoutsAsync(request);
		Workouts = workouts.OrderBy(w => w.WorkoutDate).ToObservableCollection();
	}

	protected override void Ok(object obj)
	{
		_eventAggregator.GetEvent<PaceClockNewDataLoadedEvent>().Unsubscribe(NewDataLoaded);
		base.Ok(obj);
	}

	private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		switch (args.PropertyName)
		{
		case nameof(SelectedWorkout):
			DeleteWorkoutCommand.RaiseCanExecuteChanged();
			IsOk = ValidateManually();
			OkCommand.RaiseCanExecuteChanged();
			break;
		case nameof(UseExistingWorkout):
		case nameof(NewWorkoutDescription):
		case nameof(NewWorkoutStartTime):
		case nameof(CreateNewWorkout):
			IsOk = ValidateManually();
			OkCommand.RaiseCanExecuteChanged();
			break;
		}
	}

	private void UseSelectedWorkout()
	{
		// This command has no CanExecute, so the guard stops Ok when nothing is selected.
		if (SelectedWorkout != null)
		{
			Ok(null);
		}
	}

	/// <summary>
	/// In existing mode, only a selection matters. Otherwise only a start time is required and the
	/// description may be empty; for example, new mode with a null start time gives false.
	/// </summary>
	private bool ValidateManually()
	{
		if (UseExistingWorkout)
		{
			return SelectedWorkout != null;
		}
		return NewWorkoutStartTime.HasValue;
	}
}
