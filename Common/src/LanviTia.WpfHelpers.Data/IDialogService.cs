using LanviTia.Gen7.Swimming.WpfCommon.Models;

namespace LanviTia.WpfHelpers.Data
{
    /// <summary>
    /// Shows view models and messages as dialogs over the application's window. Every dialog is modal to the
    /// window it opens over; the methods return at once and report the outcome through the task or callback.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>Whether dialogs fade in.</summary>
        bool EnableAnimations { get; set; }

        /// <summary>Shows the view model's view (XViewModel shows XView); the callback gets the view model when it closes.</summary>
        void ShowDialogFromViewModel<T>(T viewModel, Action<T> callback, bool resizable = false) where T : class;

        /// <summary>As ShowDialogFromViewModel; the task gives the view model back when the dialog closes.</summary>
        Task<T> ShowDialogFromViewModelAsync<T>(T viewModel, bool resizable = false) where T : class;

        Task ShowMessageAsync(string message);

        void ShowMessageWithCallback(string message, Action callback);

        Task ShowErrorAsync(string message);

        Task<bool> ShowYesNoQuestionAsync(string question);

        void ShowYesNoQuestionWithCallback(string question, Action<bool> callback);

        /// <summary>True for the first answer, false for the second (or when the dialog is closed).</summary>
        Task<bool> ShowQuestionWithAnswersAsync(string question, string firstAnswer, string secondAnswer);

        /// <summary>True for the first answer, false for the second, null for the cancel answer (or when closed).</summary>
        Task<bool?> ShowQuestionWithAnswersAsync(string question, string firstAnswer, string secondAnswer, string cancelAnswer);

        /// <summary>Option1 to Option3 for the three answers, Option4 for the cancel answer (or when closed).</summary>
        Task<QuadAnswer> ShowQuestionWith4AnswersAsync(string question, string firstAnswer, string secondAnswer,
            string thirdAnswer, string cancelAnswer);

        /// <summary>Asks for a user name (unless hidden) and a password; both are null when cancelled.</summary>
        Task<(string Username, string Password)> ShowLoginDialogAsync(string message, bool hideUsername,
            bool allowCancel, string initialUsername);
    }
}
