namespace LanviTia.Gen7.Swimming.Common.Interfaces
{
    /// <summary>Runs work on the UI thread.</summary>
    public interface IExecute
    {
        void OnUIThread(Action action);

        Task OnUIThreadAsync(Func<Task> action);
    }
}
