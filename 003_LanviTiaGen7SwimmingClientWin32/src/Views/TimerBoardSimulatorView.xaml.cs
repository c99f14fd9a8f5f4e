/*
 * Code-behind for a timer board simulator window that builds its lane buttons in code and passes
 * input to a TimerBoardSimulatorViewModel. The constructor taking the view model fills two grids,
 * one per pool end, with lane numbers and five rows of buttons whose press and release go to the
 * view model's mouse handlers. Key presses are forwarded to the same view model. The window
 * refuses every close request, and once loaded it strips the system menu from its title bar
 * through Win32 calls.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using LanviTia.Gen7.Swimming.ServerSims.Simulators;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    public partial class TimerBoardSimulatorView
    {
        /// <summary>
        /// Win32 index of the window style value read and written by GetWindowLong and
        /// SetWindowLong.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Win32 style bit for the title bar's system menu, which carries the close button.
        /// </summary>
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(nint hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

        public TimerBoardSimulatorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each grid receives children in row-major order: 12 lane numbers for row 0, then 12
        /// buttons for each of rows 1 to 5, giving 72 children per grid.
        /// </summary>
        public TimerBoardSimulatorView(TimerBoardSimulatorViewModel vm) : this()
        {
            DataContext = vm;

            // vertical number display
            for (var row = 0; row < 6; row++)
            {
                // Row 0 is the header of lane numbers 1 to 12.
                if (row == 0)
                {
                    for(var lane = 0; lane < 12; lane++)
                    {
                        var txtBlock = new TextBlock
                        {
                            Text = (lane + 1).ToString(CultureInfo.InvariantCulture),
                            VerticalAlignment = VerticalAlignment.Center,
                            TextAlignment = TextAlignment.Center,
                            FontSize = 24,
                            FontWeight = FontWeights.Bold
                        };

                        NearEndUniformGrid.Children.Add(txtBlock);

                        // A second TextBlock is built because a WPF element can have only one
                        // parent, so the near-end one cannot also be added to the far-end grid.
                        txtBlock = new TextBlock
                        {
                            Text = (lane + 1).ToString(CultureInfo.InvariantCulture),
                            VerticalAlignment = VerticalAlignment.Center,
                            TextAlignment = TextAlignment.Center,
                            FontSize = 24,
                            FontWeight = FontWeights.Bold
                        };

                        FarEndGrid.Children.Add(txtBlock);
                    }
                }
                else
                {
                    for(var lane = 0; lane < 12; lane++)
                    {
                        var button = new Button
                        {
                            Content = IntToType(row),
                            Margin = new Thickness(2, 2, 2, 2),
                            Width = 40,
                            Height = 40,
                            FontSize = 18,
                            FontWeight = FontWeights.Bold
                        };

                        // All buttons share the same two view model handlers, so the handlers must
                        // tell buttons apart by their Tag.
                        button.PreviewMouseDown += vm.MouseDown;
                        button.PreviewMouseUp += vm.MouseUp;

                        // The Tag holds the end letter, the row and the 1-based lane; row 2, lane
                        // index 6 on the near end gives "N2:7".
                        button.Tag = $"N{row}:{lane + 1}";

                        NearEndUniformGrid.Children.Add(button);

                        // Same button again for the far-end grid, tagged with "F" instead of "N".
                        button = new Button
                        {
                            Content = IntToType(row),
                            Margin = new Thickness(2, 2, 2, 2),
                            Width = 40,
                            Height = 40,
                            FontSize = 18,
                            FontWeight = FontWeights.Bold
                        };

                        button.PreviewMouseDown += vm.MouseDown;
                        button.PreviewMouseUp += vm.MouseUp;

                        button.Tag = $"F{row}:{lane + 1}";

                        FarEndGrid.Children.Add(button);
                    }
                }
            }
        }

        /// <summary>
        /// Maps button rows 1 to 5 to the letters P, A, B, C and R; row 0 or any other value gives
        /// an empty string.
        /// </summary>
        private string IntToType(int row)
        {
            switch (row)
            {
                case 1:
                    return "P";
                case 2:
                    return "A";
                case 3:
                    return "B";
                case 4:
                    return "C";
                case 5:
                    return "R";
                default:
                    return string.Empty;
            }
        }

        private void TimerBoardSimulatorView_OnClosing(object sender, CancelEventArgs e)
        {
            // Every close request is cancelled, so the window stays open for as long as this
            // handler is attached.
            e.Cancel = true;
        }

        /// <summary>
        /// Key presses are forwarded only when the data context is a TimerBoardSimulatorViewModel;
        /// otherwise they are ignored.
        /// </summary>
        private void TimerBoardSimulatorView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as TimerBoardSimulatorViewModel)?.PreviewKeyDown(e);
        }

        private void TimerBoardSimulatorView_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            (DataContext as TimerBoardSimulatorViewModel)?.PreviewKeyUp(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window has been shown, which is why this runs
            // in Loaded rather than in the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;
            // Read-modify-write clears only the WS_SYSMENU bit and keeps every other style bit,
            // removing the title bar's system menu and close button.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
