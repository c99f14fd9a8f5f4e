// Replacement for the unserved Prism library: the common part of DelegateCommand and DelegateCommand<T>.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        /// <summary>Raises CanExecuteChanged, on the synchronization context the command was created on.</summary>
        public void RaiseCanExecuteChanged()
        {
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>Re-raises CanExecuteChanged whenever the property named by the expression changes on its owner.</summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            Expression body = propertyExpression.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert
                ? convert.Operand
                : propertyExpression.Body;
            if (body is not MemberExpression member)
            {
                throw new ArgumentException("The expression must name a property, e.g. () => Property.", nameof(propertyExpression));
            }

            // The owner is the object the property is read from (e.g. the captured view model).
            object owner = member.Expression == null
                ? null
                : Expression.Lambda<Func<object>>(Expression.Convert(member.Expression, typeof(object))).Compile()();
            if (owner is not INotifyPropertyChanged notifier)
            {
                throw new ArgumentException($"The owner of '{member.Member.Name}' does not implement INotifyPropertyChanged.", nameof(propertyExpression));
            }

            string name = member.Member.Name;
            notifier.PropertyChanged += (_, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                {
                    RaiseCanExecuteChanged();
                }
            };
        }
    }
}
