/*
 * Code-behind for a paged "what's new" flip view. A left click moves to the next page, hyperlinks
 * open through the shell, and text selection in text boxes is collapsed as soon as it starts. On
 * load, pages are removed by name prefix to match the current timer connection's backplane type.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Regions;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    public partial class WhatsNewView
    {
        
        public WhatsNewView()
        {
            InitializeComponent();
        }

        private void PagesFlipView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PagesFlipView.GoForward();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the OS open the URL with its default handler; marking the event
            // handled stops the hyperlink's own navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void TextBoxBase_OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            // Check if the user is actually selecting text:
            if (tb.SelectionLength != 0)
            {
                // Collapsing the selection raises SelectionChanged again, but the length is then
                // 0, so the check above ends the repeat.
                tb.SelectionLength = 0;
                e.Handled = true;
            }
        }

        private void WhatsNewView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // If we have a current server connection, then remove any flipview entries that are exclusive to serial/legacy wiring....
            var tcm = ContainerLocator.Current.Resolve<ITimerClientManager>();
            var conn = tcm.GetCurrentConnection<ISwimmingTimerClient>();

            // A null connection means no server is in use, so the else branch drops both
            // serial-only and legacy-only pages.
            if (conn != null)
            {
                // A serial backplane drops legacy-only pages and a legacy backplane drops
                // serial-only pages; a disconnected client or any other type keeps all pages.
                if (conn.IsConnected && conn.ServerInfo.BackplaneType == BackplaneType.Serial)
                {
                    // ToList takes a snapshot first, since removing from Items while enumerating
                    // it would fail.
                    foreach (var fe in PagesFlipView.Items.Cast<FrameworkElement>().Where(x => x.Name.StartsWith("LegacyOnly", StringComparison.OrdinalIgnoreCase)).ToList())
                        PagesFlipView.Items.Remove(fe);
                }

                if (conn.IsConnected && conn.ServerInfo.BackplaneType == BackplaneType.Legacy)
                {
                    foreach(var fe in PagesFlipView.Items.Cast<FrameworkElement>().Where(x => x.Name.StartsWith("SerialOnly", StringComparison.OrdinalIgnoreCase)).ToList())
                        PagesFlipView.Items.Remove(fe);
                }
            }
            else
            {
                foreach( var fe in PagesFlipView.Items.Cast<FrameworkElement>().Where(x => x.Name.StartsWith("SerialOnly", StringComparison.OrdinalIgnoreCase) || x.Name.StartsWith("LegacyOnly", StringComparison.OrdinalIgnoreCase)).ToList())
                    PagesFlipView.Items.Remove(fe);
            }
        
        }
    }
}
