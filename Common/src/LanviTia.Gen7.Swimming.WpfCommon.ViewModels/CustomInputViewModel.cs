using LanviTia.WpfHelpers.BaseClasses;

namespace LanviTia.Gen7.Swimming.WpfCommon.ViewModels
{
    /// <summary>A dialog asking for one line of text (e.g. a custom gender, round or stroke tag).</summary>
    public class CustomInputViewModel : ConfirmationViewModelBase
    {
        private string _input;

        public CustomInputViewModel(string title, string prompt, string input)
        {
            Title = title;
            Prompt = prompt;
            CanEscape = true;
            Input = input;
        }

        public string Prompt { get; }

        /// <summary>The text entered; OK is allowed once it is not blank.</summary>
        public string Input
        {
            get => _input;
            set
            {
                SetProperty(ref _input, value);
                IsOk = !string.IsNullOrWhiteSpace(value);
            }
        }
    }
}
