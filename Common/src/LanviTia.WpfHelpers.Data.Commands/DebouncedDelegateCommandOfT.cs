using Prism.Commands;

namespace LanviTia.WpfHelpers.Data.Commands
{
    /// <summary>
    /// A delegate command that runs once the executions stop for a quiet period: a burst of executions (a double
    /// click, a repeated key) runs the action once, with the last parameter, on the thread the command was made on.
    /// </summary>
    public class DebouncedDelegateCommand<T> : DelegateCommandBase
    {
        public static readonly TimeSpan QuietPeriod = TimeSpan.FromMilliseconds(250);

        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly object _gate = new();
        private Timer _timer;
        private object _pendingParameter;

        public DebouncedDelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DebouncedDelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        protected override bool CanExecute(object parameter) => _canExecute(Convert(parameter));

        /// <summary>Restarts the quiet period; the action runs when it ends without another execution.</summary>
        protected override void Execute(object parameter)
        {
            lock (_gate)
            {
                _pendingParameter = parameter;
                _timer ??= new Timer(_ => QuietPeriodEnded());
                _timer.Change(QuietPeriod, Timeout.InfiniteTimeSpan);
            }
        }

        private void QuietPeriodEnded()
        {
            object parameter;
            lock (_gate)
            {
                parameter = _pendingParameter;
            }

            if (_context != null)
            {
                _context.Post(_ => Run(parameter), null);
            }
            else
            {
                Run(parameter);
            }
        }

        // The state may have changed during the quiet period, so the command is checked again before it runs.
        private void Run(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(Convert(parameter));
            }
        }

        private static T Convert(object parameter) => parameter is T value ? value : default;
    }
}
