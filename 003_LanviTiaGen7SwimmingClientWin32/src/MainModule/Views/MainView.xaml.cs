/*
 * Code-behind for the main swimming view, which gets its MainViewModel as DataContext.
 * Left-clicking a lane number toggles that lane through its ClientLaneController. Lane context
 * menus are blocked until the race controller reports a reset. Collection view filters pick events
 * by session skip mode and pool course, diving strokes, active lanes, and records versus time
 * standards. A key filter limits the event combo box to digits, arrows and editing keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.WpfHelpers.Helpers;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
	public partial class MainView : UserControl
	{
		#region Constructors
		public MainView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to the parameterless constructor loads the XAML before DataContext is set, so
		/// the bindings then resolve against the supplied view model.
		/// </summary>
		public MainView(MainViewModel viewModel, IEventAggregator eventAggregator) : this()
		{
			_eventAggregator = eventAggregator;
			DataContext = viewModel;
			_execute = new Execute();
		}
		#endregion

		#region Private Fields
		private readonly IEventAggregator _eventAggregator;
		private Execute _execute;
		#endregion

		// Toggle a lane on or off when the lane is left-clicked
		private void LaneNumberBorder_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = sender as Border;

			if (e.ChangedButton == MouseButton.Left && border != null)
			{
				// UpdateCommands runs before the toggle so the command state matches the lane's
				// current condition; a border without a lane controller is ignored.
				ClientLaneController laneControl = border.DataContext as ClientLaneController;
				laneControl?.UpdateCommands();
				if (laneControl == null) { return; }
				laneControl.ToggleOnOffCommand.Execute();
			}
		}

		// Key events to display menu for lane only for left-click
		private void LaneNumberBorder_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Marking the left-button release handled stops it bubbling to parent elements;
			// releases of other buttons are left untouched.
			if (e.ChangedButton == MouseButton.Left)
			{
				e.Handled = true;
			}
		}

		// Key events to disable Context Menu when a race is in process
		private void LaneBorder_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Border border = sender as Border;
			if (border != null)
			{
				MainViewModel vm = DataContext as MainViewModel;
				if (vm != null)
				{
					// While a race is running (IsReset false) the menu is suppressed; otherwise
					// the lane's commands are refreshed so they are current when the menu shows.
					if (vm.ClientRaceController.IsReset == false)
					{
						e.Handled = true;
						return;
					}
				}

				ClientLaneController laneControl = border.DataContext as ClientLaneController;
				laneControl?.UpdateCommands();
			}
		}

		private void EventComboPreviewKeyDown(object sender, KeyEventArgs e)
		{

			// Any key outside the digit, arrow and editing lists is swallowed. Example: Ctrl+V
			// fails this test and is marked handled, then the Control check below clears Handled
			// so it reaches the combo box; a plain V stays blocked.
			if (DigitKeys.Union(MoveBackwardKeys).Union(MoveForwardKeys).Union(OtherAllowedKeys).Contains(e.Key) == false)
			{
				e.Handled = true;
			}

			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && SpecialKeys.Contains(e.Key))
			{
				e.Handled = false;
			}
		}

		/// <summary>
		/// None accepts every event. SkipOpposite keeps Boys/Girls events in a Short25M pool and
		/// Men/Women events in a Long50M pool; SkipSame swaps the pairing. Example: with SkipSame
		/// in a Long50M pool, a Girls event is accepted and a Women event rejected. Under both skip
		/// modes any other pool id rejects every event, and skip modes not listed leave Accepted
		/// unchanged.
		/// </summary>
		private void EventFilter(object sender, FilterEventArgs e)
		{
			MainViewModel vm = (MainViewModel)DataContext;
			// DataContext is cast directly, so this filter needs the view model and its current
			// session to be set whenever the view is filtered.
			var skipEventMode = vm.ClientRaceController.CurrentSession.Settings.EventSkipMode;
			var poolId = vm.ClientRaceController.CourseId;

			var swimEvent = e.Item as SwimEvent;
			// Items that are not SwimEvents keep their existing Accepted value.
			if (swimEvent == null) { return; }

			switch (skipEventMode)
			{
				case SessionEventSkipMode.None:
					e.Accepted = true;
					break;

				case SessionEventSkipMode.SkipOpposite:
					if (poolId == (int) PoolModes.Short25M)
					{
						if (swimEvent.Gender == Gender.Boys || swimEvent.Gender == Gender.Girls)
						{
							e.Accepted = true;
							return;
						}
					}
					if (poolId == (int) PoolModes.Long50M)
					{
						if (swimEvent.Gender == Gender.Men || swimEvent.Gender == Gender.Women)
						{
							e.Accepted = true;
							return;
						}
					}
					e.Accepted = false;
					break;

				case SessionEventSkipMode.SkipSame:
					if (poolId == (int)PoolModes.Long50M)
					{
						if (swimEvent.Gender == Gender.Boys || swimEvent.Gender == Gender.Girls)
						{
							e.Accepted = true;
							return;
						}
					}
					if (poolId == (int)PoolModes.Short25M)
					{
						if (swimEvent.Gender == Gender.Men || swimEvent.Gender == Gender.Women)
						{
							e.Accepted = true;
							return;
						}
					}
					e.Accepted = false;
					break;
			}
		}

		private void EventListOpened(object sender, EventArgs e)
		{
			// Re-runs the diving-event filter each time the list opens so it reflects the current
			// stroke values.
			var cvs = (CollectionViewSource)Resources["EventSequenceCollectionViewSource"];
			cvs.View.Refresh();
		}

		private void EventSequenceCollectionOnFilter(object sender, FilterEventArgs e)
		{
			var swimEvent = e.Item as SwimEvent;
			if (swimEvent != null)
			{
				// Only events whose stroke counts as diving appear in the event sequence list.
				e.Accepted = swimEvent.Stroke.IsDiving();
			}
		}

		private void LaneCollectionOnFilter(object sender, FilterEventArgs e)
		{
			var laneController = e.Item as ClientLaneController;

			if (laneController != null)
			{
				// Lanes that are not active are left out of the bound lane list.
				e.Accepted = laneController.IsActive;
			}
		}

		/// <summary>
		/// RecordTimesFilter and TimeStandardsFilter split the same RecordTime items into two
		/// disjoint lists by IsTimeStandard.
		/// </summary>
		private void RecordTimesFilter(object sender, FilterEventArgs e)
		{
			var recordTime = e.Item as RecordTime;
			if (recordTime != null)
			{
				e.Accepted = recordTime.IsTimeStandard == false;
			}
		}

		private void SplitsScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer) sender;
			// Turns vertical wheel movement into horizontal scrolling: a wheel-up notch with Delta
			// +120 lowers the offset by 120, and wheel-down raises it. Marking the event handled
			// stops any outer element from also scrolling vertically.
			var targetOffset = scrollViewer.HorizontalOffset - e.Delta;
			scrollViewer.ScrollToHorizontalOffset(targetOffset);
			e.Handled = true;
		}

		private void TimeStandardsFilter(object sender, FilterEventArgs e)
		{
			var recordTime = e.Item as RecordTime;
			if (recordTime != null)
			{
				e.Accepted = recordTime.IsTimeStandard;
			}
		}

		#region Key Code Lists
		/// <summary>
		/// Top-row and numeric-keypad digits, both accepted by the event combo key filter.
		/// </summary>
		private static readonly List<Key> DigitKeys = new List<Key>
		{
			Key.D0,
			Key.D1,
			Key.D2,
			Key.D3,
			Key.D4,
			Key.D5,
			Key.D6,
			Key.D7,
			Key.D8,
			Key.D9,
			Key.NumPad0,
			Key.NumPad1,
			Key.NumPad2,
			Key.NumPad3,
			Key.NumPad4,
			Key.NumPad5,
			Key.NumPad6,
			Key.NumPad7,
			Key.NumPad8,
			Key.NumPad9,
		};

		private static readonly List<Key> MoveForwardKeys = new List<Key>
		{
			Key.Right
		};

		private static readonly List<Key> MoveBackwardKeys = new List<Key>
		{
			Key.Left
		};

		/// <summary>
		/// Editing and navigation keys let through besides digits, so Backspace, Delete, Tab and
		/// Enter still reach the combo box.
		/// </summary>
		private static readonly List<Key> OtherAllowedKeys = new List<Key>
		{
			Key.Back,
			Key.Delete,
			Key.Tab,
			Key.Enter
		};

		/// <summary>
		/// Keys that need to be allowed through when Control is pressed
		/// </summary>
		private static readonly List<Key> SpecialKeys = new List<Key>
		{
			Key.A,   // Select All
			Key.C,   // Copy
			Key.V,   // Paste
			Key.X,   // Cut
			Key.Z,   // Undo
			Key.LeftCtrl,
			Key.RightCtrl
		};
		#endregion
	}
}
