// Replacement for the unserved MahApps.Metro library: a panel at one window edge, shown while IsOpen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A header-and-content panel whose open state and edge are dependency properties; IsOpen binds
    /// two-way by default, so the template's close button, which clears it through SetCurrentValue,
    /// also closes the bound source.
    /// </summary>
    [TemplatePart(Name = CloseButtonPartName, Type = typeof(ButtonBase))]
    public class Flyout : HeaderedContentControl
    {
        private const string CloseButtonPartName = "PART_CloseButton";

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left));

        private ButtonBase _closeButton;

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_closeButton != null)
            {
                _closeButton.Click -= CloseButtonOnClick;
            }

            _closeButton = GetTemplateChild(CloseButtonPartName) as ButtonBase;
            if (_closeButton != null)
            {
                _closeButton.Click += CloseButtonOnClick;
            }
        }

        private void CloseButtonOnClick(object sender, RoutedEventArgs e)
        {
            SetCurrentValue(IsOpenProperty, false);
        }
    }
}
