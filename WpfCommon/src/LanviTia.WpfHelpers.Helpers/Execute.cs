using System.Windows;
using System.Windows.Threading;
using LanviTia.Gen7.Swimming.Common.Interfaces;

namespace LanviTia.WpfHelpers.Helpers
{
    /// <summary>
    /// Runs work on the application's UI thread: at once when already there (OnUIThread), queued otherwise and
    /// always for the Async forms.
    /// </summary>
    public class Execute : IExecute
    {
        private static Dispatcher Dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public void OnUIThread(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public Task OnUIThreadAsync(Func<Task> action) => Dispatcher.InvokeAsync(action).Task.Unwrap();
    }
}
