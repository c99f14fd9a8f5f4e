/*
 * Code-behind for a demo race window that can't be closed. Closing is always cancelled, and on
 * load the system menu style is removed through Win32 calls. An optional constructor takes a
 * DemoRaceViewModel and uses it as the DataContext.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    /// <summary>
    /// Interaction logic for DemoRaceView.xaml
    /// </summary>
    public partial class DemoRaceView
    {
        // ReSharper disable once InconsistentNaming
        private const int GWL_STYLE = -16;

        // ReSharper disable once InconsistentNaming
        private const int WS_SYSMENU = 0x00080000;

        public DemoRaceView() => InitializeComponent();

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML is loaded before the view model is
        /// bound.
        /// </summary>
        public DemoRaceView(DemoRaceViewModel vm) : this() => DataContext = vm;

        /// <summary>
        /// Cancelling every Closing event means this window never closes through the normal close
        /// path.
        /// </summary>
        private void DemoRaceView_OnClosing(object? sender, CancelEventArgs e) => e.Cancel = true;

        private void DemoRaceView_OnLoaded(object sender, RoutedEventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            // Reads the current style and clears only the WS_SYSMENU bit by ANDing with its
            // complement. This removes the window menu and caption buttons while keeping all other
            // style bits.
            _ = SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
