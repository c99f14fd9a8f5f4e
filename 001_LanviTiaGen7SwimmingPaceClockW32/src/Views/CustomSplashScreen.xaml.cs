/*
 * Splash screen type given to the application base as its first type argument; its constructor
 * only loads the XAML.
 */
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;

namespace LanviTia.Gen7.Swimming.PaceClockW32.Views
{
    /// <summary>
    /// Interaction logic for CustomSplashScreen.xaml
    /// </summary>
    public partial class CustomSplashScreen : SplashScreenBase
    {
        public CustomSplashScreen() => InitializeComponent();
    }
}
