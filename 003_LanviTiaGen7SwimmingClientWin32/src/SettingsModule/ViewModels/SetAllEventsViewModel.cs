/*
 * Applies one setting to many swim events at once, chosen by distance. Each row in
 * GlobalEventSetterCollection pairs display texts with integer values and names a SwimEvent
 * property. ApplyCommand takes the row the user filled in and keeps the Events whose Distance
 * passes the chosen comparison, optionally relays only. It writes the mapped value into that
 * property by reflection and then clears the row. Events must be assigned before the command runs,
 * since the filter reads it directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanviTia.CommonData.BaseClasses;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.WpfHelpers.BaseClasses;
using MoreLinq;
using Prism.Commands;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class SetAllEventsViewModel : ConfirmationViewModelBase
    {
        private DelegateCommand<EventsSetter> _applyCommand;
        private ObservableCollection<SwimEvent> _events;
        private NotifyingObservableCollection<EventsSetter> _globalEventSetterCollection;
        private PoolUnit _poolUnit;

        public SetAllEventsViewModel(PoolUnit settingsPoolUnit)
        {
            PoolUnit = settingsPoolUnit;
            // One list instance is shared by both rows as the choices for the distance picker.
            var distanceList = new List<int>
            {
                25, 50, 100, 200, 400, 500, 800, 1000, 1500, 1650
            };

            // In each row ValueTextList and ValueToSetList are matched by position, so they must
            // keep the same length and order; PropertyName must name an enum-typed property of
            // SwimEvent for SetPropertyValue to work.
            GlobalEventSetterCollection = new NotifyingObservableCollection<EventsSetter>
            {
                new()
                {
                    Text1 = Resources.ForAllEvents,
                    OperatorList = _operatorList,
                    DistanceList = distanceList,
                    PropertyText = Resources.FarEnd,
                    PropertyName = "RaceOptions",
                    ValueTextList = new List<string> { Resources.Off, Resources.On },
                    ValueToSetList = new List<int> { 0, 1 }
                },
                new()
                {
                    Text1 = Resources.ForAllEvents,
                    OperatorList = _operatorList,
                    DistanceList = distanceList,
                    PropertyText = Resources.StartEnd,
                    PropertyName = "StartEnd",
                    ValueTextList = new List<string> { Resources.Near, Resources.Far },
                    ValueToSetList = new List<int> { 1, 2 }
                }
            };

            // Any edit inside a row re-evaluates ApplyCommand, so the button follows the user's
            // picks.
            GlobalEventSetterCollection.ItemChanged += OnGlobalEventSetterCollectionOnItemChanged;
        }

        public DelegateCommand<EventsSetter> ApplyCommand
        {
            get { return _applyCommand ??= new DelegateCommand<EventsSetter>(ExecuteApplyCommand, CanExecuteApplyCommand); }
        }

        public ObservableCollection<SwimEvent> Events
        {
            get => _events;
            set => SetProperty(ref _events, value);
        }

        public NotifyingObservableCollection<EventsSetter> GlobalEventSetterCollection
        {
            get => _globalEventSetterCollection;
            set => SetProperty(ref _globalEventSetterCollection, value);
        }

        public PoolUnit PoolUnit
        {
            get => _poolUnit;
            set => SetProperty(ref _poolUnit, value);
        }

        private static bool CanExecuteApplyCommand(EventsSetter eventSet)
        {
            // A row can be applied either with operator, distance and value all chosen, or with
            // the "All" operator and a value, where no distance is needed; && binds tighter than
            // ||, and ?. makes a null row yield false.
            return eventSet is { SelectedDistance: not null, SelectedOperator: not null, SelectedValue: not null } ||
                   eventSet?.SelectedOperator == Resources.All && eventSet.SelectedValue != null;
        }

        private void ExecuteApplyCommand(EventsSetter eventSet)
        {
            // The chosen text is turned into its integer by position: picking Resources.On in the
            // first row gives index 1, so RaceOptions receives 1.
            var valueIndex = eventSet.ValueTextList.FindIndex(x => x == eventSet.SelectedValue);
            var valueToSet = eventSet.ValueToSetList[valueIndex];

            var selectedOperator = eventSet.SelectedOperator;
            // "All" is run as ">= 0", which matches every event with a non-negative distance; the
            // 0 is written into the row but is cleared again at the end.
            if (eventSet.SelectedOperator == Resources.All)
            {
                selectedOperator = ">=";
                eventSet.SelectedDistance = 0;
            }

            // For "<=" with distance 100, events of 25, 50 and 100 are changed; any other operator
            // changes nothing, though the row is still reset below.
            switch (selectedOperator)
            {
                case ">=":
                    if (eventSet.OnlyRelay)
                    {
                        Events.Where(e => e.IsRelay && e.Distance >= eventSet.SelectedDistance).ForEach(e => { SetPropertyValue(e, eventSet, valueToSet); });
                    }
                    else
                    {
                        Events.Where(e => e.Distance >= eventSet.SelectedDistance).ForEach(e => { SetPropertyValue(e, eventSet, valueToSet); });
                    }

                    break;
                case "<=":
                    if (eventSet.OnlyRelay)
                    {
                        Events.Where(e => e.IsRelay && e.Distance <= eventSet.SelectedDistance).ForEach(e => { SetPropertyValue(e, eventSet, valueToSet); });
                    }
                    else
                    {
                        Events.Where(e => e.Distance <= eventSet.SelectedDistance).ForEach(e => { SetPropertyValue(e, eventSet, valueToSet); });
                    }

                    break;
            }

            // The row is emptied after every apply, so the user must pick again before the next
            // one.
            eventSet.SelectedOperator = null;
            eventSet.SelectedDistance = null;
            eventSet.SelectedValue = null;
            eventSet.OnlyRelay = false;
        }

        private void OnGlobalEventSetterCollectionOnItemChanged(object sender, ItemChangedEventArgs args)
        {
            ApplyCommand.RaiseCanExecuteChanged();
        }

        private static void SetPropertyValue(SwimEvent e, EventsSetter eventSet, object valueToSet)
        {
            // The property is looked up by name at run time; an unknown name leaves the event
            // untouched.
            var prop = e.GetType().GetProperty(eventSet.PropertyName);
            if (prop == null)
            {
                return;
            }

            // The integer is converted to the underlying type of the property's enum before it is
            // set; if the property is not an enum, Enum.GetUnderlyingType throws.
            var convertedValue = Convert.ChangeType(valueToSet, Enum.GetUnderlyingType(prop.PropertyType));
            prop.SetValue(e, convertedValue);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list is already filled when
        /// the constructor hands it to the rows.
        /// </summary>
        private readonly List<string> _operatorList = new() { ">=", "<=", Resources.All };
    }
}
