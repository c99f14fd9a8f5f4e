using System.Windows.Input;

namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>One item of a drop-down button's menu: its text and the command it runs.</summary>
    public class DropDownButtonEntry
    {
        public DropDownButtonEntry(string text, ICommand command)
        {
            Text = text;
            Command = command;
        }

        public string Text { get; }

        public ICommand Command { get; }
    }
}
