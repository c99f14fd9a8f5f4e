// Replacement for the unserved Prism library: DelegateCommand<T>, a command running an Action<T> with the command parameter.
using System.Linq.Expressions;

namespace Prism.Commands
{
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);

        public bool CanExecute(T parameter) => _canExecute(parameter);

        protected override void Execute(object parameter) => Execute(Convert(parameter));

        protected override bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        public DelegateCommand<T> ObservesProperty<TP>(Expression<Func<TP>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        /// <summary>Uses the bool property as the can-execute test (ignoring the parameter) and observes it.</summary>
        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            Func<bool> canExecute = canExecuteExpression.Compile();
            _canExecute = _ => canExecute();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }

        // A XAML CommandParameter often arrives as a string: convert it to T where it is not a T already.
        private static T Convert(object parameter)
        {
            if (parameter == null)
            {
                return default;
            }

            if (parameter is T value)
            {
                return value;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(target.IsEnum
                ? Enum.Parse(target, parameter.ToString())
                : System.Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
