/*
 * Wraps parameterless actions for the debounced command, ignoring the parameter, so a burst of
 * executions still runs the action once after the quiet period.
 */
namespace LanviTia.WpfHelpers.Data.Commands
{
    /// <summary>
    /// The parameterless form of <see cref="DebouncedDelegateCommand{T}"/>.
    /// </summary>
    public class DebouncedDelegateCommand : DebouncedDelegateCommand<object>
    {
        public DebouncedDelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DebouncedDelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(_ => executeMethod(), _ => canExecuteMethod())
        {
            // The base only receives the wrapping lambdas, which are never null, so a null
            // argument is caught here rather than when the command first runs.
            ArgumentNullException.ThrowIfNull(executeMethod);
            ArgumentNullException.ThrowIfNull(canExecuteMethod);
        }
    }
}
