using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanviTia.WpfHelpers.Converters;

namespace LanviTia.Gen7.Swimming.WpfCommon.Controls
{
    /// <summary>
    /// A text box for a race time: it shows Value as RaceTimeConverter writes it and sets Value from what the user
    /// types when the text is committed (Enter or leaving the box). Empty text gives null; text that is not a time
    /// is put back to the current value.
    /// </summary>
    public class TimeSpanTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(TimeSpan?), typeof(TimeSpanTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, _) => ((TimeSpanTextBox)d).ShowValue()));

        public TimeSpan? Value
        {
            get => (TimeSpan?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
            }

            base.OnKeyDown(e);
        }

        private void Commit()
        {
            if (RaceTimeConverter.TryParse(Text, out var value))
            {
                Value = value;
            }

            ShowValue();
        }

        private void ShowValue() => Text = RaceTimeConverter.Format(Value);
    }
}
