// Replacement for the unserved Prism library: ErrorsContainer<T>, the per-property error store behind INotifyDataErrorInfo.
namespace Prism.Mvvm
{
    public class ErrorsContainer<T>
    {
        private readonly Dictionary<string, List<T>> _errors = new();
        private readonly Action<string> _raiseErrorsChanged;

        /// <param name="raiseErrorsChanged">Called with the property name whenever that property's errors change.</param>
        public ErrorsContainer(Action<string> raiseErrorsChanged)
        {
            _raiseErrorsChanged = raiseErrorsChanged ?? throw new ArgumentNullException(nameof(raiseErrorsChanged));
        }

        public bool HasErrors => _errors.Count > 0;

        /// <summary>The errors of one property; a null or empty name gives the errors of all properties.</summary>
        public IEnumerable<T> GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return _errors.Values.SelectMany(e => e).ToList();
            }

            return _errors.TryGetValue(propertyName, out List<T> errors) ? errors.ToList() : new List<T>();
        }

        public void ClearErrors(string propertyName) => SetErrors(propertyName, null);

        public void SetErrors(string propertyName, IEnumerable<T> newValidationResults)
        {
            propertyName ??= string.Empty;
            List<T> errors = newValidationResults?.ToList();
            if (errors == null || errors.Count == 0)
            {
                if (_errors.Remove(propertyName))
                {
                    _raiseErrorsChanged(propertyName);
                }

                return;
            }

            _errors[propertyName] = errors;
            _raiseErrorsChanged(propertyName);
        }
    }
}
