namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
    /// <summary>
    /// Interaction logic for ChangeLaneRaceDistanceView.xaml
    /// </summary>
    public partial class ChangeLaneRaceDistanceView
    {
        /// <summary>
        /// Builds the XAML tree; DataContext is not set here and must come from elsewhere.
        /// </summary>
        public ChangeLaneRaceDistanceView()
        {
            InitializeComponent();
        }
    }
}
