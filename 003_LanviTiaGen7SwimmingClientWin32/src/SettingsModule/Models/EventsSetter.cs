/*
 * Holds bindable state for setting a property on events: lists of distances, operators and values
 * to offer, along with the current selections and texts. Every property stores to its backing
 * field through Prism's SetProperty, which raises PropertyChanged only when the new value differs
 * from the stored one.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Models
{
    public class EventsSetter : BindableBase
    {
        /// <summary>
        /// All list fields start null and stay null until assigned; nothing here creates them.
        /// </summary>
        private List<int> _distanceList;
        private bool _onlyRelay;
        private List<string> _operatorList;
        private string _propertyName;
        private string _propertyText;
        private int? _selectedDistance;
        private string _selectedOperator;
        private string _selectedValue;
        private string _text1;
        private List<string> _valueTextList;
        private List<int> _valueToSetList;

        /// <summary>
        /// Lists compare by reference, so adding to or removing from an existing list raises no
        /// notification; assign a new list to refresh bindings.
        /// </summary>
        public List<int> DistanceList
        {
            get => _distanceList;
            set => SetProperty(ref _distanceList, value);
        }

        public bool OnlyRelay
        {
            get => _onlyRelay;
            set => SetProperty(ref _onlyRelay, value);
        }

        public List<string> OperatorList
        {
            get => _operatorList;
            set => SetProperty(ref _operatorList, value);
        }

        public string PropertyName
        {
            get => _propertyName;
            set => SetProperty(ref _propertyName, value);
        }

        public string PropertyText
        {
            get => _propertyText;
            set => SetProperty(ref _propertyText, value);
        }

        /// <summary>
        /// Nullable, so it can be cleared to null independently of what DistanceList holds.
        /// </summary>
        public int? SelectedDistance
        {
            get => _selectedDistance;
            set => SetProperty(ref _selectedDistance, value);
        }

        public string SelectedOperator
        {
            get => _selectedOperator;
            set => SetProperty(ref _selectedOperator, value);
        }

        public string SelectedValue
        {
            get => _selectedValue;
            set => SetProperty(ref _selectedValue, value);
        }

        public string Text1
        {
            get => _text1;
            set => SetProperty(ref _text1, value);
        }

        public List<string> ValueTextList
        {
            get => _valueTextList;
            set => SetProperty(ref _valueTextList, value);
        }

        public List<int> ValueToSetList
        {
            get => _valueToSetList;
            set => SetProperty(ref _valueToSetList, value);
        }
    }
}
