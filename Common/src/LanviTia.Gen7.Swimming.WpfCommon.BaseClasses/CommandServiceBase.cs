using Prism.Commands;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>
    /// The application-wide composite commands: the view models that do the work register with them, any caller
    /// executes them. The shell window's view model handles the shell's own (quick options, blocking message,
    /// shutdown).
    /// </summary>
    public class CommandServiceBase
    {
        /// <summary>Parameter: true to open the quick options panel, false to close it.</summary>
        public CompositeCommand ShowQuickOptionsCommand { get; } = new();

        /// <summary>Parameter: the SaveSettingsPackage each settings page loads its values from.</summary>
        public CompositeCommand LoadSettingsCommand { get; } = new();

        /// <summary>Parameter: the SaveSettingsPackage each settings page writes its values into.</summary>
        public CompositeCommand SaveSettingsCommand { get; } = new();

        /// <summary>Parameter: the shell's CancelEventArgs while it closes; a handler may cancel the close.</summary>
        public CompositeCommand ShutdownCommand { get; } = new();

        /// <summary>Parameter: the step (int?) to change the text size by.</summary>
        public CompositeCommand ChangeTextSizeCommand { get; } = new();

        /// <summary>Parameter: the message shown over the whole window until HideBlockingMessage runs.</summary>
        public CompositeCommand ShowBlockingMessage { get; } = new();

        public CompositeCommand HideBlockingMessage { get; } = new();
    }
}
