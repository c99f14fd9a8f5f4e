/*
 * Builds each notice as a Popup centred on the main window, records it in a list, opens it and
 * starts a one-shot timer that closes it. A click, the timer and ClosePopupsEvent all go through
 * Close, which hides the popup and drops it from the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;

using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// Shows short notices centred over the main window; each closes by itself after a few seconds, and
    /// all close when the shell asks (ClosePopupsEvent, e.g. when the window moves).
    /// </summary>
    public class PopupService : IPopupService
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Holds only the popups still open, so CloseAll can reach them.
        /// </summary>
        private readonly List<Popup> _openPopups = new();

        public PopupService(IEventAggregator eventAggregator)
        {
            // Delivered on the UI thread, since the popups may only be touched there.
            eventAggregator.GetEvent<ClosePopupsEvent>().Subscribe(CloseAll, ThreadOption.UIThread);
        }

        public void ShowPopup(string title, string message)
        {
            var owner = Application.Current?.MainWindow;
            // Without a main window there is nothing to place the notice over, so it is dropped.
            if (owner == null) return;

            var text = new StackPanel();
            text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            text.Children.Add(new TextBlock { Text = message });
            var popup = new Popup
            {
                PlacementTarget = owner,
                Placement = PlacementMode.Center,
                AllowsTransparency = true,
                StaysOpen = true,
                Child = new Border
                {
                    Background = SystemColors.InfoBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(16, 10, 16, 10),
                    Child = text
                }
            };
            // A click closes it early. The timer later calls Close again, which is harmless: the
            // popup is already hidden and List.Remove then finds nothing.
            popup.MouseDown += (_, _) => Close(popup);
            _openPopups.Add(popup);
            popup.IsOpen = true;

            var timer = new DispatcherTimer { Interval = ShowTime };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                Close(popup);
            };
            timer.Start();
        }

        private void Close(Popup popup)
        {
            popup.IsOpen = false;
            _openPopups.Remove(popup);
        }

        private void CloseAll()
        {
            // Iterates over a copy because Close removes each popup from the list.
            foreach (var popup in _openPopups.ToList()) Close(popup);
        }
    }
}
