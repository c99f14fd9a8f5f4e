// Replacement for the unserved Prism library: CompositeCommand, one command that runs every registered command.
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Keeps a locked list of child commands, runs Execute on each in registration order, and
    /// re-raises their CanExecuteChanged on the creating thread's synchronization context. Unlike
    /// Prism's class, it has no monitorCommandActivity option, so IActiveAware commands are never
    /// watched or skipped.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new();
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public IList<ICommand> RegisteredCommands
        {
            get
            {
                lock (_commands)
                {
                    return _commands.ToList();
                }
            }
        }

        public void RegisterCommand(ICommand command)
        {
            ArgumentNullException.ThrowIfNull(command);
            if (command == this)
            {
                throw new ArgumentException("A composite command cannot register itself.", nameof(command));
            }

            lock (_commands)
            {
                if (_commands.Contains(command))
                {
                    throw new InvalidOperationException("The command is already registered.");
                }

                _commands.Add(command);
            }

            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (_commands)
            {
                removed = _commands.Remove(command);
            }

            if (removed)
            {
                command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
                OnCanExecuteChanged();
            }
        }

        /// <summary>True when there is at least one registered command and all of them can execute.</summary>
        public virtual bool CanExecute(object parameter)
        {
            IList<ICommand> commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in RegisteredCommands)
            {
                command.Execute(parameter);
            }
        }

        public void Execute() => Execute(null);

        protected virtual void OnCanExecuteChanged()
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

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();
    }
}
