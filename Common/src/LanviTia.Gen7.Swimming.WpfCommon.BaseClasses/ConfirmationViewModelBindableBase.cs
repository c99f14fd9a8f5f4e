using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using LanviTia.WpfHelpers.BaseClasses;
using Prism.Mvvm;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>
    /// A dialog view model whose properties are validated: by their data annotations through ValidateProperty, or
    /// by the derived class through the errors container. The errors reach the view through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ConfirmationViewModelBindableBase : ConfirmationViewModelBase, INotifyDataErrorInfo
    {
        protected readonly ErrorsContainer<ValidationResult> _errorsContainer;

        protected ConfirmationViewModelBindableBase()
        {
            _errorsContainer = new ErrorsContainer<ValidationResult>(RaiseErrorsChanged);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => _errorsContainer.HasErrors;

        public IEnumerable GetErrors(string propertyName) => _errorsContainer.GetErrors(propertyName);

        public void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
        }

        /// <summary>Checks the value against the property's data annotations and stores the outcome as its errors.</summary>
        protected void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            _errorsContainer.SetErrors(propertyName, results);
        }
    }
}
